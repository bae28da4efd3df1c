using ClayKernel.Geometry;
using ClayMeshing;
using Rhino.Geometry;

namespace Clayoo4Grasshopper.Compute
{
    /// <summary>
    /// The sphere, ellipsoid and plane primitives of the components, built by the kernel on the
    /// given referential.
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
            return ToResult(ClayFactory.CreateMesh(new TransitionSettings
            {
                ConstructionPlane = p.referential,
                IsCapped = p.sphereType,
                TransitionWidth = p.radius,
                TransitionSegmentsU = p.segmentsX,
                TransitionSegmentsV = p.segmentsY
            }));
        }

        public static ClayPrimitiveResult CreateClayEllipsoid(ClayEllipsoidParameters p)
        {
            return ToResult(ClayFactory.BuildScaledDisc(new BlendSettings
            {
                ConstructionPlane = p.referential,
                IsSmooth = p.ellipsoidType,
                StartRadius = p.radiusX,
                EndRadius = p.radiusY,
                Thickness = p.radiusZ,
                BlendSegmentsU = p.segmentsX,
                BlendSegmentsV = p.segmentsY
            }));
        }

        public static ClayPrimitiveResult CreateClayPlane(ClayPlaneParameters p)
        {
            return ToResult(ClayFactory.CreateGridGeometry(new WorldPlaneSettings
            {
                ConstructionPlane = p.referential,
                Width = p.sizeX,
                Depth = p.sizeY,
                GridCountU = p.segmentsX,
                GridCountV = p.segmentsY
            }));
        }

        private static ClayPrimitiveResult ToResult(ClayResult result)
        {
            return new ClayPrimitiveResult { IsError = result.HasError, createdClayObject = result.Clays3 };
        }
    }
}
