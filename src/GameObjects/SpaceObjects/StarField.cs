/*
 * Draws a fixed backdrop of white points. Initialize places each star once, at whole-number
 * coordinates from 0 up to the viewport's width and height, and every Draw sends the same array as
 * a point list through the given effect. The unseeded Random gives a different layout on each run.
 * Nothing moves after Initialize, which must run before the first Draw fills in the stars.
 */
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
        private VertexPositionColor[] stars;

        public StarField(Game game, BasicEffect effect)
            : base(game)
        {
            this.effect = effect;
        }

        public override void Initialize()
        {
            var viewport = GraphicsDevice.Viewport;
            stars = new VertexPositionColor[STAR_COUNT];
            for (var i = 0; i < stars.Length; i++)
                stars[i] = new VertexPositionColor(new Vector3(random.Next(0, viewport.Width), random.Next(0, viewport.Height), 0), Color.White);

            base.Initialize();
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (var pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, stars, 0, STAR_COUNT);
            }
        }
    }
}
