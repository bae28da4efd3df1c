/*
 * Geometry helpers for ClayFactory's mesh construction. GetGridIndices adjusts ring offsets from
 * ClayMeshBuilder for closed grids. BuildPlanarGrid lays out rows of points running from a
 * boundary to a center point, and AddFaceFromPoints turns a point loop into new builder vertices,
 * edges and one face. BuildContext collects offset indices, and EdgeMidpointEvaluator with
 * MidpointDelegates finds the smallest origin distance of a vertex's edge midpoints.
 */
using System.Collections.Generic;
using System.Linq;
using ClayKernel;
using ClayKernel.Geometry;
using Rhino.Geometry;

namespace ClayMeshing
{
    internal static partial class ClayFactory
    {
        /// <summary>
        /// Takes the offsets from ClayMeshBuilder.ComputeRingOffsets and, for closed grids, shifts
        /// nextStart and baseEnd forward by one.
        /// </summary>
        private static void GetGridIndices(int ring, int count, int level, bool closed, out int baseStart, out int baseEnd, out int currentStart, out int currentEnd, out int nextStart, out int nextEnd)
        {
            ClayMeshBuilder.ComputeRingOffsets(ring, count, level, out baseStart, out baseEnd, out currentStart, out currentEnd, out nextStart, out nextEnd);
            if (closed)
            {
                nextStart = nextStart + 1;
                baseEnd = baseEnd + 1;
            }
        }

        /// <summary>
        /// Adds every point as a new vertex, except that an open loop leaves out its last point. It
        /// then links consecutive vertices with edges, wrapping the last vertex back to the first
        /// and storing each edge as a sorted index pair. The face is added before the edges are
        /// told about it, because they need its index.
        /// </summary>
        private static void AddFaceFromPoints(ClayMeshBuilder builder, Point3f[] points, bool closed)
        {
            int len = closed ? points.Length : (points.Length - 1);
            var vertexIndices = new int[len];
            var edgeIndices = new int[len];
            for (var k = 0; k < len; ++k)
            {
                vertexIndices[k] = builder.AddVertex(new Vertex(points[k]));
            }
            for (var k = 0; k < vertexIndices.Length; ++k)
            {
                edgeIndices[k] = builder.AddEdge(new Edge(Edge.SortIndices(vertexIndices[k], vertexIndices[(k + 1) % (vertexIndices.Length)])));
            }
            var face = new Face(vertexIndices, edgeIndices, BoundaryType.Internal);
            var faceIndex = builder.AddFace(face);
            for (var k = 0; k < edgeIndices.Length; ++k)
            {
                builder.edges[edgeIndices[k]].AddFace(faceIndex);
            }
        }

        /// <summary>
        /// Returns rows × columns points, stored row by row. Row 0 holds the first columns boundary
        /// points, the last row repeats the center, and row i moves each boundary point i steps
        /// toward the center. The boundary needs at least columns points and at least three points.
        /// </summary>
        private static Point3f[] BuildPlanarGrid(int columns, int rows,
            Point3f[] boundary, Point3d target)
        {
            var count = columns * rows;
            var points = new Point3f[count];

            var plane = new Plane(boundary[0], boundary[1], boundary[2]);
            // The center is the target projected onto the plane through the first three boundary
            // points.
            var closest = plane.ClosestPoint(target);
            var projected = new Point3f { X = (float)closest.X, Y = (float)closest.Y, Z = (float)closest.Z };
            var center = new Point3f { X = projected.X, Y = projected.Y, Z = projected.Z };
            for (var k = 0; k < columns; ++k)
            {
                points[k] = new Point3f(boundary[k].X, boundary[k].Y, boundary[k].Z);
            }

            // Step length comes from boundary[0] alone. With that point 10 from the center and 3
            // rows, the step is 5, and row 1 moves every boundary point 5 units toward the center.
            var step = center.DistanceTo(boundary[0]);
            step = step / (rows - 1);

            for (var i = 1; i < rows - 1; ++i)
            {
                for (var k = 0; k < columns; ++k)
                {
                    var point = new Point3f(boundary[k].X, boundary[k].Y, boundary[k].Z);
                    var direction = new Vector3d(center - point);
                    direction.Unitize();
                    point.Transform(Transform.Translation(direction * step * i));
                    points[i * columns + k] = point;
                }
            }

            for (var k = count - columns; k < count; ++k)
            {
                points[k] = new Point3f(center.X, center.Y, center.Z);
            }

            return points;
        }

        /// <summary>
        /// Holds an index list and an offset; Indices must be set before AddOffsetIndex is called.
        /// </summary>
        private sealed class BuildContext
        {
            public List<int> Indices;
            public int IndexOffset;

            internal void AddOffsetIndex(int index)
            {
                Indices.Add(index + IndexOffset);
            }
        }

        private sealed class EdgeMidpointEvaluator
        {
            public Clay Clay;

            /// <summary>
            /// Returns the smallest of current and the origin distances of this vertex's edge
            /// midpoints, and with no edges it returns current. With midpoints 3 and 5 away and
            /// current 4 it returns 3.
            /// </summary>
            internal double MinEdgeDistance(double current, int vertexIndex)
            {
                var edges = Clay.Vertices[vertexIndex].Edges;
                return edges.Select(edge => CreateVertexRef(edge))
                    .Select(vertexRef => CreateEdgeSegment(vertexRef))
                    .Select(segment => MidpointDelegates.Instance.ComputeMidpoint(segment))
                    .Select(midpoint => MidpointDelegates.Instance.DistanceFromOrigin(midpoint))
                    .Concat(new[] { current })
                    .Min();
            }

            internal IndexedPoint<int, Point3f> CreateVertexRef(int edgeIndex)
            {
                return new IndexedPoint<int, Point3f>(edgeIndex, Clay.Vertices[Clay.Edges[edgeIndex].I].Location);
            }

            internal EdgeSegment<IndexedPoint<int, Point3f>, Point3f> CreateEdgeSegment(IndexedPoint<int, Point3f> vertexRef)
            {
                return new EdgeSegment<IndexedPoint<int, Point3f>, Point3f>(vertexRef, Clay.Vertices[Clay.Edges[vertexRef.edge].J].Location);
            }
        }

        private sealed class MidpointDelegates
        {
            /// <summary>
            /// A stateless shared instance used by the LINQ chain in MinEdgeDistance.
            /// </summary>
            public static readonly MidpointDelegates Instance = new MidpointDelegates();

            internal Point3d ComputeMidpoint(EdgeSegment<IndexedPoint<int, Point3f>, Point3f> segment)
            {
                // Averages the two segment points coordinate by coordinate, so (0,0,0) and (2,4,6)
                // give (1,2,3).
                return new Point3d((segment.e().i.X + segment.j.X) * 0.5, (segment.e().i.Y + segment.j.Y) * 0.5, (segment.e().i.Z + segment.j.Z) * 0.5);
            }

            internal double DistanceFromOrigin(Point3d midpoint)
            {
                return midpoint.DistanceTo(Point3d.Origin);
            }
        }
    }
}
