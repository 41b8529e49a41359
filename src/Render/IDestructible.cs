using thaums.Physics;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace thaums.Render
{
    /// <summary>
    /// Terrain that can be damaged; its mask records the removed pixels.
    /// </summary>
    interface IDestructible : ICollidable, IRenderable
    {
        /// <summary>
        /// Required fields for updating.
        /// </summary>
        int Index { get; set; }
        int Texture { get; }
        Texture2D Mask { get; set; }
        RenderTarget2D Unfringed { get; set; }

        /// <summary>
        /// State fields
        /// </summary>
        bool IsMaskDirty { get; set; }

    }
}
