using Clay4Rhino.Commands.Primitives;
using ClayKernel.Geometry;
using ClayMeshing;
using Gumballs;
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

    /// <summary>
    /// The built clays, or the error of the build.
    /// </summary>
    public class ClayBuildPrimitiveResult
    {
        public bool Error;
        public Clay[] SubresultsRes;
    }

    /// <summary>
    /// Builds the cylinder and the truncated cone of the components as the primitive commands
    /// build theirs.
    /// </summary>
    public static class ClayBuildPrimitiveExecuter
    {
        public static ClayBuildPrimitiveResult BuildCylinder(ClayCylinderProperties p)
        {
            return ToResult(ReplayStateFactory.Compute(new CylinderParameters
            {
                Plane = p.BasePlane, Radius = p.Radius, Height = p.Height, SegmentsX = p.Segments, SegmentsY = p.SegmentsZ,
                CapTop = p.CapTop, CapBottom = p.CapBottom
            }));
        }

        public static ClayBuildPrimitiveResult BuildTruncatedCone(ClayConeTruncatedProperties p)
        {
            return ToResult(ReplayStateFactory.Compute(new TruncatedConeParameters
            {
                Plane = p.BasePlane, RadTop = p.RadiusA, RadBot = p.RadiusB, H = p.Height, DivX = p.Segments, DivY = p.SegmentsZ,
                CapTopId = p.CapTop, CapBotId = p.CapBottom
            }));
        }

        private static ClayBuildPrimitiveResult ToResult(ClayResult result)
        {
            return new ClayBuildPrimitiveResult { Error = result.HasError, SubresultsRes = result.Clays3 };
        }
    }
}
