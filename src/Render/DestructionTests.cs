using System;
using thaums.Physics;
using Microsoft.Xna.Framework;

namespace thaums.Render
{
	static class DestructionTests
	{
		/// <summary>
		/// Carves the source mask out of the target's collision bits and pixel alpha. It sweeps
		/// back along the frame's travel so fast movers leave a continuous cut.
		/// </summary>
		public static void DamageEntity(ICollidable source, IDestructible target) {
			var sMask = source.CollisionBits;
			var sBounds = new Rectangle(source.Location.ToPoint(), source.Size);
			var tBounds = new Rectangle(target.Location.ToPoint(), target.Size);

			var pos = source.Location;
			var orient = source.Orientation;
			var truTravel = pos - source.PreviousLocation;
			var truRotate = orient - source.PreviousOrientation;

			// Hacky: We're checking if damage bounds overlap any number of times
			// at 1 ss per object move, or use intermediate frame state manually.
			// Can't just damage once, since it may go around corners.

			if (Math.Abs(truTravel.X) > Math.Abs(truTravel.Y)) { // Overestimated, but fine.
				// One sample per unit of the larger axis. A travel of (12, 3) gives 13 samples
				// from the current position back to the previous one.
				var stepCount = Math.Abs(truTravel.X);
				for (int i = 0; i <= stepCount; i++) {
					DamageMask(sMask, target, new Rectangle(pos.ToPoint(), sBounds.Size), tBounds, orient);
					pos -= truTravel / stepCount;
					orient -= truRotate / stepCount;
				}
			}
			else if (truTravel != Vector2.Zero) {
				var stepCount = Math.Abs(truTravel.Y);
				for (int i = 0; i <= stepCount; i++) {
					DamageMask(sMask, target, new Rectangle(pos.ToPoint(), sBounds.Size), tBounds, orient);
					pos -= truTravel / stepCount;
					orient -= truRotate / stepCount;
				}
			}
			else if (truRotate != 0) {
				// No movement, but we want to ensure something moving at high
				// rotational velocity into a wall still chops that wall into
				// nice pieces. 
				for (int i = 0; i <= 5; i++) {
					DamageMask(sMask, target, new Rectangle(pos.ToPoint(), sBounds.Size), tBounds, orient);
					pos -= truTravel / 5;
					orient -= truRotate / 5;
				}
			}
			// Final location+orientation.
			else {
				DamageMask(sMask, target, sBounds, tBounds, source.Orientation);
			}
		}

		private static void DamageMask(byte[] sourceMask, ICollidable target, Rectangle sourceBounds, Rectangle targetBounds, float sourceOrientation) {
			var sMaskBounds = new Rectangle(Point.Zero, sourceBounds.Size);
			var tMaskBounds = new Rectangle(Point.Zero, targetBounds.Size);
			var intersection = Rectangle.Intersect(sourceBounds, targetBounds);

			// Maps world points into the unrotated source mask, rotating about the source centre.
			var rotator = Matrix.CreateTranslation(-sourceBounds.Left - sourceBounds.Width / 2, -sourceBounds.Top - sourceBounds.Height / 2, 0)
			              * Matrix.CreateRotationZ(-sourceOrientation)
			              * Matrix.CreateTranslation(sourceBounds.Width / 2, sourceBounds.Height / 2, 0);

			for (int x = intersection.Left; x < intersection.Right; x++) {
				for (int y = intersection.Top; y < intersection.Bottom; y++) {
					var v = new Vector2(x, y);
					var s = Vector2.Transform(v, rotator).ToPoint();
					var t = v.ToPoint() - targetBounds.Location;
					// Fine, but maybe look into DDA/Bresenham for more solid coverage.
					for (int j = t.X - 1; j <= t.X + 1; j++) {
						for (int k = t.Y - 1; k <= t.Y + 1; k++) {
							var tChecked = new Point(j, k);
							// Both indices are checked so rotated or edge samples never index
							// outside either mask.
							if (sMaskBounds.Contains(s) && tMaskBounds.Contains(tChecked)) {
								target.CollisionBits[tChecked.Y * targetBounds.Width + tChecked.X] &= (byte) ~sourceMask[s.Y * sourceBounds.Width + s.X];
								target.CollisionPixels[tChecked.Y * targetBounds.Width + tChecked.X].A &= (byte) ~sourceMask[s.Y * sourceBounds.Width + s.X];
							}
						}
					}
				}
			}
		}
	}
}
