/*
 * Records one collision: the collidable target and the overlapping rectangle, kept in
 * ICollidable.Collisions.
 */
using Microsoft.Xna.Framework;

namespace thaums.Physics
{
    struct Collision
    {
        public ICollidable Target;
        public Rectangle Intersection;
    }
}
