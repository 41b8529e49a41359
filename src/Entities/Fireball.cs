/*
 * Projectile built from its caster and the circle particle texture; it collides with terrain and
 * reports ExplodesViolently.
 */
using thaums.Action;
using thaums.Physics;
using thaums.Render;

using Microsoft.Xna.Framework;

namespace thaums.Entities
{
	class Fireball : Projectile, IReactive
	{
		public Fireball (IActive caster)
		: base(caster, Content.Textures.ParticleCircle, new Point(2, 2), 2) {}

		public override bool CollidesWithTerrain => true;

		public override bool ExplodesViolently => true;
	}
}
