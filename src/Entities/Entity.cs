/*
 * Base for game entities, holding the position, orientation, optional lifetime and flag properties
 * that every subclass shares through IEntity.
 */
using Microsoft.Xna.Framework;

namespace thaums.Entities
{
    abstract class Entity : IEntity
    {
        protected Entity()
        { }

        public Vector2 Location { get; set; }
        public float Orientation { get; set; }

        public double? TTL { get; set; }
        public bool IsRealtime { get; set; }
        public bool IsTombstone { get; set; }
    }
}
