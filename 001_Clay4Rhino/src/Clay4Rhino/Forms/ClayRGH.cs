using ClayKernel.Geometry;
using ClayMeshing;
using Gumballs;
using Rhino.Geometry;

namespace Clay4Rhino.Forms
{
    /// <summary>
    /// The torus as the Grasshopper component gives it: its plane, the radius of the ring
    /// (externalRadius), its thickness (internalRadius), the segments around and along the ring.
    /// </summary>
    public class TorusParameters
    {
        public Plane Cross;
        public double externalRadius;
        public double internalRadius;
        public int rNum;
        public int stepZ;
    }

    /// <summary>
    /// The built clays, or the error of the build.
    /// </summary>
    public class ClayRGHResult
    {
        public bool Error;
        public Clay[] Clay;
    }

    /// <summary>
    /// Primitives of the Grasshopper components, built as the primitive commands build theirs.
    /// </summary>
    public static class ClayRGH
    {
        public static ClayRGHResult CreateTorus(TorusParameters p)
        {
            ClayResult result = ReplayStateFactory.Compute(new Commands.Primitives.TorusParameters
            { Plane = p.Cross, Radius = p.externalRadius, Thick = p.internalRadius, DivX = p.rNum, DivY = p.stepZ });
            return new ClayRGHResult { Error = result.HasError, Clay = result.Clays };
        }
    }
}
