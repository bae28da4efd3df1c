using Rhino.Geometry;

namespace Clayoo4Grasshopper.Components.Primitives
{
    /// <summary>
    /// The cylinder's inputs; each cap is -1 for none, 0 for an n-gon, 1 for polygons.
    /// </summary>
    public class ClayCylinderProperties
    {
        public Plane BasePlane;
        public double Height, Radius;
        public int Segments, SegmentsZ, CapTop, CapBottom;
    }

    /// <summary>
    /// The truncated cone's inputs: RadiusA at the top, RadiusB at the bottom; caps as the
    /// cylinder's.
    /// </summary>
    public class ClayConeTruncatedProperties
    {
        public Plane BasePlane;
        public double Height, RadiusA, RadiusB;
        public int Segments, SegmentsZ, CapTop, CapBottom;
    }
}
