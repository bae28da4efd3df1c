using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

namespace ClayMeshing
{
    using ClayKernel;
    using ClayKernel.Geometry;

    internal static partial class ClayCutter
    {
        /// <summary> Remaps every group of index loops through its matching index map </summary>
        /// <param name="loops"> Groups of index loops </param>
        /// <param name="maps"> One index map per group </param>
        /// <returns> Out: Remapped groups of loops </returns>
        private static List<List<List<Int32>>> RemapNestedIndices(List<List<List<Int32>>> loops, List<Dictionary<Int32, Int32>> maps)
        {
            List<List<List<Int32>>> remapped = new List<List<List<Int32>>>();
            // Loops and maps are paired by position, so maps needs at least as many entries as
            // loops.
            for (int i = 0; i < loops.Count; ++i)
                remapped.Add(RemapLoops(loops[i], maps[i]));

            return remapped;
        }

        /// <summary> Cuts every Clay in the list at the given plane and collects the cut Clays </summary>
        /// <param name="plane"> Plane of bisection </param>
        /// <param name="length"> Bisection length from the origin of plane </param>
        /// <param name="clays"> Clays to be cut </param>
        /// <param name="tolerance"> Tolerance </param>
        /// <returns> Out: Cut Clays </returns>
        internal static IntersectionResult CutMeshes(Plane plane, double length, List<Clay> clays, double tolerance = 1e-3)
        {
            List<Clay> cutClays = new List<Clay>();
            foreach (Clay clay in clays)
            {
                IntersectionResult result = CutMesh(plane, length, clay, tolerance);
                // A failed cut ends the whole call only when the result is also marked as
                // intersected; otherwise the loop continues.
                if (result.HasError)
                {
                    if (result.WasIntersected)
                        return result;

                    cutClays.Add(clay);
                    continue;
                }

                // Each cut Clay is taken from the first slot, so results keep the order of the
                // input list.
                cutClays.Add(result.Clays[0]);
            }
            return new IntersectionResult(true)
            {
                Clays = cutClays.ToArray()
            };
        }

        /// <summary> Cuts the Clay at the given plane </summary>
        /// <param name="plane"> Plane of bisection </param>
        /// <param name="length"> Bisection length from the origin of plane </param>
        /// <param name="clay"> Clay to be cut </param>
        /// <param name="tolerance"> Tolerance </param>
        /// <returns> Out: Cut Clay </returns>
        internal static IntersectionResult CutMesh(Plane plane, double length, Clay clay, double tolerance = 1e-3)
        {
            // Getting Edges that will be cut/blended:
            List<BreakPoint> breakPoints = FindCutPoints(clay, plane, length, tolerance);
            // No break points means the plane misses the bounded region, which is reported as a
            // non-intersection.
            if (breakPoints.Count == 0)
            {
                return new IntersectionResult(false)
                {
                    ErrorMessage = StringTable.GetString(10829)
                };
            }

            // Cutting Edges:
            ClayResult splitResult = SplitClayAlongCut(clay, breakPoints);
            if (splitResult.HasError)
            {
                return new IntersectionResult(splitResult, true);
            }

            IntersectionResult intersectionResult = new IntersectionResult(true);
            intersectionResult.Clays = new Clay[] { splitResult.Clays[0] };
            return intersectionResult;
        }

        /// <summary> Extract Cut Edges, M Flags, and Pbreaks from Clay. </summary>
        /// <param name="clay"> Clay to be cut </param>
        /// <param name="plane"> Plane of bisection </param>
        /// <param name="length"> Length of Bisection from origin along x-axis of plane </param>
        /// <param name="tolerance"> Tolerance </param>
        /// <param name="vertexCutFlags"> Out: BitArray representing cut vertex flags </param>
        /// <param name="edgeCutFlags"> Out: BitArray representing cut edge flags </param>
        /// <param name="faceCutCounts"> Out: Array of cut counts per face </param>
        /// <param name="pBreaks"> Out: Array of Pbreaks map to cut edges </param>
        internal static void ComputeCutEdges(Clay clay, Plane plane, double length, double tolerance, out BitArray vertexCutFlags, out BitArray edgeCutFlags, out int[] faceCutCounts, out Point3d[] pBreaks)
        {
            // Initialization:
            vertexCutFlags = new BitArray(clay.Vertices.Length); // Vertex Cut Flags
            edgeCutFlags = new BitArray(clay.Edges.Length); // Edge Cut Flags
            faceCutCounts = new int[clay.Faces.Length]; // Cut Faces
            // Break points are stored per edge index and are only meaningful where edgeCutFlags is
            // set.
            pBreaks = new Point3d[clay.Edges.Length]; // PBreaks
            BitArray visitedEdges = new BitArray(clay.Edges.Length);
            for (int i = 0; i < clay.Edges.Length; ++i) // Loop Edges
            {
                if (visitedEdges[i])
                    continue;

                Edge e = clay.Edges[i];
                Point3d p0 = new Point3d(clay.Vertices[e.I].Location);
                Point3d p1 = new Point3d(clay.Vertices[e.J].Location);
                PolyCurve pc = new PolyCurve();
                pc.Append(new Line(p0, p1));
                var curvePlaneInts = Rhino.Geometry.Intersect.Intersection.CurvePlane(pc, plane, tolerance); // Done in model space
                if (curvePlaneInts == null)
                    continue;

                // Only the first intersection is used, since a straight edge meets the plane at
                // one point unless it lies in it.
                Point3d pBreak = curvePlaneInts[0].PointA;
                plane.RemapToPlaneSpace(pBreak, out Point3d localPbreak);
                plane.RemapToPlaneSpace(p0, out Point3d localPt0);
                plane.RemapToPlaneSpace(p1, out Point3d localPt1);
                // Only intersections strictly between the plane origin and length along the
                // plane's x-axis count, e.g. length 5 keeps local X 0.1 to 4.9 and drops 0 and 5.
                if (localPbreak.X <= 0.0)
                    continue; // Behind

                if (localPbreak.X >= length)
                    continue; // Beyond

                Vector3d v0 = pBreak - p0;
                // A hit within tolerance of an end vertex is treated as a vertex cut, and all
                // edges of that vertex are marked visited so the same vertex is not counted again
                // from another edge.
                if (v0.Length < tolerance)
                {
                    vertexCutFlags[e.I] = true;
                    visitedEdges[i] = true;
                    // Every face around the cut vertex gains one cut, so a face touched by two cut
                    // vertices, or by a vertex and an edge, reaches the count of two that
                    // FindCutPoints needs.
                    foreach (Int32 index in RegionTopology.GetUniqueAdjacentFaces(clay, e.I))
                        ++faceCutCounts[index];

                    for (int j = 0; j < clay.Vertices[e.I].CurrentEdges; ++j)
                        visitedEdges[clay.Vertices[e.I].Edges[j]] = true;

                    continue;
                }

                v0 = pBreak - p1;
                if (v0.Length < tolerance)
                {
                    vertexCutFlags[e.J] = true;
                    visitedEdges[i] = true;
                    foreach (Int32 index in RegionTopology.GetUniqueAdjacentFaces(clay, e.J))
                        ++faceCutCounts[index];

                    for (int j = 0; j < clay.Vertices[e.J].CurrentEdges; ++j)
                        visitedEdges[clay.Vertices[e.J].Edges[j]] = true;

                    continue;
                }

                pBreaks[i] = pBreak;
                edgeCutFlags[i] = true;
                visitedEdges[i] = true;
                int[] faces = e.Faces;
                for (int j = 0; j < e.FacesAdj; ++j)
                    ++faceCutCounts[faces[j]];
            }
        }

        /// <summary> Splits the Clay at the given break points </summary>
        /// <param name="clay"> Clay to be cut </param>
        /// <param name="breakPoints"> Break points of the cut </param>
        /// <returns> Out: Cut Clay </returns>
        private static ClayResult SplitClayAlongCut(Clay clay, List<BreakPoint> breakPoints)
        {
            // Return Bisected Clay:
            ClayResult splitResult = SplitClayByCuts(clay, breakPoints);
            if (splitResult.HasError)
            {
                // The inner error text is kept after this call's own prefix.
                return new ClayResult()
                {
                    ErrorMessage = StringTable.GetString(10884) +
                        splitResult.ErrorMessage
                };
            }

            return splitResult;
        }

        /// <summary> Finds the break points of each face that the plane cuts </summary>
        /// <param name="clay"> Clay to be cut </param>
        /// <param name="plane"> Plane of Bisection </param>
        /// <param name="length"> Bisection length from the origin of plane </param>
        /// <param name="tolerance"> Tolerance for acute cutting </param>
        /// <returns> Out: List of break points, one per cut face </returns>
        private static List<BreakPoint> FindCutPoints(Clay clay, Plane plane, double length, double tolerance)
        {
            // Get CutData:
            BitArray vertexCutFlags, edgeCutFlags;
            int[] faceCutCounts;
            Point3d[] pBreaks;
            ComputeCutEdges(clay, plane, length, tolerance, 
                out vertexCutFlags, out edgeCutFlags, out faceCutCounts, out pBreaks);

            List<BreakPoint> breakPoints = new List<BreakPoint>();
            for (int i = 0; i < faceCutCounts.Length; ++i)
            {
                // Faces with a count other than two are skipped, so faces touched once or three
                // times produce no break point.
                if (faceCutCounts[i] != 2)
                    continue; // A cutting plane should only cut two edges

                BreakPoint breakPoint = new BreakPoint();
                List<Int32> cutEdges = new List<Int32>();
                List<Int32> cutVertices = new List<Int32>();
                bool badPlaneFlag = false;
                for (int j = 0; j < clay.Faces[i].CurrentEdges; ++j) // Loop Ngon Edges
                {
                    Int32 edgeIndex = clay.Faces[i].Edges[j];
                    Int32 vertexI = clay.Edges[edgeIndex].I;
                    Int32 vertexJ = clay.Edges[edgeIndex].J;
                    // A face edge whose two ends are both cut vertices lies along the plane, and
                    // the face is skipped.
                    if (vertexCutFlags[vertexI])
                        if (vertexCutFlags[vertexJ])
                            badPlaneFlag = true;

                    if (edgeCutFlags[edgeIndex])
                        cutEdges.Add(edgeIndex);
                }

                if (badPlaneFlag)
                    continue; // Due to acute triangle cutting

                // Fewer than two cut edges means at least one cut came from a vertex: two cut
                // vertices give a vertex-to-vertex break, otherwise one edge and one vertex.
                if (cutEdges.Count < 2) // Vertex cut condition
                {
                    for (int j = 0; j < clay.Faces[i].Vertices.Length; ++j)
                        if (vertexCutFlags[clay.Faces[i].Vertices[j]])
                            cutVertices.Add(clay.Faces[i].Vertices[j]);

                    if (cutVertices.Count == 2) // Vertex cut on two adjacent faces
                    {
                        breakPoint.IsVertex1 = true;
                        breakPoint.VertexIndex1 = cutVertices[0];
                        breakPoint.IsVertex2 = true;
                        breakPoint.VertexIndex2 = cutVertices[1];
                    }
                    else
                    {
                        breakPoint.EdgeIndex1 = cutEdges[0];
                        breakPoint.PBreak1 = pBreaks[cutEdges[0]];
                        breakPoint.IsVertex2 = true;
                        breakPoint.VertexIndex2 = cutVertices[0];
                    }
                }
                else
                {
                    breakPoint.EdgeIndex1 = cutEdges[0];
                    breakPoint.PBreak1 = pBreaks[cutEdges[0]];
                    breakPoint.EdgeIndex2 = cutEdges[1];
                    breakPoint.PBreak2 = pBreaks[cutEdges[1]];
                }

                breakPoints.Add(breakPoint);
            }
            return breakPoints;
        }

        /// <summary> Moves paired vertices onto each other, or onto their average, and optionally welds them </summary>
        /// <param name="clay"> Clay holding the source vertices </param>
        /// <param name="sourceVertices"> Indices of the vertices to be moved </param>
        /// <param name="targetVertices"> Indices of the paired vertices </param>
        /// <param name="weld"> Weld the paired vertices together </param>
        /// <param name="average"> Move both vertices to their average position </param>
        /// <param name="tolerance"> Welding tolerance </param>
        /// <param name="otherClay"> Clay holding the target vertices, or null if they are in the same Clay </param>
        /// <returns> Out: Resulting Clay or Clays </returns>
        internal static ClayResult WeldVertices(Clay clay, List<Int32> sourceVertices, List<Int32> targetVertices, bool weld, bool average, double tolerance, Clay otherClay = null)
        {
            // Invalid Args:
            if (sourceVertices == null ||
                targetVertices == null ||
                clay == null)
            {
                return new ClayResult()
                {
                    ErrorMessage = StringTable.GetString(10949)
                };
            }

            // Sources and targets are paired by position, so both lists must have the same length.
            if (sourceVertices.Count != targetVertices.Count)
            {
                return new ClayResult()
                {
                    ErrorMessage = StringTable.GetString(10996)
                };
            }

            // Clone:
            Clay clone = new Clay(clay); // Clone
            Clay otherClone = null;
            if (otherClay != null)
                otherClone = new Clay(otherClay);

            // Do Merge:
            for (int i = 0; i < sourceVertices.Count; ++i)
            {
                // With no second Clay the targets are read from the original Clay, so moving one
                // source never changes where a later pair moves to.
                if (!average) // Dont average vertex positions
                    clone.Vertices[sourceVertices[i]].Location =
                        otherClay?.Vertices[targetVertices[i]].Location ??
                        clay.Vertices[targetVertices[i]].Location;
                else
                {
                    // Both positions are read from the unmodified inputs, so a vertex used in
                    // several pairs averages against its original location.
                    Point3f clone1Point = clay.Vertices[sourceVertices[i]].Location;
                    Point3f clone2Point = otherClay?.Vertices[targetVertices[i]].Location
                        ?? clay.Vertices[targetVertices[i]].Location;
                    Point3f avgLoc = new Point3f() { X = (clone1Point.X + clone2Point.X) / 2, Y = (clone1Point.Y + clone2Point.Y) / 2, Z = (clone1Point.Z + clone2Point.Z) / 2 };
                    clone.Vertices[sourceVertices[i]].Location = avgLoc; // Same Location
                    if (otherClone != null)
                        otherClone.Vertices[targetVertices[i]].Location = avgLoc;
                    else
                        clone.Vertices[targetVertices[i]].Location = avgLoc;
                }
            }


            if (weld) // Weld Clays together:
            {
                List<Int32> gluedVertices = new List<Int32>(sourceVertices);
                List<Int32> targetIndices = new List<Int32>(targetVertices);
                // After joining, the second Clay's vertices follow the first's, so target indices
                // are shifted by the first clone's vertex count, e.g. 100 vertices makes target 5
                // become 105.
                if (otherClay != null) // Different MeshID
                {
                    for (int i = 0; i < targetVertices.Count; ++i)
                        targetIndices[i] += clone.Vertices.Length;

                    // Joining without welding keeps every vertex, so the shifted target indices
                    // stay valid.
                    ClayResult joinResult = JoinClays(new Clay[] { clone, otherClone }, false);
                    if (joinResult.HasError)
                        return new ClayResult()
                        {
                            ErrorMessage = StringTable.GetString(11067) + joinResult.ErrorMessage
                        };

                    clone = joinResult.Clays[0];
                }
                // The glued list holds all sources followed by all targets, and OffsetClay welds
                // these within tolerance.
                gluedVertices.AddRange(targetIndices);

                ClayResult weldResult = OffsetClay(clone, tolerance, gluedVertices);
                if (weldResult.HasError)
                {
                    weldResult.ErrorMessage = StringTable.GetString(11067) +
                        weldResult.ErrorMessage;
                    return weldResult;
                }

                return new ClayResult() { Clays = new Clay[] { weldResult.Clays[0] } };
            }
            
            // Without welding the second entry is null when only one Clay was given.
            return new ClayResult() { Clays = new Clay[] { clone, otherClone } }; // No Welding
        }

        ///<summary> Moves the given vertices of a copy of the Clay onto points spaced evenly along the curve </summary>
        ///<param name="clay"> Clay whose vertices are moved </param>
        ///<param name="vertexIndices"> Indices of the vertices to place along the curve </param>
        ///<param name="curve"> Curve to place the vertices on </param>
        public static ClayResult SampleVerticesAlongCurve(Clay clay, List<Int32> vertexIndices, Curve curve)
        {
            // Invalid:
            if (curve == null ||
                !curve.IsValid)
            {
                return new ClayResult()
                {
                    ErrorMessage = StringTable.GetString(11082)
                };
            }

            // The curve is copied so the caller's curve is never changed.
            Curve curveCopy = curve.DuplicateCurve();

            // Loop over bisection vertices and move to curve:
            Clay clone = new Clay(clay);
            // Dividing into Count - 1 segments with ends included gives one parameter per vertex,
            // e.g. 5 vertices give 4 segments and 5 points.
            double[] parameters = curveCopy.DivideByCount(vertexIndices.Count - 1, true);
            for (int i = 0; i < vertexIndices.Count; ++i)
            {
                // On a closed curve the last vertex is put on the first point so the loop ends
                // where it starts.
                if (curveCopy.IsClosed)
                {
                    if (i == vertexIndices.Count - 1)
                        clone.Vertices[vertexIndices[i]].Location = curveCopy.PointAt(parameters[0]).ToPoint3f();
                    else
                        clone.Vertices[vertexIndices[i]].Location = curveCopy.PointAt(parameters[i]).ToPoint3f();
                }
                else
                    clone.Vertices[vertexIndices[i]].Location = curveCopy.PointAt(parameters[i]).ToPoint3f();
            }

            return new ClayResult { Clays = new Clay[] { clone } };
        }

        /// <summary> This function takes in a list of clays and concatenates them into a single geometry.
        /// Note that it is not guaranteed that the total created mesh will be manifold, boundary free,
        /// closed mesh, etc. This functions simply assumes that the input meshes are correct </summary>
        /// <param name="clays"> Clays to be concatenated </param>
        /// <param name="weld"> Weld Vertices with identical locations </param>
        /// <param name="useVertexMap"> Build the plain vertex map instead of the welded one </param>
        /// <returns> Out: A mesh that represents the joined clay </returns>
        internal static ClayResult JoinClays(Clay[] clays, bool weld = true, bool useVertexMap = false)
        {
            // Weld Vertices with identical locations:
            int[] vertexOffsets;
            Dictionary<Point3f, Int32> vertexMap;
            BitArray weldFlags;
            // The vertex map chooses the vertex count and per-Clay offsets that CombineClays uses,
            // so the map and combination must come from the same call.
            int vertexCount = useVertexMap ?
                BuildVertexMap(clays, out vertexMap, out vertexOffsets, out weldFlags) :
                BuildWeldedVertexMap(clays, out vertexMap, out vertexOffsets, out weldFlags);
            var combined = CombineClays(clays, vertexCount, vertexOffsets);
            if (weld)
            {
                // Welding uses the active document's absolute tolerance, so an active document is
                // required when weld is true.
                var weldResult = OffsetClay(combined, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, weldFlags);
                if (!weldResult.HasError)
                    return weldResult;

                return new ClayResult()
                {
                    ErrorMessage = StringTable.GetString(11161)
                };
            }

            return new ClayResult() { Clays = new Clay[] { combined } };
        }

        /// <Summary>
        /// Mesh Concatenation Operation
        /// </Summary>
        /// <param name = "clays" > Clay Array to concatenate </param>
        /// <param name = "vertexCount" > All vertices array </param>
        /// <param name = "vertexOffsets" > Offset Array for MeshIDs </param>
        /// <returns>
        /// Concatenated Clay
        /// </returns>
        internal static Clay CombineClays(Clay[] clays, int vertexCount, Int32[] vertexOffsets)
        {
            // The first Clay is copied whole by the constructor below, so appending starts after
            // its faces, edges and vertices; every later Clay is appended in array order.
            int faceIndex = clays[0].Faces.Length;
            int edgeIndex = clays[0].Edges.Length;
            int vertexIndex = clays[0].Vertices.Length;
            int[] edgeOffsets;
            int[] faceOffsets = null;
            int edgeCount = ComputeEdgeOffsets(clays, out edgeOffsets);
            int faceCount = ComputeFaceOffsets(clays, out faceOffsets);
            // The extra counts are the space added beyond the first Clay, e.g. clays of 8 and 6
            // vertices with no welding give vertexCount 14 and 6 extra slots.
            Clay combined = new Clay(clays[0], faceCount - faceIndex, edgeCount - edgeIndex, vertexCount - vertexIndex);
            ClayMeshType clayType = combined.ClayType;
            for (int i = 1; i < clays.Length; ++i) // Loop meshes
            {
                Clay source = clays[i];

                // Vertex edge lists index into the combined edge array, so each copied entry is
                // shifted by the running edge index, which equals this Clay's edge offset as edges
                // are appended in order.
                for (int j = 0; j < source.Vertices.Length; ++j, ++vertexIndex) // Loop Vertices
                {
                    combined.Vertices[vertexIndex] = new Vertex(source.Vertices[j]);
                    for (int k = 0; k < source.Vertices[j].CurrentEdges; ++k)
                        combined.Vertices[vertexIndex].Edges[k] += edgeIndex;
                }

                for (int j = 0; j < source.Edges.Length; ++j, ++edgeIndex) // Loop Edges
                {
                    combined.Edges[edgeIndex] = new Edge(ref source.Edges[j]);
                    combined.Edges[edgeIndex].SetValanceAndCrease(source.Edges[j].Valance, source.Edges[j].CreaseLevel);
                    // Vertex offsets come from the vertex map, so welded vertices can make two
                    // Clays' edges point at one shared index.
                    combined.Edges[edgeIndex].I += vertexOffsets[i];
                    combined.Edges[edgeIndex].J += vertexOffsets[i];

                    for (int k = 0; k < source.Edges[j].FacesAdj; ++k)
                        combined.Edges[edgeIndex].Faces[k] += faceOffsets[i];
                }

                for (int j = 0; j < source.Faces.Length; ++j, ++faceIndex) // Loop Ngons
                {
                    combined.Faces[faceIndex] = new Face(source.Faces[j]);
                    // A triangle only switches the type when it is still the zero value; a face of
                    // more than four vertices always forces NGons.
                    if (combined.Faces[faceIndex].Vertices.Length == 3 && clayType == 0)
                        clayType = ClayMeshType.RhinoMesh;
                    else if (combined.Faces[faceIndex].Vertices.Length > 4)
                        clayType = ClayMeshType.NGons;

                    for (int k = 0; k < combined.Faces[faceIndex].Vertices.Length; ++k)
                        combined.Faces[faceIndex].Vertices[k] += vertexOffsets[i];

                    for (int k = 0; k < combined.Faces[faceIndex].CurrentEdges; ++k)
                        combined.Faces[faceIndex].Edges[k] += edgeOffsets[i];
                }
            }
            combined.ClayType = clayType;
            return combined;
        }

    }
}
