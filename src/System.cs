using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace thaums {

	/// <summary>
	/// The majority of game subsystems act on all the entities of a particular type sequentially.
	/// This class provides functionality for the caching of this type in inherittors, as well as
	/// querying addition and removal notifications to maintain this cache.
	///
	/// IMPORTANT: It is assumed that Entities of type IEntity is only sent to one System. If this isn't the case, these functions should
	/// be virtual and handled individually for each system.
	/// </summary>
	internal abstract class System<T> : ISystem
		where T : IEntity {

		private readonly List<T> entities;
		protected readonly GameState State;

		/// <summary>
		/// Subclasses see a read-only view; only the notifications change membership.
		/// </summary>
		protected IReadOnlyList<T> Entities => entities;

		public abstract void Update(Elapse delta);

		public System(GameState state) {
			entities = new List<T>();
			State = state;
		}
		
		/// <summary>
		/// Entities of other types are ignored, so every system can be notified of every entity and
		/// keep only its own.
		/// </summary>
		public void NotifyAdded(IEntity entity) {
			if (entity is T) {
				entities.Add((T) entity);
			}
		}

		public void NotifyRemoved(IEntity entity) {
			if (entity is T) {
				// Remove drops only the first match, so an entity added twice stays listed once
				// after one removal.
				entities.Remove((T) entity);
			}
		}

		public virtual void Draw(GameTime gameTime) { }
	}
}
