/*
 * Defines a realtime sprite that starts centred on its caster, carries a lifetime, and is handled
 * by ReactionSystem through IReactive.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using thaums.Action;
using thaums.Physics;
using thaums.Render;

namespace thaums.Entities
{
    /// <summary>
    /// Represent a special entity that relies on the action and reaction systems
    /// to run.
    /// </summary>
    class Projectile : Sprite, IReactive
    {
        public Projectile(IActive caster, int texID, Point scale, double ttl)
            : base(texID, scale)
        {
            CastBy = caster;
            // Places it at the caster's centre: a caster at (100,200) sized 40x60 gives (100,200)
            // + (20,30) = (120,230).
            Location = caster.Location + caster.Size.ToVector2() / 2;
            TTL = ttl;
            IsRealtime = true;
        }

        public override bool CollidesWithCharacters => true;
        public IEntity CastBy { get; }
        /// <summary>
        /// Both flags default to false, and subclasses override them; ReactionSystem reads them to
        /// remove a hit character and to replace the projectile with an Explosion.
        /// </summary>
        public virtual bool KillsTheMan => false;
        public virtual bool ExplodesViolently => false;

        public override IEnumerable<DisplayCommand> GetDisplayList()
        {
            yield return DisplayCommand.Sprite(texID, null, worldScale,
                ShaderEffect.Pulse(),
                Flipped ? SpriteEffects.FlipHorizontally : SpriteEffects.None);
        }
    }
}
