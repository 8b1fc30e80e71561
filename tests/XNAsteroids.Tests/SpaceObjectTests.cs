/*
 * Checks SpaceObject's geometry on its own, using projectiles built with no game and no effect,
 * since only position and radius matter here.
 */
using Microsoft.Xna.Framework;
using XNAsteroids.GameObjects.SpaceObjects;
using Xunit;

namespace XNAsteroids.Tests
{
    public class SpaceObjectTests
    {
        // Two shots, each of radius 2, meet while their centres are at most 4 apart.
        [Theory]
        [InlineData(3.9f, true)]
        [InlineData(4.1f, false)]
        public void HitTestIsTrueWhenTheBoundingSpheresMeet(float distance, bool hit)
        {
            var shot = new Projectile(null, Vector3.Zero, null);
            var other = new Projectile(null, new Vector3(distance, 0, 0), null);

            // Each shot has radius 2, so their spheres touch up to 4 apart: 3.9 meets and 4.1 does
            // not.
            Assert.Equal(hit, shot.HitTest(other));
        }

        /// <summary>
        /// On the 800 by 480 box: -1 + 800 = 799, 801 - 800 = 1, -1 + 480 = 479 and 481 - 480 = 1,
        /// while a point inside stays where it is.
        /// </summary>
        [Theory]
        [InlineData(-1, 100, 799, 100)]
        [InlineData(801, 100, 1, 100)]
        [InlineData(100, -1, 100, 479)]
        [InlineData(100, 481, 100, 1)]
        [InlineData(100, 100, 100, 100)]
        public void WorldWrapBringsWhatLeavesOneSideInAtTheOpposite(float x, float y, float wrappedX, float wrappedY)
        {
            var shot = new Projectile(null, new Vector3(x, y, 0), null);

            shot.WorldWrap(new BoundingBox(Vector3.Zero, new Vector3(800, 480, 1)));

            Assert.Equal(new Vector3(wrappedX, wrappedY, 0), shot.Position);
        }
    }
}
