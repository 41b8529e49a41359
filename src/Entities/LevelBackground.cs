/*
 * Draws the level background as one opaque sprite, tinted to 80% grey so it appears dimmer than
 * the texture at full brightness.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using thaums.Content;
using thaums.Render;

namespace thaums.Entities
{
    class LevelBackground : Entity, IRenderable
    {
        public LevelBackground()
        { }

        public IEnumerable<DisplayCommand> GetDisplayList()
        {
            yield return DisplayCommand.Sprite(Textures.Background, effect: ShaderEffect.OpaqueTint(new Color(0.8f, 0.8f, 0.8f)));
        }
    }
}
