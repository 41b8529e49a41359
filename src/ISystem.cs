/*
 * Contract for systems that are notified of entity additions and removals, updated by elapsed
 * time, and drawn.
 */
using Microsoft.Xna.Framework;

namespace thaums
{
    interface ISystem
    {
        void NotifyAdded(IEntity entity);
        void NotifyRemoved(IEntity entity);
        void Update(Elapse delta);
        void Draw(GameTime gameTime);

    }
}
