using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace thaums.Physics
{
    /// <summary>
    /// This interface establishes the contract that
    /// any entity that can be collided with must adhere to.
    /// </summary>
    interface ICollidable : IMobile
    {
        /// <summary>
        ///  Required fields for updating.
        /// </summary>
        Point Size { get; }
        /// <summary>
        /// Per-pixel masks used by the PerPixel test after a bounding box hit.
        /// </summary>
        Byte[] CollisionBits { get; }
        Color[] CollisionPixels { get; }
        /// <summary>
        /// Collisions found this frame, gathered by the physics system.
        /// </summary>
        List<Collision> Collisions { get; }

        // Terrain fields
        bool IsTerrain { get; }
        /// <summary>
        /// Terrain and character flags decide which pairs are tested at all.
        /// </summary>
        bool CollidesWithTerrain { get; }

        // Character fields
        bool IsCharacter { get; }
        bool CollidesWithCharacters { get; }

        // State fields
        bool CollidedThisFrame { get; set; }
        /// <summary>
        /// Kept so a collision can be told apart from one that continues between frames.
        /// </summary>
        bool CollidedLastFrame { get; set; }

    }
}
