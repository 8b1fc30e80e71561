/*
 * The player's ship: a notched arrowhead whose hit radius equals its size of 12, drawn turned to
 * face its Heading.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAsteroids.GameObjects.SpaceObjects
{
    public class StarShip : SpaceObject
    {
        private const float SIZE = 12;

        // The ship's outline pointing up (along the Y axis), closed at its nose.
        private static readonly Vector3[] outline =
        {
            new Vector3(0, SIZE, 0),
            new Vector3(-SIZE * .75f, -SIZE, 0),
            new Vector3(0, -SIZE * .5f, 0),
            new Vector3(SIZE * .75f, -SIZE, 0),
            new Vector3(0, SIZE, 0),
        };

        public StarShip(Game game, Vector3 position, BasicEffect effect)
            : base(game, position, SIZE, effect)
        {
        }

        // A unit vector.
        public Vector3 Heading { get; set; }

        public override void Draw(GameTime gameTime)
        {
            // The angle turns the upward outline onto the heading: (0, 1) gives 0, and (-1, 0)
            // gives Atan2(1, 0) = π/2, which turns the nose from (0, 1) to (-1, 0).
            DrawOutline(outline, (float)Math.Atan2(-Heading.X, Heading.Y));
        }
    }
}
