/*
 * Holds one collision test's outcome, which test kind ran, and the overlap rectangle.
 */
using Microsoft.Xna.Framework;

namespace thaums.Physics
{
    struct TestResult
    {
        public bool Collided;
        public TestType Test;
        public Rectangle Intersection;
    }
}
