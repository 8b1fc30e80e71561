/*
 * Holds the space objects of one kind in a list and gives the game one component to update and
 * draw for all of them, in the order they were added. Callers add, remove, clear and enumerate
 * objects through it; each object is stepped by this collection's Update and Draw.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XNAsteroids.GameObjects.SpaceObjects
{
    // The space objects of one kind, updated and drawn together.
    public abstract class SpaceObjectCollection<T> : DrawableGameComponent, IEnumerable<T> where T : SpaceObject
    {
        private readonly List<T> items = new List<T>();

        protected SpaceObjectCollection(Game game)
            : base(game)
        {
        }

        public int Count
        {
            get { return items.Count; }
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public void Remove(T item)
        {
            // Removing an item that isn't in the list does nothing.
            items.Remove(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public override void Update(GameTime gameTime)
        {
            // The objects are updated only through this call, so an object placed here moves once
            // for each frame of the collection.
            items.ForEach(item => item.Update(gameTime));
        }

        public override void Draw(GameTime gameTime)
        {
            items.ForEach(item => item.Draw(gameTime));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
