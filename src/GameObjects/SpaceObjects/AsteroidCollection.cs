/*
 * A collection of asteroids that is updated and drawn as one game component.
 */
using Microsoft.Xna.Framework;

namespace XNAsteroids.GameObjects.SpaceObjects
{
    public class AsteroidCollection : SpaceObjectCollection<Asteroid>
    {
        public AsteroidCollection(Game game)
            : base(game)
        {
        }
    }
}
