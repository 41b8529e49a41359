/*
 * Checks that per-pixel collision reports a hit only where a rectangle overlaps a solid pixel of
 * the target's row-major bitmap.
 */
using Microsoft.Xna.Framework;
using thaums.Physics;
using Xunit;

namespace thaums.Tests
{
    public class CollisionRulesTests
    {
        // A 4x2 target at (10, 10) whose only solid pixel is its bottom-right one.
        static readonly byte[] Bits = { 0, 0, 0, 0, 0, 0, 0, 255 };
        static readonly Rectangle Target = new Rectangle(10, 10, 4, 2);

        [Fact]
        public void PerPixelHitsOnlyASolidPixelOfTheTarget()
        {
            // This overlap is (10,10,2,2), covering bits 0, 1, 4 and 5, which are all zero.
            var miss = CollisionTests.CollidesPerPixel(new Rectangle(8, 8, 4, 4), Target, Bits);
            // This overlap is (12,11,2,1), covering bits 6 and 7, and bit 7 is solid.
            var hit = CollisionTests.CollidesPerPixel(new Rectangle(12, 11, 4, 4), Target, Bits);

            Assert.False(miss.Collided);
            Assert.True(hit.Collided);
            // The reported intersection is the one solid pixel, not the whole two-pixel overlap.
            Assert.Equal(new Rectangle(13, 11, 1, 1), hit.Intersection);
        }
    }
}
