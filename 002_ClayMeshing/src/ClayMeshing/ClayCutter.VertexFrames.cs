/*
 * Derives per-vertex frames (normals, planes, corner angles) around a closed vertex loop of a Clay
 * mesh, and picks offset vectors for loop vertices. All neighbour lookups wrap around, so the loop
 * is treated as closed. BuildPolylineFrames handles a loop whose points lie in one plane.
 * ComputeVertexFrames works vertex by vertex from the average of the masked faces around each
 * vertex, and leaves degenerate slots Unset. PropagateUnsetNormals fills Unset normal slots by
 * carrying a set predecessor's normal forward. The offset methods count the masked faces around a
 * vertex and hand off to a single-face, two-face or closest-face routine.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Rhino.Geometry;
using Rhino;

using ClayKernel.Geometry;
using Utils;

namespace ClayMeshing
{
    static partial class ClayCutter
    {
        /// <summary>
        /// Precondition: normals and planes already hold at least loop.Count entries, because slots
        /// are assigned by index. When the loop points do not lie in one plane, nothing is written
        /// and both lists keep their contents.
        /// </summary>
        static void BuildPolylineFrames(Clay clay, List<int> loop, ref List<Vector3d> normals, ref List<Plane> planes)
        {
            var points = new List<Point3d>(loop.Count);
            foreach (int vertex in loop)
            {
                points.Add(clay.Vertices[vertex].Location);
            }
            var polyline = new Polyline(points);
            Plane loopPlane;
            if ((polyline.ToNurbsCurve()).TryGetPlane(out loopPlane))
            {
                for (int i = 0; i < loop.Count; i++)
                {
                    // Every slot gets the same loop-plane normal; only the planes differ per
                    // vertex.
                    normals[i] = loopPlane.Normal;
                    int previous = loop[i - 1 >= 0 ? i - 1 : loop.Count - 1];
                    int next = loop[(i + 1) % loop.Count];
                    int current = loop[i];
                    Vector3d toNext = new Vector3d(clay.Vertices[next].Location - clay.Vertices[current].Location);
                    Vector3d toPrevious = new Vector3d(clay.Vertices[previous].Location - clay.Vertices[current].Location);
                    // IsParallelTo returns -1 for opposite directions, that is a straight
                    // pass-through vertex. The two edge vectors then nearly cancel, so the plane
                    // is built to contain the edge and the loop normal instead of a bisector.
                    if (toNext.IsParallelTo(toPrevious) == -1)
                    {
                        var planeNormal = Vector3d.CrossProduct(toNext, loopPlane.Normal);
                        planes[i] = new Plane(clay.Vertices[current].Location, planeNormal);
                    }
                    else
                    {
                        planes[i] = CreateBisectorPlane(clay.Vertices[current].Location, toNext, toPrevious);
                    }
                }
            }
        }

        /// <summary>
        /// The normal is the reversed sum of the two vectors, so it points out of the wedge between
        /// them, tilted toward the longer one. Example: first (1,0,0) and second (0,1,0) give
        /// (-0.707,-0.707,0). Opposite vectors of equal length sum to zero, which is why callers
        /// route antiparallel cases elsewhere.
        /// </summary>
        static Plane CreateBisectorPlane(Point3f origin, Vector3d first, Vector3d second)
        {
            var bisector = Vector3d.Add(first, second);
            bisector.Reverse();
            bisector.Unitize();
            return new Plane(origin, bisector);
        }

        /// <summary>
        /// Returns true once every slot is set, including when none was Unset at the start. Returns
        /// false as soon as a full pass sets nothing, for example when all normals start Unset. A
        /// slot is filled only from its predecessor, and slots are visited in order, so a value set
        /// at i can seed i+1 in the same pass.
        /// </summary>
        static bool PropagateUnsetNormals(Clay clay, List<int> loop, ref List<Vector3d> normals, ref List<Plane> planes)
        {
            int unsetCount = 0;
            for (int i = 0; i < normals.Count; i++) { if (normals[i] == Vector3d.Unset) unsetCount++; }
            while (unsetCount > 0)
            {
                int previousCount = unsetCount;
                for (int i = 0; i < normals.Count; i++)
                {
                    int current = loop[i];
                    int next = loop[(i + 1) % loop.Count];
                    int previous = i - 1 >= 0 ? loop[i - 1] : loop[loop.Count - 1];
                    // previousSlot indexes normals while previous is a vertex index; both wrap to
                    // the last entry for slot 0.
                    int previousSlot = i - 1 >= 0 ? i - 1 : normals.Count - 1;
                    if (normals[i] == Vector3d.Unset)
                    {
                        if (normals[previousSlot] != Vector3d.Unset)
                        {
                            Vector3d toNext = new Vector3d(clay.Vertices[next].Location - clay.Vertices[current].Location);
                            Vector3d toPrevious = new Vector3d(clay.Vertices[previous].Location - clay.Vertices[current].Location);
                            if (toNext.IsParallelTo(toPrevious) == -1)
                            {
                                // The edge is rotated by HalfPi about an axis perpendicular to
                                // both the edge and the predecessor's normal, so the new normal
                                // stays in the plane spanned by those two. The frame plane uses
                                // that axis as its normal.
                                Vector3f edge = clay.Vertices[next].Location - clay.Vertices[current].Location;
                                edge.Unitize();
                                Vector3d axis = Vector3d.CrossProduct((Vector3d)edge, normals[previousSlot]);
                                axis.Unitize();
                                Vector3d rotated = new Vector3d(edge);
                                rotated.Rotate(HalfPi, axis);
                                normals[i] = rotated;
                                planes[i] = new Plane(clay.Vertices[current].Location, axis);
                            }
                            else
                            {
                                // The plane is stored even when the projection below fails, so
                                // planes[i] can be set while normals[i] stays Unset.
                                planes[i] = CreateBisectorPlane(clay.Vertices[current].Location, toNext, toPrevious);
                                // Only a patch from -2 to 2 in both plane directions is a
                                // projection target, so a segment that misses it yields no curve.
                                var planeBrep = new PlaneSurface(planes[i], new Interval(-2, 2), new Interval(-2, 2)).ToBrep();
                                // The predecessor's normal is drawn as a segment from the previous
                                // vertex and projected along the edge direction onto the bisector
                                // plane, carrying it across the corner.
                                var projected = Curve.ProjectToBrep(new LineCurve(new Line(clay.Vertices[previous].Location, normals[previousSlot])), planeBrep, toPrevious, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                                // With zero or several projected pieces, normals[i] stays Unset
                                // and the slot is still counted as unset.
                                if (projected.Length == 1)
                                {
                                    var startOffset = (Point3d)clay.Vertices[current].Location - projected[0].PointAtStart;
                                    var endOffset = (Point3d)clay.Vertices[current].Location - projected[0].PointAtEnd;
                                    Point3d start = projected[0].PointAtStart;
                                    Point3d end = projected[0].PointAtEnd;
                                    // Orients the projected segment so it starts at the end nearer
                                    // the current vertex; its unit direction becomes the new
                                    // normal.
                                    if (startOffset.Length > endOffset.Length)
                                    {
                                        start = projected[0].PointAtEnd;
                                        end = projected[0].PointAtStart;
                                    }
                                    Vector3d direction = end - start;
                                    direction.Unitize();
                                    normals[i] = direction;
                                }
                            }
                            if (normals[i] != Vector3d.Unset) unsetCount--;
                        }
                    }
                }
                // Returning when a pass fills nothing keeps the while loop from repeating with
                // unreachable slots.
                if (previousCount == unsetCount) return false;
            }
            return true;
        }

        /// <summary>
        /// Adds one entry per loop slot to each list, unless the face lookup fails; then it returns
        /// false with the lists partly filled. reflexMask is indexed by vertex index, not by loop
        /// slot. Returns true only if at least one slot is a real corner.
        /// </summary>
        static bool ComputeVertexFrames(Clay clay, List<int> loop, BitArray faceMask, out List<Vector3d> directions, out List<Plane> planes, out List<double> angles, out BitArray reflexMask)
        {
            var points = new List<Point3f>(loop.Count);
            foreach (int vertex in loop)
            {
                points.Add(clay.Vertices[vertex].Location);
            }
            Point3f[] polygon = points.ToArray();
            directions = new List<Vector3d>(loop.Count);
            planes = new List<Plane>(loop.Count);
            angles = new List<double>(loop.Count);
            reflexMask = new BitArray(clay.Vertices.Length);
            bool hasCorner = false;
            for (int i = 0; i < loop.Count; i++)
            {
                int previous = loop[i - 1 >= 0 ? i - 1 : loop.Count - 1];
                int next = loop[(i + 1) % loop.Count];
                int current = loop[i];
                // The indices returned here are used as face indices for the center and normal
                // averages.
                SelectionState vertexFaces = BitArrayHelpers.GetVertexEdgesWithin(clay, current, faceMask);
                if (vertexFaces.HasError) return false;
                Point3d center = new Point3d(0, 0, 0);
                Vector3d normal = new Vector3d(0, 0, 0);
                foreach (var face in vertexFaces.Indices) { center += (Point3d)clay.ComputeFaceCenter(face); normal += (Vector3d)clay.ComputeFaceNormal(face); }
                center /= vertexFaces.Indices.Count;
                normal /= vertexFaces.Indices.Count;
                var averagePlane = new Plane(center, normal);
                // The polygon is re-triangulated for each vertex against that vertex's own average
                // plane, so the convex or reflex class is judged locally and checked by loop slot
                // i.
                var PolTri = new PolygonTriangulation(polygon, averagePlane);
                HashSet<int> convexVertices;
                HashSet<int> reflexVertices;
                PolTri.GetVertexTypes(out convexVertices, out reflexVertices);
                var vertexPlane = new Plane(clay.Vertices[current].Location, normal);
                // Both neighbour edges are flattened onto the plane through the vertex; start
                // minus end gives unit vectors from the current vertex toward each neighbour.
                var previousCurve = Curve.ProjectToPlane(new LineCurve(new Line(clay.Vertices[previous].Location, clay.Vertices[current].Location)), vertexPlane);
                var toPrevious = previousCurve.PointAtStart - previousCurve.PointAtEnd;
                toPrevious.Unitize();
                var nextCurve = Curve.ProjectToPlane(new LineCurve(new Line(clay.Vertices[next].Location, clay.Vertices[current].Location)), vertexPlane);
                var toNext = nextCurve.PointAtStart - nextCurve.PointAtEnd;
                toNext.Unitize();
                Vector3d axis = Vector3d.CrossProduct(toPrevious, toNext);
                Plane cornerPlane = new Plane(clay.Vertices[current].Location, axis);
                Vector3d bisector = new Vector3d(toPrevious);
                double angle = 0, straightDeviation = 0;
                // With cornerPlane's normal set to toPrevious x toNext, the measured angle comes
                // out at most pi. Angles within tolerance of zero or pi count as degenerate.
                angle = Vector3d.VectorAngle(toPrevious, toNext, cornerPlane);
                straightDeviation = Math.Abs(angle - Math.PI);
                if (angle > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance && straightDeviation > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                {
                    double halfAngle = angle * 0.5;
                    double frameAngle = halfAngle;
                    // Rotating toPrevious by half the angle lands on the interior bisector.
                    // Example: a 90 degree convex corner gives halfAngle and frameAngle of pi/4.
                    bisector.Rotate(halfAngle, axis);
                    // A reflex vertex flips the bisector and measures the other side: half of
                    // FullAngle minus the corner angle.
                    if (reflexVertices.Contains(i))
                    {
                        reflexMask[current] = true;
                        bisector.Reverse();
                        frameAngle = (FullAngle - angle) * 0.5;
                    }
                    angles.Add(frameAngle);
                    directions.Add(bisector);
                    planes.Add(cornerPlane);
                    hasCorner = true;
                }
                else { angles.Add(HalfPi); directions.Add(Vector3d.Unset); planes.Add(Plane.Unset); }
            }
            return hasCorner;
        }

        /// <summary>
        /// Chooses the routine by how many faceMask faces touch the edges at otherVertex: one, two,
        /// or any other count including zero. vertexIndex and plane are used only in the two-face
        /// case.
        /// </summary>
        static Vector3d ComputeOffsetVector(Clay clay, BitArray edgeMask, BitArray faceMask, int vertexIndex, int otherVertex, Vector3d offset, Plane plane, double distance, bool useCosine, uint stamp)
        {
            var vertexEdges = BitArrayHelpers.GetVertexEdgeSet(clay, otherVertex);
            var edgeFaces = BitArrayHelpers.GetFacesOfEdgesMasked(clay, new Tuple<List<int>, BitArray>(vertexEdges.Indices, vertexEdges.Bits), faceMask);
            switch (edgeFaces.Indices.Count)
            {
                case 1:
                    return ComputeScaledOffset(clay, otherVertex, edgeFaces.Indices[0], distance, offset, useCosine, stamp);
                case 2:
                    return ComputeVertexOffsetInPlane(clay, edgeMask, vertexEdges, vertexIndex, otherVertex, offset, plane, distance, useCosine, stamp);
            }
            return ComputeClosestMeshOffset(clay, edgeMask, edgeFaces.Indices, vertexEdges, otherVertex, offset, useCosine, stamp);
        }

        /// <summary>
        /// Same dispatch for vertexIndex itself, but with no two-face case: any count other than
        /// one goes to the closest-face search.
        /// </summary>
        static Vector3d ComputeBoundaryOffset(Clay clay, BitArray edgeMask, BitArray faceMask, int vertexIndex, Vector3d offset, double distance, bool useCosine, uint stamp)
        {
            var vertexEdges = BitArrayHelpers.GetVertexEdgeSet(clay, vertexIndex);
            var edgeFaces = BitArrayHelpers.GetFacesOfEdgesMasked(clay, new Tuple<List<int>, BitArray>(vertexEdges.Indices, vertexEdges.Bits), faceMask);
            return (edgeFaces.Indices.Count == 1) ? ComputeScaledOffset(clay, vertexIndex, edgeFaces.Indices[0], distance, offset, useCosine, stamp) : ComputeClosestMeshOffset(clay, edgeMask, edgeFaces.Indices, vertexEdges, vertexIndex, offset, useCosine, stamp);
        }

        /// <summary>
        /// Picks the face whose corner triangle lies nearest to the vertex moved by offset, then
        /// scales that face's in-plane direction against the first masked edge at the vertex.
        /// Returns Unset if a face lacks the vertex or no incident edge is masked.
        /// </summary>
        static Vector3d ComputeClosestMeshOffset(Clay clay, BitArray edgeMask, List<int> faces, SelectionState vertexEdges, int vertexIndex, Vector3d offset, bool useCosine, uint stamp)
        {
            double minDistance = double.MaxValue;
            Vector3d offsetDirection = Vector3d.Unset;
            bool isTie = false;
            int closestFace = -1;
            int secondFace = -1;
            foreach (var face in faces)
            {
                int[] faceVertices = clay.Faces[face].Vertices;
                List<Point3d> corner = null;
                for (int i = 0; i < faceVertices.Length; i++)
                {
                    // If the vertex occurs more than once in a face, the last occurrence defines
                    // the corner.
                    if (faceVertices[i] == vertexIndex)
                    {
                        corner = new List<Point3d> {
                            i - 1 >= 0 ? clay.Vertices[faceVertices[i - 1]].Location : clay.Vertices[faceVertices[faceVertices.Length - 1]].Location,
                            clay.Vertices[faceVertices[i]].Location,
                            clay.Vertices[faceVertices[(i + 1) % faceVertices.Length]].Location
                        };
                    }
                }
                if (corner == null) return Vector3d.Unset;
                var triangle = new Mesh();
                triangle.Vertices.AddVertices(corner);
                triangle.Faces.AddFace(0, 1, 2);
                triangle.FaceNormals.ComputeFaceNormals();
                // Projecting onto the corner's plane drops the offset's normal component, leaving
                // its in-face direction.
                var projection = Transform.PlanarProjection(new Plane(corner[1], triangle.FaceNormals[0]));
                Vector3d projectedOffset = new Vector3d(offset);
                projectedOffset.Transform(projection);
                Point3d movedPoint = new Point3d(clay.Vertices[vertexIndex].Location);
                movedPoint.Transform(Transform.Translation(offset));
                Vector3d toMesh = triangle.ClosestPoint(movedPoint) - movedPoint;
                // The tie test runs before the minimum test. A distance within tolerance of the
                // best makes this face closest and keeps the old one as secondFace, but leaves
                // minDistance and the direction unchanged. Example with tolerance 0.001: distances
                // 1.0 then 1.0004 tie, and a later 0.5 clears the tie.
                if (Math.Abs(minDistance - toMesh.Length) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) { secondFace = closestFace; closestFace = face; isTie = true; }
                if (toMesh.Length < minDistance) { if (Math.Abs(minDistance - toMesh.Length) >= RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) isTie = false; closestFace = face; minDistance = toMesh.Length; projectedOffset.Unitize(); offsetDirection = new Vector3d(projectedOffset); }
            }
            foreach (var edge in vertexEdges.Indices)
            {
                if (edgeMask[edge])
                {
                    int otherEnd = clay.Edges[edge].I == vertexIndex ? clay.Edges[edge].J : clay.Edges[edge].I;
                    Vector3f edgeVector = clay.Vertices[otherEnd].Location - clay.Vertices[vertexIndex].Location;
                    double edgeAngle = Vector3d.VectorAngle((Vector3d)edgeVector, offsetDirection);
                    // Stretches the unit direction by the absolute reciprocal. Example, sine
                    // branch: an edge 30 degrees off the direction gives scale 2.
                    double scale = useCosine ? 1.0 / Math.Cos(edgeAngle - HalfPi) : 1.0 / Math.Sin(edgeAngle);
                    offsetDirection *= Math.Abs(scale);
                    // Only the first masked edge is used; a tie passes both faces and the edge
                    // vector to ComputeEdgeOffset.
                    return isTie
                        ? ComputeEdgeOffset(clay, vertexIndex, closestFace, secondFace, stamp, offset, (Vector3d)edgeVector, offsetDirection, useCosine)
                        : ComputeAngleCorrectedOffset(clay, vertexIndex, closestFace, offset, offsetDirection, stamp);
                }
            }
            return Vector3d.Unset;
        }
    }
}
