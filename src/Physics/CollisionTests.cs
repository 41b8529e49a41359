using Microsoft.Xna.Framework;

namespace thaums.Physics
{
    /// <summary>
    /// Manages the execution of collision tests between two entities.
    /// </summary>
    static class CollisionTests
    {
        public static TestResult Collides(ICollidable a, ICollidable b,
            Rectangle ab, Rectangle bb)
        {
            // A cheap box test comes first; the pixel scan runs only on overlapping boxes.
            if (ab.Intersects(bb))
            {
                // Because of variety optimizations, this function can only
                // test terrain targets. Everything else falls back to boxing.
                //
                // If either side is not a terrain, there is no use for
                // a per-pixel intersection test.
                if (b.IsTerrain)
                {
                    // Test results are relative to the world, since rectangles
                    // provided are world-relative boxes. 
                    if (a.Orientation != 0)
                    {
                        return CollidesPerPixelRotated(ab, bb, b.CollisionBits, a.Orientation);
                    }
                    else
                    {
                        return CollidesPerPixel(ab, bb, b.CollisionBits);
                    }
                }
                else
                {
                    return new TestResult()
                    {
                        Collided = true,
                        Test = TestType.BoundingBox,
                    };
                }
            }
            else
            {
                return new TestResult()
                {
                    Collided = false,
                    Test = TestType.BoundingBox,
                };
            }
        }

        public static TestResult CollidesPerPixel(Rectangle sourceBounds, Rectangle targetBounds, byte[] targetBits)
        {
            Rectangle intersection = Rectangle.Intersect(sourceBounds, targetBounds);

            // Returns at the first set pixel, so Intersection is a single pixel, not the full
            // overlap.
            for (int x = intersection.Left; x < intersection.Right; x++)
            {
                for (int y = intersection.Top; y < intersection.Bottom; y++)
                {
                    // targetBits is a row-major mask sized Width times Height of the target
                    // bounds, with non-zero meaning solid.
                    if (targetBits[(x - targetBounds.Left) + (y - targetBounds.Top) * targetBounds.Width] != 0)
                    {
                        // Intersection.
                        return new TestResult()
                        {
                            Collided = true,
                            Test = TestType.PerPixel,
                            Intersection = new Rectangle(x, y, 1, 1),
                        };
                    }
                }
            }

            return new TestResult()
            {
                Collided = false,
                Test = TestType.PerPixel,
                Intersection = Rectangle.Empty,
            };
        }

        public static TestResult CollidesPerPixelRotated(Rectangle sourceBounds, Rectangle targetBounds,
            byte[] targetBits, float sourceOrientation)
        {
            var localTargetBounds = new Rectangle(Point.Zero, targetBounds.Size);
            // Despite its name, this scan uses the orientation only to choose this path; the loop
            // matches the unrotated test plus a bounds check.
            Rectangle intersection = Rectangle.Intersect(sourceBounds, targetBounds);

            // Scan every pixel inside of the collision box and check if it
            // points at a set pixel of the target.
            for (int x = intersection.Left; x < intersection.Right; x++)
            {
                for (int y = intersection.Top; y < intersection.Bottom; y++)
                {
                    // Create a vector representing the natural intersection.
                    var worldPoint = new Vector2(x, y);

                    // Convert the point to a local space, relative
                    // to the target's texture.
                    Point localPoint = ((worldPoint) - targetBounds.Location.ToVector2()).ToPoint();
                    if (localTargetBounds.Contains(localPoint)
                        && targetBits[localPoint.Y * targetBounds.Width + localPoint.X] != 0)
                    {
                        // Intersection.
                        return new TestResult()
                        {
                            Collided = true,
                            Test = TestType.PerPixel,
                            Intersection = new Rectangle(x, y, 1, 1),
                        };
                    }
                }
            }

            return new TestResult()
            {
                Collided = false,
                Test = TestType.PerPixel,
                Intersection = Rectangle.Empty,
            };
        }
    }
}
