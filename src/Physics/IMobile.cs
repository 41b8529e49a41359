using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace thaums.Physics
{
    /// <summary>
    /// This interface establishes the contract that
    /// any entity that can move must adhere to.
    /// </summary>
    interface IMobile : IEntity
    {
        /// <summary>
        /// Fields required for updating.
        /// </summary>
        List<Vector2> Track { get; set; }
        /// <summary>
        /// Index into Track of the point currently moved towards.
        /// </summary>
        int TrackPoint { get; set; }
        float TrackSpeed { get; set; }
        Vector2 PreviousLocation { get; set; }
        Vector2 Velocity { get; set; }
        float PreviousOrientation { get; set; }
        float Rotation { get; set; }
        /// <summary>
        /// When set, this entity follows the one it is attached to.
        /// </summary>
        IMobile AttachedTo { get; set; }

    }
}
