using System;
using System.Collections.Generic;
using ClayKernel.Geometry;
using Rhino.Geometry;
using Point3f = Rhino.Geometry.Point3f;
using Vector3f = Rhino.Geometry.Vector3f;

namespace ClayMeshing
{
    /// <summary>
    /// Collapses vertices that coincide within a small distance and rebuilds the faces on the
    /// surviving vertices.
    /// </summary>
    static internal class MeshWelder
    {
        private const Double DefaultTolerance = 0.001;

        static internal Rhino.Geometry.Mesh Weld(Rhino.Geometry.Mesh mesh)
        {
            // Remove duplicate vertices
            var vertexMap = new Dictionary<Point3d, int>(new Point3dComparer(DefaultTolerance));

            int count = mesh.Vertices.Count;
	  
            // remap[i] holds the welded index of original vertex i, so every face corner can be
            // rewritten without searching.
            var remap = new int[count];

            int nextIndex = 0;
            var uniqueVertices = new List<Point3d>();

            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                var vertex = mesh.Vertices[i];
                // The first vertex seen in a cluster becomes its representative, so the result
                // depends on vertex order.
                if (!vertexMap.ContainsKey(vertex))
                {
                    remap[i] = nextIndex;
                    vertexMap.Add(vertex, nextIndex++);
                    uniqueVertices.Add(vertex);
                }
                else
                    remap[i] = vertexMap[vertex];
            }

            var weldedMesh = new Mesh();
            weldedMesh.Vertices.AddVertices(uniqueVertices);
			
            // Faces are copied one to one even when welding makes two corners equal, so degenerate
            // faces are kept.
            foreach (MeshFace face in mesh.Faces)
            {
                weldedMesh.Faces.AddFace(remap[face.A],
                        remap[face.B], remap[face.C], remap[face.D]);
            }

            return weldedMesh;
        }
        /// <summary>
        /// Equality treats points up to maxDistance apart as equal (0.1 unless given), and every
        /// point shares one hash so that each candidate is compared by Equals.
        /// </summary>
        internal class Point3dComparer : EqualityComparer<Point3d>
        {
            private Double tolerance;

            internal Point3dComparer(Double maxDistance = 0.1)
            {
                tolerance = maxDistance;
            }

            // Equals method for the comparer class
            public override bool Equals(Point3d x, Point3d y)
            {
                // Account for numerical imprecision
                if ((x - y).SquareLength <= tolerance * tolerance)
                    return true;
                else
                    return false;
            }

            // GetHashCode for the comparer class
            public override int GetHashCode(Point3d obj)
            {
                // Distance-based equality cannot be split into hash buckets without separating
                // points that Equals would match, so all points share one hash.
                return 0;
            }

        }
        internal class Point3fComparer : EqualityComparer<Point3f>
        {
            private Double tolerance;
            private int decimals;

            internal Point3fComparer() : this(1)
            {
            }

            /// <summary>
            /// With no arguments this hashes at one decimal and matches within 0.001, far tighter
            /// than the Point3d comparer.
            /// </summary>
            internal Point3fComparer(int decimalPlaces, Double maxDistance = (Double) .001)
            {
                tolerance = maxDistance;
                decimals = decimalPlaces;
            }

            // Equals method for the comparer class
            public override bool Equals(Point3f x, Point3f y)
            {
                // Account for numerical imprecision
                if ((x - y).Length <= tolerance)
                    return true;
                else
                    return false;
            }

            // GetHashCode for the comparer class
            public override int GetHashCode(Point3f obj)
            {
                var rounded = new Point3f((Single) Math.Round(obj.X, decimals), (Single) Math.Round(obj.Y, decimals),
                    (Single) Math.Round(obj.Z, decimals));
                return rounded.GetHashCode();
            }
        }
    }
}
