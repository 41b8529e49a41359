/*
 * Counts down each entity's TTL, when set, by realtime or timestep elapsed time per its IsRealtime
 * flag, removing the entity once TTL reaches zero.
 */
namespace thaums
{
	class LifetimeSystem : System<IEntity>
	{
		public LifetimeSystem(GameState game) : base(game) {}

		public override void Update(Elapse delta) {
			foreach (var entity in Entities) {
				if (entity.TTL is double) {
					if (entity.IsRealtime) {
						entity.TTL -= delta.RealtimeElapsed;
					}
					else {
						entity.TTL -= delta.TimestepElapsed;
					}
					if (entity.TTL <= 0) {
						State.RemoveEntity(entity);
					}
				}
			}
		}
	}
}
