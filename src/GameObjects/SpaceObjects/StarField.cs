using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAsteroids.GameObjects.SpaceObjects
{
    // The background stars, placed at random across the viewport once.
    public class StarField : DrawableGameComponent
    {
        private const int STAR_COUNT = 150;

        private readonly BasicEffect effect;
        private readonly Random random = new Random();
        // Each star is a line one unit long, the smallest that a line list draws.
        private VertexPositionColor[] stars;

        public StarField(Game game, BasicEffect effect)
            : base(game)
        {
            this.effect = effect;
        }

        public override void Initialize()
        {
            var viewport = GraphicsDevice.Viewport;
            stars = new VertexPositionColor[STAR_COUNT * 2];
            for (var i = 0; i < stars.Length; i += 2)
            {
                var position = new Vector3(random.Next(0, viewport.Width), random.Next(0, viewport.Height), 0);
                stars[i] = new VertexPositionColor(position, Color.White);
                stars[i + 1] = new VertexPositionColor(position + Vector3.UnitX, Color.White);
            }

            base.Initialize();
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (var pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, stars, 0, STAR_COUNT);
            }
        }
    }
}
