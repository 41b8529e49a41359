/*
 * One drawing instruction for RenderSystem, stored by value in display lists. CommandParam1 and
 * CommandParam2 change meaning with Type. For DrawImage they are a texture id or mask buffer index
 * plus a source tag. For DrawText they are a font id and the text. DrawBox uses Offset as the
 * top-left corner and Scale as the pixel size. The factory methods fill in these pairings and
 * defaults.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace thaums.Render
{
    struct DisplayCommand
    {
        public CommandType Type;
        public Vector2 Offset;
        public Vector2 Scale;
        public ShaderEffect ShaderEffect;
        public SpriteEffects Flip;
        public int CommandParam1;
        public string CommandParam2;

        // Rotation controlled elsewhere.

        public static DisplayCommand Sprite(
            int textureID,
            Vector2? offset = null,
            Vector2? scale = null,
            ShaderEffect effect = default(ShaderEffect),
            SpriteEffects flip = SpriteEffects.None)
        {
            // The "content" tag makes RenderSystem look the id up in Textures.Data; offset
            // defaults to zero and scale to one.
            return new DisplayCommand()
            {
                Type = CommandType.DrawImage,
                CommandParam1 = textureID,
                CommandParam2 = "content",
                ShaderEffect = effect,
                Offset = offset.HasValue ? offset.Value : Vector2.Zero,
                Scale = scale.HasValue ? scale.Value : Vector2.One,
                Flip = flip,
            };
        }

        /// <summary>
        /// The index points into the mask buffer list, and the "generated" tag tells RenderSystem
        /// to read from there.
        /// </summary>
        public static DisplayCommand Terrain(
            int bufferIndex,
            ShaderEffect effect = default(ShaderEffect))
        {
            return new DisplayCommand()
            {
                Type = CommandType.DrawImage,
                CommandParam1 = bufferIndex,
                CommandParam2 = "generated",
                Offset = Vector2.Zero,
                Scale = Vector2.One,
                ShaderEffect = effect,
            };
        }

        /// <summary>
        /// Without an effect, text is drawn with an opaque white tint.
        /// </summary>
        public static DisplayCommand WorldText(
            int fontID,
            string text,
            Vector2? offset = null,
            Vector2? scale = null,
            ShaderEffect? effect = null,
            SpriteEffects flip = SpriteEffects.None)
        {
            return new DisplayCommand()
            {
                Type = CommandType.DrawText,
                ShaderEffect = effect.HasValue ? effect.Value : ShaderEffect.OpaqueTint(Color.White),
                Offset = offset.HasValue ? offset.Value : Vector2.Zero,
                Scale = scale.HasValue ? scale.Value : Vector2.One,
                Flip = flip,
                CommandParam1 = fontID,
                CommandParam2 = text
            };
        }

        /// <summary>
        /// The colour is packed straight into the ShaderEffect, defaulting to white.
        /// </summary>
        public static DisplayCommand UIText(int fontID, string text, Vector2? offset = null, Color? color = null)
        {
            return new DisplayCommand()
            {
                Type = CommandType.DrawText,
                ShaderEffect = new ShaderEffect(color.HasValue ? color.Value.PackedValue : Color.White.PackedValue),
                Offset = offset.HasValue ? offset.Value : Vector2.Zero,
                Scale = Vector2.One,
                Flip = SpriteEffects.None,
                CommandParam1 = fontID,
                CommandParam2 = text
            };
        }

        /// <summary>
        /// Converts the Point to a Vector2 and forwards to the other overload.
        /// </summary>
        public static DisplayCommand UIText(int fontID, string text, Point? offset = null, Color? color = null)
        {
            return UIText(fontID, text, offset?.ToVector2(), color);
        }

        /// <summary>
        /// Offset and Scale carry the rectangle's corner and size; CommandParam1 and CommandParam2
        /// are left unset.
        /// </summary>
        public static DisplayCommand Box(Rectangle bounds, Color color)
        {
            return new DisplayCommand()
            {
                Type = CommandType.DrawBox,
                Offset = bounds.Location.ToVector2(),
                Scale = bounds.Size.ToVector2(),
                ShaderEffect = new ShaderEffect(color.PackedValue)
            };
        }
    }
}
