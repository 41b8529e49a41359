/*
 * Destructible terrain piece whose texture id selects a loaded texture; that texture fixes the
 * platform's Size and the length of its two zeroed per-pixel collision arrays. Index, Mask and the
 * render targets are settable properties the constructor leaves unset. Drawing yields one terrain
 * command keyed by Index, switching permanently to a pulsing effect once its mask has been
 * dirtied, provided it follows a Track.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using thaums.Render;
using thaums.Physics;
using System.IO;
using System.Collections.Generic;

namespace thaums.Entities
{
    class Platform : Mob, IDestructible
    {
        readonly string textureName;

        public Platform(int texID, Rectangle destination) {
            this.Texture = texID;

            Texture2D texture = Content.Textures.Data[Texture];
            textureName = Path.GetFileName(texture.Name);
            Size = texture.Bounds.Size;
            // Both arrays hold width times height entries indexed y * width + x, the same layout
            // the destruction code writes into.
            CollisionPixels = new Color[texture.Width * texture.Height];
            CollisionBits = new byte[texture.Width * texture.Height];

            Collisions = new List<Collision>();
        }

        public Point Size { get; }
        public byte[] CollisionBits { get; }
        public Color[] CollisionPixels { get; }
        public List<Collision> Collisions { get; }

        public bool IsTerrain => true;
        public bool IsCharacter => false;
        public bool CollidesWithTerrain => false;
        public bool CollidesWithCharacters => false;

        public bool CollidedThisFrame { get; set; }
        public bool CollidedLastFrame { get; set; }

        public int Index { get; set; }
        public int Texture { get; }
        public Texture2D Mask { get; set; }
        public RenderTarget2D Unfringed { get; set; }
        public RenderTarget2D Fringed { get; set; }
        public bool IsMaskDirty { get; set; }

        /// <summary>
        /// Latch: stays true after IsMaskDirty is cleared, so the pulse continues.
        /// </summary>
        bool everDirtied = false;

        public IEnumerable<DisplayCommand> GetDisplayList() {
            if (IsMaskDirty) {
                everDirtied = true;
            }
            if (everDirtied && Track != null) {
                yield return DisplayCommand.Terrain(Index, ShaderEffect.Pulse());
            }
            else {
                yield return DisplayCommand.Terrain(Index);
            }
        }

        public override string ToString() => $"{nameof(Platform)}('{textureName}')";
    }
}
