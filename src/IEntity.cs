using Microsoft.Xna.Framework;

namespace thaums
{
    /// <summary>
    /// An entity is anything placed in the world; every system receives it through add and remove
    /// notifications.
    /// </summary>
    interface IEntity
    {
        /// <summary>
        /// Fields required for updating.
        /// </summary>
        Vector2 Location { get; set; }
        float Orientation { get; set; }
        /// <summary>
        /// Nullable so an entity can have no time to live at all.
        /// </summary>
        double? TTL { get; set; }
        bool IsRealtime { get; set; }

        // State fields
        bool IsTombstone { get; set; }

    }
}
