/*
 * A collection of projectiles that is updated and drawn as one game component.
 */
using Microsoft.Xna.Framework;

namespace XNAsteroids.GameObjects.SpaceObjects
{
    public class ProjectileCollection : SpaceObjectCollection<Projectile>
    {
        public ProjectileCollection(Game game)
            : base(game)
        {
        }
    }
}
