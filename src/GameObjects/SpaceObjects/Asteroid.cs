using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAsteroids.GameObjects.SpaceObjects
{
    public class Asteroid : SpaceObject
    {
        private const int CORNERS = 12;
        // Radians per second.
        private const float SPIN = 1;

        private static readonly Random random = new Random();

        private Vector3[] outline;

        public Asteroid(Game game, Vector3 position, float radius, BasicEffect effect)
            : base(game, position, radius, effect)
        {
        }

        public float Radius
        {
            get { return BoundingSphere.Radius; }
        }

        // Its rotation in radians, which Update turns.
        public float Angle { get; set; }

        // The sign of the spin: 1 or -1.
        public int RotationDirection { get; private set; }

        public override void Initialize()
        {
            // The rock spins the way the sign of its starting angle says.
            RotationDirection = Angle < 0 ? -1 : 1;

            // A jagged outline: each corner lies between 0.7 and 1 of the radius.
            outline = new Vector3[CORNERS + 1];
            for (var i = 0; i < CORNERS; i++)
            {
                var angle = MathHelper.TwoPi * i / CORNERS;
                var distance = Radius * (float)(0.7 + 0.3 * random.NextDouble());
                outline[i] = new Vector3((float)Math.Cos(angle) * distance, (float)Math.Sin(angle) * distance, 0);
            }
            outline[CORNERS] = outline[0];

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            Angle += RotationDirection * SPIN * (float)gameTime.ElapsedGameTime.TotalSeconds;

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            DrawOutline(outline, Angle);
        }
    }
}
