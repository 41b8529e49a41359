/*
 * Sprite using the fireball texture that collides with characters and terrain, keeps the entity
 * that cast it, and reports KillsTheMan but not ExplodesViolently.
 */
using thaums.Physics;
using thaums.Action;
using thaums.Render;

namespace thaums.Entities
{
	class Explosion : Sprite, IReactive
	{
		public Explosion (IEntity castBy) : base(Content.Textures.Fireball) {
			this.CastBy = castBy;
		}

		public override bool CollidesWithCharacters => true;
		public override bool CollidesWithTerrain => true;

		public IEntity CastBy { get; }

		public bool KillsTheMan => true;
		public bool ExplodesViolently => false;
	}
}
