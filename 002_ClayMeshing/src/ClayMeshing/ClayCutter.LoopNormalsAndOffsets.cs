/*
 * Helpers for cutting a Clay mesh, all working on vertex loops and on the edges around a vertex.
 * They triangulate a loop and average face normals at each corner, and turn a normal so it points
 * away from a neighbouring edge. They also test a loop for flatness, walk chains of vertices and
 * fans of faces around one vertex, and place a point at a set distance from several planes.
 * TriangulatePolygon returns faces that index positions in the loop, which is the form
 * ComputeVertexNormals expects, and FindSeedIndex takes a normals array indexed the same way.
 * SolveOffsetPoint calls itself and the two-direction and cosine helpers to reduce many planes to
 * cases of three or fewer.
 */
using ClayKernel.Geometry;
using ClayKernel.MathTools;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClayMeshing
{
    internal static partial class ClayCutter
    {
        /// <summary>
        /// Finds the loop position whose normal can be oriented from a neighbouring edge, and flips
        /// that entry of normals in place so it points away from the first edge that is not
        /// perpendicular to it. Returns -1 when nothing decides. The exit test at the end of the
        /// outer loop means only position 0 is examined, and position 1 only if position 0 decided
        /// nothing. A vertex with no edges decides nothing.
        /// </summary>
        private static int FindSeedIndex(ClayKernel.Geometry.Clay clay, List<int> loop, ref Vector3d[] normals)
        {
            int index = -1;
            for (int i = 0; i < loop.Count; i++)
            {
                int vertexIndex = loop[i];
                var vertex = clay.Vertices[vertexIndex];

                var normal = normals[i];
                for (int j = 0; j < vertex.CurrentEdges; j++)
                {
                    var edge = clay.Edges[vertex.Edges[j]];
                    var otherVertex = clay.Vertices[(edge.I == vertexIndex) ? edge.J : edge.I];
                    var v = new Vector3d(otherVertex.Location - vertex.Location);
                    double dot = (normal.X * v.X + normal.Y * v.Y + normal.Z * v.Z);
                    // A dot product of zero means the edge lies in the normal's plane and cannot
                    // tell which side is outward, so the next edge is tried.
                    if (Math.Abs(dot) > 1e-12)
                    {
                        if (dot > 0)
                            normals[i].Reverse();
                        index = i;
                        break;
                    }
                    else if (j == vertex.CurrentEdges - 1)
                    {

                        if (i - 1 >= 0 && index != -1)
                        {
                            v = normals[i - 1];
                            dot = (normal.X * v.X + normal.Y * v.Y + normal.Z * v.Z);
                            if (dot > 0)
                                normals[i].Reverse();

                            index = i;
                        }

                        break;

                    }
                }
                // Goes on to position 1 only when position 0 gave no index. Any other case stops
                // the scan.
                if (i - 1 < 0 && index == -1)
                    continue;
                else
                    break;


            }
            return index;
        }
        /// <summary>
        /// Averages, for each loop position, the normals of the triangles that use it. Triangle
        /// corner indices are positions in loop, mapped back to Clay vertex indices through loop.
        /// Returns null if any position is in no triangle, so the caller must check for null.
        /// </summary>
        private static Vector3d[] ComputeVertexNormals(ClayKernel.Geometry.Clay clay, MeshFace[] faces, List<int> loop)
        {
            Vector3d[] result = new Vector3d[loop.Count];

            var normals = new List<Vector3d>[loop.Count];
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = new List<Vector3d>();
            }

            foreach (var meshFace in faces)
            {
                // Only the first three corners of each MeshFace are read, so the faces are treated
                // as triangles.
                var normal = clay.ComputeTriangleNormal(new int[] { loop[meshFace[0]], loop[meshFace[1]], loop[meshFace[2]] });

                normals[meshFace[0]].Add(normal);
                normals[meshFace[1]].Add(normal);
                normals[meshFace[2]].Add(normal);
            }

            for (int i = 0; i < normals.Length; i++)
            {
                if (normals[i].Count == 0)
                    return null;
                // Near-duplicate normals are dropped before summing. Without this, a corner shared
                // by several coplanar triangles would pull the average towards that plane in
                // proportion to the triangle count.
                normals[i] = RemoveNearParallelDirections(normals[i]);

                var sum = normals[i][0];
                for (int j = 1; j < normals[i].Count; j++)
                    sum += normals[i][j];

                sum.Unitize();


                result[i] = sum;
            }


            return result;
        }
        /// <summary>
        /// Triangulates the loop as a closed polyline through its vertex locations. The returned
        /// faces index polyline points, which match loop positions. The loop must not be empty,
        /// since its first point is read to close it.
        /// </summary>
        private static MeshFace[] TriangulatePolygon(ClayKernel.Geometry.Clay clay, List<int> loop)
        {
            List<Point3d> points = new List<Point3d>(loop.Count);

            foreach (var i in loop)
            {
                points.Add(clay.Vertices[i].Location);
            }
            // Repeating the first point makes the polyline closed, which the closed-polyline
            // triangulation needs.
            points.Add(points[0]);
            Polyline polyline = new Polyline(points);
            return polyline.TriangulateClosedPolyline();

        }
        /// <summary>
        /// Orients direction against the first edge at loop[0] that is not perpendicular to it: a
        /// positive dot product flips it, so afterwards it points away from that neighbour. Returns
        /// false only when every edge is perpendicular. A vertex with no edges returns true and
        /// leaves direction unchanged.
        /// </summary>
        private static bool IsDirectionConsistent(ClayKernel.Geometry.Clay clay, List<int> loop, ref Vector3d direction)
        {
            var vertex = clay.Vertices[loop[0]];
            for (int j = 0; j < vertex.CurrentEdges; j++)
            {
                var edge = clay.Edges[vertex.Edges[j]];
                var otherVertex = clay.Vertices[(edge.I == loop[0]) ? edge.J : edge.I];
                var v = otherVertex.Location - vertex.Location;
                double dot = (direction * (Vector3d)v);
                if (Math.Abs(dot) > 1e-12)
                {
                    if (dot > 0)
                        direction.Reverse();
                    break;
                }
                else if (j == vertex.CurrentEdges - 1)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Reports whether the loop's vertices lie in one plane and, if so, gives that plane's unit
        /// normal. The normal's sign follows the order of the first points. Loops with fewer than
        /// four vertices return true with normal left unset.
        /// </summary>
        private static bool TryGetPlanarNormal(ClayKernel.Geometry.Clay clay, List<int> loop, out Vector3d normal)
        {
            normal = (Vector3d)Vector3f.Unset;
            if (loop.Count < 4)
                return true;

            int middle = 2;
            var origin = clay.Vertices[loop[0]].Location;

            var v1 = (clay.Vertices[loop[1]].Location - origin);
            var v2 = (clay.Vertices[loop[2]].Location - origin);

            normal = Vector3f.CrossProduct(v1, v2);

            // While v1 and v2 are collinear, later vertices are tried as v2. For example, points
            // (0,0,0), (1,0,0), (2,0,0), (0,1,0) give middle = 3 and normal (0,0,1). The loop must
            // hold a vertex off the line through its first two.
            while (normal.Length < 1e-12)
            {
                middle++;
                v2 = (clay.Vertices[loop[middle]].Location - origin);

                normal = Vector3f.CrossProduct(v1, v2);
            }

            normal.Unitize();


            for (int i = 2; i < middle; i++)
            {
                var vTest = clay.Vertices[loop[i]].Location - origin;

                // The determinant is the volume spanned by v1, v2 and the test vector. Above 1e-12
                // the vertex leaves the plane, and the absolute threshold scales with the cube of
                // the model's lengths.
                var determinant = Math.Abs(Vec3Tools.DeterminantFromVectors(v1, v2, vTest));

                if (determinant > 1e-12)
                    return false;
            }


            for (int i = middle + 1; i < loop.Count; i++)
            {
                var vTest = clay.Vertices[loop[i]].Location - origin;

                var determinant = Math.Abs(Vec3Tools.DeterminantFromVectors(v1, v2, vTest));

                if (determinant > 1e-12)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Follows a path through the neighbours graph from current, away from previous, appending
        /// each vertex to chain. It stops on returning to start or when no next vertex is found.
        /// Every visited vertex must be a key in neighbours.
        /// </summary>
        private static void WalkVertexChain(Dictionary<int, List<int>> neighbours, int current, int previous, List<int> chain, int start, ClayKernel.Geometry.Clay clay)
        {
            while (true)
            {
                var vertsConnected = neighbours[current];
                chain.Add(current);

                var newNext = -1;

                // With exactly two neighbours the path simply continues through the one it did not
                // arrive from.
                if (vertsConnected.Count == 2)
                    newNext = vertsConnected[0] != previous ? vertsConnected[0] : vertsConnected[1];
                else
                {
                    foreach (var vert in vertsConnected)
                    {
                        if (vert == previous) continue;
                        var vertexEdges = clay.Vertices[current].Edges;
                        var sharedEdges = new List<Edge>(2);
                        // Collects at most two of current's edges: the one reaching previous and
                        // the one reaching the candidate.
                        for (int k = 0; k < clay.Vertices[current].CurrentEdges && sharedEdges.Count < 2; k++)
                        {
                            var edge = clay.Edges[vertexEdges[k]];
                            if (edge.I == previous || edge.J == previous)
                                sharedEdges.Add(edge);
                            if (edge.I == vert || edge.J == vert)
                                sharedEdges.Add(edge);
                        }
                        // The candidate is taken only if both edges list the same first face,
                        // which keeps the walk along the face it arrived on.
                        if (sharedEdges.Count == 2 && sharedEdges[0].Faces[0] == sharedEdges[1].Faces[0])
                        {
                            newNext = vert;
                            break;
                        }
                    }
                }


                if (newNext == start || newNext == -1)
                    break;

                previous = current;
                current = newNext;

            }
        }

        /// <summary>
        /// Finds the point reached by moving origin distance along each direction, taken as the
        /// point on every plane through origin + direction * distance with that direction as
        /// normal. Zero directions return origin, and one direction moves straight along it. With
        /// four or more directions, entries may be removed from the caller's list.
        /// </summary>
        private static Point3d SolveOffsetPoint(List<Vector3d> directions, Point3d origin, double distance, Vector3d sum = default(Vector3d))
        {
            int count = directions.Count;
            switch (count)
            {
                case 0:
                    return origin;
                case 1:
                    return origin + directions[0] * distance;
                case 2:
                    {
                        Vector3d vector = directions[0] + directions[1];
                        // Opposite directions sum to zero and give no bisector, so the point just
                        // moves along the first direction.
                        return (vector.Length < 1e-12) ? (origin + directions[0] * distance) : ComputeTwoDirectionOffsetPoint(vector, directions[0] * distance, origin, distance);
                    }
                case 3:
                    {
                        Plane[] planes = new Plane[3];
                        int planeIndex = 0;
                        foreach (Vector3d item in directions)
                        {
                            // Each plane passes through the offset point along its direction, with
                            // that direction as normal. For unit directions their common point is
                            // distance away from every face plane.
                            planes[planeIndex++] = new Plane(origin + item * distance, item);
                        }
                        Point3d intersectionPoint;
                        if (Intersection.PlanePlanePlane(planes[0], planes[1], planes[2], out intersectionPoint))
                        {
                            return intersectionPoint;
                        }

                        // When the three planes have no single common point, the third direction
                        // is dropped and the two-direction case is solved.
                        directions = new List<Vector3d> { directions[0], directions[1] };
                        return SolveOffsetPoint(directions, origin, distance);
                    }
                default:
                    {
                        Point3d result = default(Point3d);
                        int used = 0;
                        Point3d[] overallPolygon = new Point3d[directions.Count];
                        double minDistance = double.MaxValue;
                        // Each cyclic triple (k, k+1, k+2) is solved as a three-plane case, giving
                        // one candidate per direction.
                        for (int k = 0; k < directions.Count; k++)
                        {
                            List<Vector3d> triple = new List<Vector3d>
                            {
                                directions[k],
                                directions[(k + 1) % directions.Count],
                                directions[(k + 2) % directions.Count]
                            };
                            Point3d point3D = SolveOffsetPoint(triple, origin, distance);
                            if (point3D == Point3d.Unset)
                            {
                                for (int l = 0; l < directions.Count && directions.Count > 1; l++)
                                {
                                    // Consecutive directions whose cosine has magnitude near 1 are
                                    // merged by removing the second. A zero-length neighbour makes
                                    // ComputeCosineSimilarity return 2, so 1 - 2 = -1 also removes
                                    // it.
                                    if (1.0 - Math.Abs(ComputeCosineSimilarity(directions[l], directions[(l + 1) % directions.Count])) < 1E-12)
                                    {
                                        directions.RemoveAt((l + 1) % directions.Count);
                                        l--;
                                    }
                                }
                                sum = default(Vector3d);
                                foreach (Vector3d direction in directions)
                                {
                                    sum += direction;
                                }
                                return SolveOffsetPoint(directions, origin, distance, sum);
                            }
                            overallPolygon[k] = point3D;
                            double length = (origin - point3D).Length;
                            if (length < minDistance)
                            {
                                minDistance = length;
                            }
                        }
                        for (int m = 0; m < overallPolygon.Length; m++)
                        {
                            Point3d other = overallPolygon[m];
                            Vector3d vector = origin - other;
                            // Candidates more than twice as far from origin as the nearest are
                            // left out of the average. With distances 1, 1.2 and 5, the limit is
                            // 2, so only the first two are averaged. The nearest always passes, so
                            // used is at least 1.
                            if (!(vector.Length > 2.0 * minDistance))
                            {
                                used++;
                                result += other;
                            }
                        }
                        return result / used;
                    }
            }
        }
        /// <summary>
        /// Places the point along the bisector of two directions at the length that reaches both
        /// offset planes, distance / cos(angle). For unit directions (1,0,0) and (0,1,0) and
        /// distance d, the angle is 45°, so the point is origin + (d, d, 0), which lies on both
        /// planes x = d and y = d.
        /// </summary>
        private static Point3d ComputeTwoDirectionOffsetPoint(Vector3d bisector, Vector3d offset, Point3d origin, double distance)
        {
            double angle = Vector3d.VectorAngle(bisector, offset);
            double deviation = angle - HalfPi;
            bisector.Unitize();
            // When the bisector is within 0.05 radians of HalfPi from the offset, the directions
            // are nearly opposite and the cosine is near zero, so the division would give a huge
            // length; the other branch is used instead.
            if (Math.Abs(deviation) > 0.05)
            {
                bisector *= distance / Math.Cos(angle);
                return origin + bisector;
            }

            return origin - distance * bisector;
        }
        /// <summary>
        /// Runs the double-precision filter on float vectors by converting to Vector3d and back, so
        /// the input list itself is not changed.
        /// </summary>
        private static List<Vector3f> RemoveNearParallelDirections(List<Vector3f> directions)
        {
            List<Vector3d> doubleDirections = new List<Vector3d>(directions.Count);
            foreach (Vector3f item in directions)
                doubleDirections.Add((Vector3d)item);
            doubleDirections = RemoveNearParallelDirections(doubleDirections);
            List<Vector3f> floatDirections = new List<Vector3f>();
            for (int i = 0; i < doubleDirections.Count; i++)
            {
                floatDirections.Add(new Vector3f((float)doubleDirections[i].X, (float)doubleDirections[i].Y, (float)doubleDirections[i].Z));
            }
            return floatDirections;


        }
        /// <summary>
        /// Removes, in place, each later direction that nearly equals an earlier one or its
        /// negation, and returns the same list. The first of each group is kept, so the result
        /// depends on input order. For unit vectors the 0.05 length is about 0.05 radians: (0,0,1)
        /// drops (0,0.03,1) and (0,0,-1).
        /// </summary>
        private static List<Vector3d> RemoveNearParallelDirections(List<Vector3d> directions)
        {
            for (int i = 0; i < directions.Count; i++)
            {
                Vector3d direction = directions[i];
                for (int j = i + 1; j < directions.Count; j++)
                {
                    Vector3d v = directions[j];
                    if ((direction - v).Length < 0.05 || (direction + v).Length < 0.05)
                    {
                        directions.RemoveAt(j--);
                    }
                }

                direction.Unitize();

            }

            return directions;
        }
        /// <summary>
        /// Splits the faces around a vertex into fans by tracing its edges. Each TraceEdgeLoop call
        /// removes at least its starting edge from the shared list, so the while loop ends. Edges
        /// left after one trace start another, giving one face list per trace.
        /// </summary>
        private static List<List<int>> GroupEdgesIntoLoops(ClayKernel.Geometry.Clay clay, int vertexIndex)
        {
            Vertex vertex = clay.Vertices[vertexIndex];
            List<int> edges = new List<int>();
            for (int i = 0; i < vertex.CurrentEdges; i++)
            {
                edges.Add(vertex.Edges[i]);
            }

            var fans = new List<List<int>>();
            while (edges.Count > 0)
                fans.Add(TraceEdgeLoop(edges, vertexIndex, clay));


            return fans;
        }
        /// <summary>
        /// Walks the faces around vertexIndex, starting from one of its edges and crossing from
        /// face to face through edges that share the current face. It removes used edges from the
        /// caller's list and returns the faces in walk order. It stops on coming back to the start
        /// face, reaching a boundary edge, or running out of edges.
        /// </summary>
        private static List<int> TraceEdgeLoop(List<int> edges, int vertexIndex, ClayKernel.Geometry.Clay clay)
        {
            int edgeIndex = edges[0];
            Edge edge = clay.Edges[edgeIndex];
            // An interior start edge is swapped for a boundary edge, if one exists, so an open fan
            // is walked from one end and not split in two.
            if (edge.FacesAdj > 1)
            {
                for (int i = 1; i < edges.Count; i++)
                {
                    int candidateIndex = edges[i];
                    Edge candidate = clay.Edges[candidateIndex];
                    if (candidate.FacesAdj == 1)
                    {
                        edgeIndex = candidateIndex;
                        edge = candidate;
                        break;
                    }
                }
            }
            edges.Remove(edgeIndex);
            int otherVertex = ((edge.I != vertexIndex) ? edge.I : edge.J);
            int startFace = edge.Faces[0];
            List<int> fanFaces = new List<int> { startFace };
            int currentFace = startFace;
            bool reachedBoundary = false;
            do
            {
                int foundIndex = 0;
                for (int j = 0; j < edges.Count; j++)
                {
                    edge = clay.Edges[edges[j]];
                    // Edges with no faces cannot link faces, so they are discarded from the list.
                    if (edge.FacesAdj == 0)
                    {
                        edges.RemoveAt(j);
                        j--;
                        continue;
                    }
                    if (edge.FacesAdj <= 1)
                    {
                        if (edge.Faces[0] != currentFace)
                        {
                            continue;
                        }
                    }
                    else if (edge.Faces[0] != currentFace && edge.Faces[1] != currentFace)
                    {
                        continue;
                    }
                    // Of the edges on the current face, the one not leading to the last far vertex
                    // is the face's other edge at this vertex, which is the way onward.
                    if (edge.I != otherVertex && edge.J != otherVertex)
                    {
                        otherVertex = ((edge.I != vertexIndex) ? edge.I : edge.J);
                        foundIndex = j;
                        if (edge.FacesAdj == 1)
                        {
                            reachedBoundary = true;
                            break;
                        }
                        currentFace = ((edge.Faces[0] != currentFace) ? edge.Faces[0] : edge.Faces[1]);
                        break;
                    }
                }
                // A boundary stop leaves currentFace as the face already added, so nothing is
                // appended.
                if (currentFace != startFace && !reachedBoundary)
                {
                    fanFaces.Add(currentFace);
                }
                // If no edge matched, foundIndex is still 0 and the first remaining edge is
                // dropped, so every pass shortens the list.
                if (edges.Count > foundIndex)
                {
                    edges.Remove(edges[foundIndex]);
                }
                if (currentFace == startFace)
                {
                    break;
                }
            } while (edges.Count > 0 && !reachedBoundary);
            return fanFaces;
        }
        /// <summary>
        /// Returns the cosine of the angle between a and b. It needs an active Rhino document for
        /// the model tolerance.
        /// </summary>
        private static double ComputeCosineSimilarity(Vector3d a, Vector3d b)
        {
            double length = a.Length;
            double length2 = b.Length;
            double modelAbsoluteTolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            if (length < modelAbsoluteTolerance || length2 < modelAbsoluteTolerance)
            {
                // 2 lies outside the cosine range, so a too-short vector is flagged. Callers that
                // test 1 - |cosine| near zero treat it as parallel.
                return 2.0;
            }
            return a * b / (length * length2);
        }
    }
}
