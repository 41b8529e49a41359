/*
 * Kinds of collision test: bounding-box overlap or per-pixel comparison.
 */
namespace thaums.Physics
{
    enum TestType
    {
        BoundingBox,
        PerPixel
    }
}
