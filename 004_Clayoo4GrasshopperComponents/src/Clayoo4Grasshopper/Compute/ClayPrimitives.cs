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

        public static ClayPrimitiveResult CreateClaySphere(ClaySphereParameters p)
        {
            return ToResult(ReplayStateFactory.Compute(new SphereParameters
            {
                Plane = p.referential, IsQuad = p.sphereType, Radius = p.radius, DivX = p.segmentsX, DivY = p.segmentsY
            }));
        }

        public static ClayPrimitiveResult CreateClayEllipsoid(ClayEllipsoidParameters p)
        {
            return ToResult(ReplayStateFactory.Compute(new EllipsoidParameters
            {
                Plane = p.referential, IsQuad = p.ellipsoidType, X = p.radiusX, Y = p.radiusY, Z = p.radiusZ,
                DivX = p.segmentsX, DivY = p.segmentsY
            }));
        }

        public static ClayPrimitiveResult CreateClayPlane(ClayPlaneParameters p)
        {
            return ToResult(ReplayStateFactory.Compute(new PlaneParameters
            {
                Plane = p.referential, X = p.sizeX, Y = p.sizeY, DivX = p.segmentsX, DivY = p.segmentsY
            }));
        }

        public static ClayPrimitiveResult BuildCylinder(ClayCylinderProperties p)
        {
            return ToResult(ReplayStateFactory.Compute(new CylinderParameters
            {
                Plane = p.BasePlane, Radius = p.Radius, Height = p.Height, SegmentsX = p.Segments, SegmentsY = p.SegmentsZ,
                CapTop = p.CapTop, CapBottom = p.CapBottom
            }));
        }

        public static ClayPrimitiveResult BuildTruncatedCone(ClayConeTruncatedProperties p)
        {
            return ToResult(ReplayStateFactory.Compute(new TruncatedConeParameters
            {
                Plane = p.BasePlane, RadTop = p.RadiusA, RadBot = p.RadiusB, H = p.Height, DivX = p.Segments, DivY = p.SegmentsZ,
                CapTopId = p.CapTop, CapBotId = p.CapBottom
            }));
        }

        private static ClayPrimitiveResult ToResult(ClayResult result)
        {
            return new ClayPrimitiveResult { IsError = result.HasError, createdClayObject = result.Clays3 };
        }
    }
}
