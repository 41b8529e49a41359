using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace thaums.Physics
{
	class MotionSystem : System<IMobile>
	{
		public MotionSystem(GameState game) : base(game) {}

		public override void Update(Elapse delta) {
			State.Stats.MobilesMoving = 0;
			State.Stats.MobilesStationary = 0;

			foreach (var mob in Entities) {

				// Physics works out travel from these previous values, so they must be saved
				// before any movement.
				mob.PreviousLocation = mob.Location;
				mob.PreviousOrientation = mob.Orientation;

				if (mob.Track is { }) {
					var point1 = mob.Track[mob.TrackPoint];
					// Tracks loop: after the last point the mob heads back to the first.
					var nextIdx = (mob.TrackPoint + 1) % mob.Track.Count;
					var point2 = mob.Track[nextIdx];
					// Advances once the mob has reached the segment length. Velocity is left
					// unchanged on that frame.
					if ((mob.Location - point1).Length() >= (point2 - point1).Length()) {
						mob.TrackPoint = nextIdx;
					}
					else {
						var diff = point2 - mob.Location;
						diff.Normalize();
						mob.Velocity = diff * mob.TrackSpeed;
					}
				}

				// A mob with its own velocity leaves its support, or is released when the support
				// has been destroyed.
				if (mob.AttachedTo is { } && (mob.Velocity != Vector2.Zero || mob.AttachedTo.IsTombstone)) {
					mob.AttachedTo = null;
					// Ensure they don't just fall through the platform.
					// This only affects objects with downward velocity in
					// the same frame they detach.
					mob.Velocity = new Vector2(mob.Velocity.X, Math.Min(0, mob.Velocity.Y));
				}
				else if (mob.Velocity == Vector2.Zero && mob.Rotation == 0) {
					State.Stats.MobilesStationary++;
				}
				else {
					State.Stats.MobilesMoving++;
				}

				Vector2 pos;
				float rotation;

				// An attached mob rides the support's velocity and rotation, using the support's
				// clock.
				if (mob.AttachedTo is { }) {
					if (mob.AttachedTo.IsRealtime) {
						pos = mob.AttachedTo.Velocity * (float)delta.RealtimeElapsed + mob.Velocity * (float)delta.RealtimeElapsed;
						rotation = mob.AttachedTo.Rotation * (float)delta.RealtimeElapsed;
					}
					else {
						pos = mob.AttachedTo.Velocity * (float)delta.TimestepElapsed + mob.Velocity * (float)delta.TimestepElapsed;
						rotation = mob.AttachedTo.Rotation * (float)delta.TimestepElapsed;
					}
				}
				else if (mob.IsRealtime) {
					pos = mob.Velocity * (float)delta.RealtimeElapsed;
					rotation = mob.Rotation * (float)delta.RealtimeElapsed;
				}
				else {
					pos = mob.Velocity * (float)delta.TimestepElapsed;
					rotation = mob.Rotation * (float)delta.TimestepElapsed;
				}

				mob.Location += pos;
				mob.Orientation += rotation;
			}
		}
	}

	class PhysicsSystem : System<IPhysical>
	{
		public PhysicsSystem(GameState game) : base(game) {}

		public override void Update(Elapse delta) {

			// Runs after motion has been applied. Pushback and landing correct the new location.
			foreach (var mob in Entities) {
				bool collidedWithTerrain = false;
				var travel = mob.Location - mob.PreviousLocation;
				var bounds = GetBounds(mob);

				if (mob.CollidesWithTerrain) {

					foreach (var collision in mob.Collisions.Where(t => mob.AttachedTo != t.Target && t.Target.IsTerrain)) {
						var target = collision.Target;
						var targetTravel = target.Location - target.PreviousLocation;
						var intersection = collision.Intersection;

						// A full-width overlap means the mob is inside or above the target, not
						// beside it, so it is not treated as a side hit.
						bool horizontal = intersection.Width != bounds.Width && intersection.Width != target.Size.X;
						bool vertical = intersection.Height != bounds.Height && intersection.Height != target.Size.Y;

						// Corners are counted as bumping into walls.
						if (horizontal) {
							collidedWithTerrain = true;
							float offset = -travel.X;
							if (offset == 0) {
								// If the mob did not move but was still overlapped, for example
								// pushed by a platform, it is nudged one unit away from the
								// overlap centre.
								offset = (bounds.Center.X < intersection.Center.X ? -1 : 1);
							}
							// Stop movement in this direction (velocity/travel will be reset when we set mob.Location next frame)
							mob.Location = new Vector2(mob.Location.X + offset + targetTravel.X, mob.Location.Y);
							bounds.Location = mob.Location.ToPoint();
							mob.Velocity = new Vector2(0, mob.Velocity.Y);
						}
						if (vertical) {
							collidedWithTerrain = true;
							// Landing only counts from above. A corner hit while moving sideways
							// pushes back instead.
							if ((!horizontal || travel.X == 0) && bounds.Center.Y < intersection.Center.Y) {
								mob.AttachedTo = target;
								// Platforms move fast enough to attach to, but if we "land" on a platform
								// we don't want to keep its speed.
							}
							else {
								float offset = -travel.Y;
								if (offset == 0) {
									offset = (bounds.Center.Y < intersection.Center.Y ? -1 : 1);
								}
								// Get directly to the surface (velocity/travel will be reset when we set mob.Location next frame)
								mob.Location = new Vector2(mob.Location.X, mob.Location.Y + offset + targetTravel.Y);
								bounds.Location = mob.Location.ToPoint();
							}
							mob.Velocity = new Vector2(mob.Velocity.X, 0);
						}
					}
				}

				// World edges clamp location and cut off only the velocity going outward.
				if (bounds.Left <= 0) {
					mob.Velocity = new Vector2(Math.Max(mob.Velocity.X, 0), mob.Velocity.Y);
					mob.Location = new Vector2(0, mob.Location.Y);
				}
				if (bounds.Right >= State.WorldBounds.Width) {
					mob.Velocity = new Vector2(Math.Min(mob.Velocity.X, 0), mob.Velocity.Y);
					mob.Location = new Vector2(State.WorldBounds.Width - mob.Size.X, mob.Location.Y);
				}

				var frameTime = (float)(mob.IsRealtime
				? delta.RealtimeElapsed
				: delta.TimestepElapsed);

				if (mob.AttachedTo is { }) {
					// If we stop moving, stop our thing from moving.
					var modVelX = mob.Velocity.X;
					// Friction slows the mob toward zero but never reverses direction. With
					// friction 900 and a step of 0.01 it removes 9 per frame.
					if (modVelX > 0) {
						modVelX = Math.Max(0, modVelX - mob.Friction * frameTime);
					}
					else if (modVelX < 0) {
						modVelX = Math.Min(0, modVelX + mob.Friction * frameTime);
					}
					mob.Velocity = new Vector2(modVelX, 0);

					// For one frame, GUI display my think we colided even when we're actually
					// attached. This method is (probably) wrong, but I presume it's
					// very uncommon.
					if (!mob.Collisions.Any(c => c.Target == mob.AttachedTo)) {
						mob.AttachedTo = null;
					}
				}

				else if (!collidedWithTerrain) {
					// Mass is used as a downward acceleration: 600 units per second squared.
					mob.Velocity += new Vector2(0, mob.Mass * frameTime);
				}
			}
		}

		private Rectangle GetBounds(ICollidable collidable) => new Rectangle(collidable.Location.ToPoint(), collidable.Size);
	}
}
