/*
 * Base for everything that flies: it holds a position, a speed and a fixed radius, and moves by
 * speed times elapsed seconds on each Update. Overlap is tested through a bounding sphere rebuilt
 * from the current position, WorldWrap keeps positions inside a box, and DrawOutline draws a
 * subclass's point list as white lines, turned and placed at Position through the shared effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAsteroids.GameObjects.SpaceObjects
{
    public abstract class SpaceObject : DrawableGameComponent
    {
        protected readonly BasicEffect effect;
        private readonly float radius;

        protected SpaceObject(Game game, Vector3 position, float radius, BasicEffect effect)
            : base(game)
        {
            Position = position;
            this.radius = radius;
            this.effect = effect;
        }

        public Vector3 Position { get; set; }

        // Units per second.
        public Vector3 Speed { get; set; }

        public BoundingSphere BoundingSphere
        {
            // A new sphere on each read, so it always follows the latest Position.
            get { return new BoundingSphere(Position, radius); }
        }

        public bool HitTest(SpaceObject other)
        {
            return BoundingSphere.Intersects(other.BoundingSphere);
        }

        // What leaves the box on one side comes back in on the opposite side.
        public void WorldWrap(BoundingBox boundingBox)
        {
            // Shifting by a whole box width or height puts the object at the same offset past the
            // other edge; for example, on a box from 0 to 800, X = -1 becomes 799.
            var size = boundingBox.Max - boundingBox.Min;
            var position = Position;

            // Only positions strictly outside the box move, and only once for each axis and call;
            // Z is never touched.
            if (position.X < boundingBox.Min.X)
                position.X += size.X;
            else if (position.X > boundingBox.Max.X)
                position.X -= size.X;

            if (position.Y < boundingBox.Min.Y)
                position.Y += size.Y;
            else if (position.Y > boundingBox.Max.Y)
                position.Y -= size.Y;

            Position = position;
        }

        public override void Update(GameTime gameTime)
        {
            // For example, a speed of (0, 500, 0) over a 1/60 s frame moves the object about 8.3
            // units up.
            Position += Speed * (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        // Draws the outline through the given points, turned by the angle and moved to Position.
        protected void DrawOutline(Vector3[] outline, float angle)
        {
            // The points form one open line strip of Length - 1 segments, so an outline closes
            // only if its last point repeats its first.
            var vertices = new VertexPositionColor[outline.Length];
            for (var i = 0; i < outline.Length; i++)
                vertices[i] = new VertexPositionColor(outline[i], Color.White);

            // Rotating before translating spins the shape about its own origin and then moves it
            // to Position.
            effect.World = Matrix.CreateRotationZ(angle) * Matrix.CreateTranslation(Position);
            foreach (var pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, vertices, 0, vertices.Length - 1);
            }
        }
    }
}
