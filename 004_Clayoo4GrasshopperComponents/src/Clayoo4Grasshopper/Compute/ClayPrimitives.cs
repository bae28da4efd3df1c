using Clay4Rhino.Commands.Primitives;
using ClayKernel.Geometry;
using ClayMeshing;
using Clayoo4Grasshopper.Components.Primitives;
using Gumballs;
using Rhino.Geometry;

namespace Clayoo4Grasshopper.Compute
{
    /// <summary>
    /// The sphere, ellipsoid, plane, cylinder and truncated cone primitives of the components, built
    /// as the primitive commands build theirs.
    /// </summary>
    public static class ClayPrimitives
    {
        /// <summary>
        /// These are plain public fields that components fill. The two segment counts become the
        /// primitive's DivX and DivY.
        /// </summary>
        public class ClaySphereParameters
        {
            public Plane referential;
            /// <summary>True for the quad sphere, false for the polygonal one.</summary>
            public bool sphereType;
            public double radius;
            public int segmentsX;
            public int segmentsY;
        }

        public class ClayEllipsoidParameters
        {
            public Plane referential;
            /// <summary>True for the quad ellipsoid, false for the polygonal one.</summary>
            public bool ellipsoidType;
            public double radiusX;
            public double radiusY;
            public double radiusZ;
            public int segmentsX;
            public int segmentsY;
        }

        public class ClayPlaneParameters
        {
            public Plane referential;
            public double sizeX;
            public double sizeY;
            public int segmentsX;
            public int segmentsY;
        }

        public class ClayPrimitiveResult
        {
            public bool IsError;
            public Clay[] createdClayObject;
        }

        /// <summary>
        /// This goes through the same factory as the sphere command, so equal values give equal
        /// clay in a component and in the command.
        /// </summary>
        public static ClayPrimitiveResult CreateClaySphere(ClaySphereParameters parameters)
        {
            return ToResult(ReplayStateFactory.Compute(new SphereParameters
            {
                Plane = parameters.referential, IsQuad = parameters.sphereType, Radius = parameters.radius, DivX = parameters.segmentsX, DivY = parameters.segmentsY
            }));
        }

        public static ClayPrimitiveResult CreateClayEllipsoid(ClayEllipsoidParameters parameters)
        {
            return ToResult(ReplayStateFactory.Compute(new EllipsoidParameters
            {
                Plane = parameters.referential, IsQuad = parameters.ellipsoidType, X = parameters.radiusX, Y = parameters.radiusY, Z = parameters.radiusZ,
                DivX = parameters.segmentsX, DivY = parameters.segmentsY
            }));
        }

        public static ClayPrimitiveResult CreateClayPlane(ClayPlaneParameters parameters)
        {
            return ToResult(ReplayStateFactory.Compute(new PlaneParameters
            {
                Plane = parameters.referential, X = parameters.sizeX, Y = parameters.sizeY, DivX = parameters.segmentsX, DivY = parameters.segmentsY
            }));
        }

        /// <summary>
        /// The cap values pass through unchanged, and the factory closes an end only for a value
        /// above -1. So the properties must already hold the kernel's cap indices, not the cap
        /// parameter's 0, 1 or 2.
        /// </summary>
        public static ClayPrimitiveResult BuildCylinder(ClayCylinderProperties properties)
        {
            return ToResult(ReplayStateFactory.Compute(new CylinderParameters
            {
                Plane = properties.BasePlane, Radius = properties.Radius, Height = properties.Height, SegmentsX = properties.Segments, SegmentsY = properties.SegmentsZ,
                CapTop = properties.CapTop, CapBottom = properties.CapBottom
            }));
        }

        /// <summary>
        /// RadiusA is the top radius and RadiusB the bottom one.
        /// </summary>
        public static ClayPrimitiveResult BuildTruncatedCone(ClayConeTruncatedProperties properties)
        {
            return ToResult(ReplayStateFactory.Compute(new TruncatedConeParameters
            {
                Plane = properties.BasePlane, RadTop = properties.RadiusA, RadBot = properties.RadiusB, H = properties.Height, DivX = properties.Segments, DivY = properties.SegmentsZ,
                CapTopId = properties.CapTop, CapBotId = properties.CapBottom
            }));
        }

        /// <summary>
        /// Only the error flag and the clays are kept; the result's message is not passed on.
        /// </summary>
        private static ClayPrimitiveResult ToResult(ClayResult result)
        {
            return new ClayPrimitiveResult { IsError = result.HasError, createdClayObject = result.Clays };
        }
    }
}
