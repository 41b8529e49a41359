/*
 * Terrain-colliding projectile with KillsTheMan set, drawn as a trail of its base sprite repeated
 * backward along its direction of travel.
 */
using thaums.Action;
using thaums.Physics;
using thaums.Render;

using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace thaums.Entities
{
	class LightningBolt : Projectile
	{
		public LightningBolt(IActive caster)
		: base(caster, Content.Textures.ParticleDiamond, new Point(1, 1), 1.5) {}

		public override bool CollidesWithTerrain => true;

		public override bool KillsTheMan => true;

		public override IEnumerable<DisplayCommand> GetDisplayList() {
			var step = Velocity;
			step.Normalize();
			// i runs 0, 10, ..., 90, so ten copies are emitted, the last one 90 units behind the
			// head.
			for (int i = 0; i < 100; i += 10) {
				foreach (var command in base.GetDisplayList()) {
					var newCmd = command;
					newCmd.Offset = -step * i;
					yield return newCmd;
				}
			}
		}
	}
}
