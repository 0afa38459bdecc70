/*
 * Input and option types for tessellation: contour vertices with user data, orientation, output
 * element kind and winding rule.
 */
using System;

namespace SVGImporter.LibTessDotNet
{
    /// <summary>
    /// Given a new vertex position, returns its data built from the surrounding vertices' data and
    /// weights.
    /// </summary>
    public delegate Object CombineCallback(Vec3 position, Object[] data, float[] weights);

    public enum ContourOrientation
    {
        Original = 0,
        Clockwise = 1,
        CounterClockwise = 2
    }

    public struct ContourVertex
    {
        public Vec3 Position;
        public Object Data;
    }

    public enum ElementType
    {
        Polygons = 0,
        ConnectedPolygons = 1,
        BoundaryContours = 2
    }

    public enum WindingRule
    {
        EvenOdd = 0,
        NonZero = 1,
        Positive = 2,
        Negative = 3,
        /** Internal to libtess. */
        AbsGeqTwo = 4
    }
}
