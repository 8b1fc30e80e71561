/*
 * A shot: a small square with a fixed outline that never turns, moved and hit-tested by the base
 * class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAsteroids.GameObjects.SpaceObjects
{
    public class Projectile : SpaceObject
    {
        private const float SIZE = 2;

        /// <summary>
        /// Five points, because the line strip needs the first corner repeated to close the square;
        /// the corners lie 2 from the centre on each axis, matching the radius.
        /// </summary>
        private static readonly Vector3[] outline =
        {
            new Vector3(-SIZE, -SIZE, 0),
            new Vector3(SIZE, -SIZE, 0),
            new Vector3(SIZE, SIZE, 0),
            new Vector3(-SIZE, SIZE, 0),
            new Vector3(-SIZE, -SIZE, 0),
        };

        public Projectile(Game game, Vector3 position, BasicEffect effect)
            : base(game, position, SIZE, effect)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            DrawOutline(outline, 0);
        }
    }
}
