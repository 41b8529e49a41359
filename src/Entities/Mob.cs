/*
 * Adds motion state to Entity as plain properties: velocity and rotation, the previous location
 * and orientation, a track of points with an index and a speed, and attachment to another mobile
 * entity.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using thaums.Physics;

namespace thaums.Entities
{
    class Mob : Entity, IMobile
    {
        public Mob()
        { }

        public List<Vector2> Track { get; set; }
        public int TrackPoint { get; set; }
        public float TrackSpeed { get; set; }

        public Vector2 PreviousLocation { get; set; }
        public Vector2 Velocity { get; set; }

        public float PreviousOrientation { get; set; }
        public float Rotation { get; set; }

        public IMobile AttachedTo { get; set; }
    }
}
