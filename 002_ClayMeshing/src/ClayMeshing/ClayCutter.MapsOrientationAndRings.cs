using System;
using System.Collections.Generic;
using System.Collections;
using ClayKernel.Geometry;
using System.Linq;
using Rhino.Geometry;

namespace ClayMeshing
{
    internal static partial class ClayCutter
    {
        /// <summary>
        /// Maps the vertex locations of all clays to tagged indexes and flags the indexes whose location recurs in another clay
        /// </summary>
        /// <returns>the total vertex count of all clays</returns>
        internal static int BuildWeldedVertexMap(Clay[] clays, out Dictionary<Point3f, int> locationIndex, out int[] vertexOffsets, out BitArray shared)
        {
            var vertexShift = 0;
            locationIndex = new Dictionary<Point3f, int>(new MeshWelder.Point3fComparer());
            int vertexTotal = ComputeVertexOffsets(clays, out vertexOffsets);
            shared = new BitArray(vertexTotal);
            for (int clayIndex = 0; clayIndex < clays.Length; clayIndex++)
            {
                Vertex[] vertices = clays[clayIndex].Vertices;
                int vertexCount = vertices.Length;
                // This set uses a tolerance comparer, while locationIndex uses the default one, so
                // a repeat inside one clay is found by nearness, not exact equality.
                HashSet<Point3f> seenInClay = new HashSet<Point3f>(new MeshWelder.Point3fComparer(2, 0.001));
                for (int i = 0; i < vertexCount; ++i)
                {
                    var location3f = vertices[i].Location;
                    // A location that repeats inside the same clay does not count as shared: the
                    // repeat's own flag stays clear, and an earlier clay's flag is kept.
                    if (seenInClay.Contains(location3f))
                    {
                        shared[i + vertexShift] = false;
                        continue;
                    }
                    else
                    {
                        bool success = seenInClay.Add(location3f);
                    }
                    if (locationIndex.ContainsKey(location3f))
                    {
                        shared[locationIndex[location3f]] = true;
                        // Both the first recorded index and the current one are flagged. Only the
                        // first occurrence is stored in locationIndex, so every later match
                        // resolves to that earlier global index.
                        shared[i + vertexShift] = true;
                    }
                    else
                    {
                        // The stored index is global: the vertex index plus the total vertex count
                        // of all earlier clays.
                        locationIndex.Add(location3f, i + vertexShift);
                    }
                }
                // add vertex index shift
                vertexShift += vertexCount;
            }
            return vertexTotal;
        }
        /// <summary>
        /// Gets the face index shift of each clay:
        /// faces of clay0 -> shift 0,
        /// faces of clay1 -> shift clay0.Faces.Length,
        /// faces of clay2 -> shift clay0.Faces.Length + clay1.Faces.Length ...
        /// </summary>
        /// <returns>the total face count</returns>
        private static int ComputeFaceOffsets(Clay[] clays, out int[] faceOffsets)
        {
            int shift = 0;
            faceOffsets = new int[clays.Length];
            for (int clayIndex = 0; clayIndex < clays.Length; ++clayIndex)
            {
                // Each clay's offset is the face total of all clays before it. Counts 4, 6 and 3
                // give offsets 0, 4, 10 and a total of 13.
                faceOffsets[clayIndex] = shift;
                shift += clays[clayIndex].Faces.Length;
            }
            return shift;
        }
        /// <summary>
        /// Gets the edge index shift of each clay, see <see cref="ComputeFaceOffsets"/> for details
        /// </summary>
        /// <returns>the total edge count</returns>
        private static int ComputeEdgeOffsets(Clay[] clays, out int[] edgeOffsets)
        {
            int shift = 0;
            edgeOffsets = new int[clays.Length];
            for (int clayIndex = 0; clayIndex < clays.Length; ++clayIndex)
            {
                edgeOffsets[clayIndex] = shift;
                shift += clays[clayIndex].Edges.Length;
            }
            return shift;
        }
        /// <summary>
        /// Gets the vertex index shift of each clay, see <see cref="ComputeFaceOffsets"/> for details
        /// </summary>
        /// <returns>the total vertex count</returns>
        private static int ComputeVertexOffsets(Clay[] clays, out int[] vertexOffsets)
        {
            int shift = 0;
            vertexOffsets = new int[clays.Length];
            for (int clayIndex = 0; clayIndex < clays.Length; ++clayIndex)
            {
                // Counts 5 and 7 give offsets 0 and 5 and a total of 12. BuildVertexMap uses this
                // total to size its shared flags.
                vertexOffsets[clayIndex] = shift;
                shift += clays[clayIndex].Vertices.Length;
            }
            return shift;
        }
        /// <summary>
        /// Maps the vertex locations of all clays to tagged indexes and flags the indexes whose location occurs more than once
        /// </summary>
        /// <returns>the total vertex count of all clays</returns>
        private static int BuildVertexMap(Clay[] clays, out Dictionary<Point3f, int> locationIndex, out int[] vertexOffsets, out BitArray shared)
        {
            var vertexShift = 0;
            locationIndex = new Dictionary<Point3f, int>(new MeshWelder.Point3fComparer());
            int vertexTotal = ComputeVertexOffsets(clays, out vertexOffsets);
            shared = new BitArray(vertexTotal);
            foreach (var clay in clays)
            {
                Vertex[] vertices = clay.Vertices;
                var vertexCount = vertices.Length;
                for (int i = 0; i < vertexCount; ++i)
                {
                    var location3f = vertices[i].Location;
                    // The first occurrence of a location keeps the map entry. Any later one, in
                    // the same clay or another, flags both indexes as shared.
                    if (locationIndex.ContainsKey(location3f))
                    {
                        shared[locationIndex[location3f]] = true;
                        shared[i + vertexShift] = true;
                    }
                    else
                    {
                        locationIndex.Add(location3f, i + vertexShift);
                    }
                }
                // add vertex index shift
                vertexShift += vertexCount;
            }
            return vertexTotal;
        }
        /// <summary>
        /// Orients the faces of a copy of the clay consistently, starting from the given face; fails on non-manifold edges
        /// </summary>
        internal static ClayResult OrientClay(Clay clay, int startFace)
        {
            if (clay?.Faces == null ||
                clay.Faces?.Length < 1)
            {
                return new ClayResult
                {
                    ErrorMessage = ""
                };
            }

            // Work happens on a copy because PropagateOrientation rewrites faces in place. The
            // caller's clay stays unchanged even on failure.
            Clay oriented = new Clay(clay);

            if (!PropagateOrientation(ref oriented, startFace, true))
            {
                return new ClayResult
                {
                    ErrorMessage = "",
                };
            }
            var success = new ClayResult();
            success.Clays = new Clay[] { oriented };
            return success;
        }
        /// <summary>
        ///     Orients the faces of a copy of the clay consistently, starting from a random face, and flips the result if it faces inwards
        /// </summary>
        internal static ClayResult OrientClay(Clay clay)
        {
            if (clay?.Faces == null || clay.Faces.Length < 1)
            {
                // A null or empty clay goes to the other overload so that it returns the same
                // error result.
                return OrientClay(clay, 0);
            }
            var random = new Random();
            int startFace =
                random.Next(0, clay.Faces.Length - 1);
            ClayResult result = OrientClay(clay, startFace);
            if (result.HasError)
            {
                return result;
            }
            int[] indexMap;
            Dictionary <int, List<int>> faceGroups;
            // SolidOrientation returns -1 for a closed mesh whose normals point inwards. The whole
            // result is then flipped so it faces outwards.
            if (result.Clays[0].ToRhinoMesh(out indexMap, out faceGroups).SolidOrientation() == -1)
            {
                result = FlipAllFaces(result.Clays[0]);
            }
            return result;
        }
        /// <summary>
        ///     Walks the faces across their edges and makes each neighbour run in the same direction as the visited face.
        ///     WARNING: changes the clay configuration
        /// </summary>
        /// <returns>false on a non-manifold edge, or on a wrongly oriented face when flipping is not allowed</returns>
        private static bool PropagateOrientation(ref Clay clay, int startFace, bool allowFlip)
        {
            // A fresh stamp marks visited faces, so no flags need clearing before the walk. Any
            // face with an older stamp counts as unvisited.
            uint visitStamp = clay.NextVisitStamp();
            var pendingEdges = new Stack<int>();
            clay.Faces[startFace].VisitStamp = visitStamp;
            for (int edgeSlot = 0;
                edgeSlot < clay.Faces[startFace].CurrentEdges;
                edgeSlot++)
            {
                pendingEdges.Push(
                    clay.Faces[startFace].Edges[edgeSlot]);
            }
            var doneEdges = new BitArray(clay.Edges.Length);
            while (pendingEdges.Count > 0)
            {
                int edgeIndex = pendingEdges.Pop();
                if (doneEdges[edgeIndex])
                {continue;}

                Edge edge = clay.Edges[edgeIndex];
                var adjacentFaces = edge.FacesAdj;
                // A boundary edge has only one face, so there is nothing to propagate across.
                if (adjacentFaces == 1)
                {continue;}
                // A non-manifold edge has no consistent orientation, so the walk stops and fails.
                if (adjacentFaces > 2)
                {return false;}
                // This is false when both faces already carry the stamp or neither does. The edge
                // is then not marked done and can be handled again when a neighbour pushes it
                // later.
                if (FindAdjacentFaces(clay, edge.Faces[0],
                    edge.Faces[1], visitStamp,
                    out Face visitedFace,
                    out Face nextFace,
                    out int nextFaceIndex))
                {
                    int[] visitedOrder = GetOrderedEdgeVertices(visitedFace, edge.I,
                        edge.J);
                    int[] nextOrder = GetOrderedEdgeVertices(nextFace, edge.I,
                        edge.J);
                    // Two faces that share an edge run it in opposite directions when their
                    // orientations agree. The same first vertex means nextFace runs against
                    // visitedFace.
                    if (visitedOrder[0] == nextOrder[0])
                    {
                        if (allowFlip)
                        {
                            // The reversed face is written back into the clay, because Face values
                            // read later come from clay.Faces.
                            nextFace = ReverseFace(nextFace);
                            clay.Faces[nextFaceIndex] = nextFace;
                        }
                        else
                        {return false;}
                    }
                    // The face is stamped after any reversal, so its edges are pushed in their
                    // final direction.
                    nextFace.VisitStamp = visitStamp;
                    doneEdges[edgeIndex] = true;
                    for (int i = 0; i < nextFace.CurrentEdges; i++)
                    {
                        if (!doneEdges[nextFace.Edges[i]])
                        {
                            pendingEdges.Push(nextFace.Edges[i]);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Gets the two vertices of an edge in the order they run in the face
        /// </summary>
        private static int[] GetOrderedEdgeVertices(Face face, int vertexI, int vertexJ)
        {
            int positionI = -1;
            int positionJ = -1;
            var vertexCount = face.Vertices.Length;
            for (int i = 0; i < vertexCount; i++)
            {
                if (face.Vertices[i] == vertexI)
                {
                    positionI = i;
                }
                if (face.Vertices[i] == vertexJ)
                {
                    positionJ = i;
                }
            }
            // This handles an edge that wraps from the last vertex back to vertex 0. In face
            // [a,b,c,d], edge (a,d) runs d to a, so the vertex at position 0 comes second.
            if (positionI == 0 || positionJ == 0)
            {
                if (positionI == vertexCount - 1 || positionJ == vertexCount - 1)
                {
                    if (positionI != 0)
                    {
                        return new[] { vertexI, vertexJ };
                    }
                    else
                    {return new[] { vertexJ, vertexI };}
                }
            }
            // Otherwise the vertex at the lower position comes first. In [a,b,c,d], edge (c,b)
            // gives {b,c}.
            if (positionI <= positionJ)
            {
                return new[] { vertexI, vertexJ };
            }
            return new[] { vertexJ, vertexI };
        }
        /// <summary>
        /// Splits the two faces of an edge into the already visited face and the not yet visited one
        /// </summary>
        /// <returns>true if exactly one of the faces was visited</returns>
        private static bool FindAdjacentFaces(Clay clay, int firstFaceIndex, int secondFaceIndex, uint visitStamp,
            out Face visitedFace, out Face unvisitedFace, out int unvisitedFaceIndex)
        {
            visitedFace = null;
            unvisitedFace = null;
            unvisitedFaceIndex = -1;
            if (clay.Faces[firstFaceIndex].VisitStamp == visitStamp)
            {
                visitedFace = clay.Faces[firstFaceIndex];
            }
            else
            {
                unvisitedFaceIndex = firstFaceIndex;
                unvisitedFace = clay.Faces[firstFaceIndex];
            }
            if (clay.Faces[secondFaceIndex].VisitStamp == visitStamp)
            {
                if (visitedFace != null)
                {return false;}
                visitedFace = clay.Faces[secondFaceIndex];
            }
            else
            {
                unvisitedFaceIndex = secondFaceIndex;
                unvisitedFace = clay.Faces[secondFaceIndex];
            }
            return visitedFace != null && unvisitedFace != null;
        }
        /// <summary>
        /// Builds a solid between the start and end loops of a clay, inserting the given number of intermediate vertex rings
        /// </summary>
        /// <param name="clay">the source clay</param>
        /// <param name="startLoops">vertex loops the solid starts at</param>
        /// <param name="endLoops">vertex loops the solid ends at</param>
        /// <param name="steps">number of intermediate rings</param>
        /// <param name="closed">whether the loops are closed</param>
        /// <returns>the new clay and, per loop, its vertex rings</returns>
        internal static NestedIndexResult CreateRingSolid(Clay clay, List<List<int>> startLoops, List<List<int>> endLoops,
            int steps, bool closed)
        {
            // Start and end loops are paired by position, so their counts must match.
            if (startLoops.Count != endLoops.Count)
            {
                return new NestedIndexResult { ErrorMessage = "" };
            }
            int addedVertices;
            // The number of added vertices sizes the new slots of ringClay. Every duplicated ring
            // vertex is written into those slots.
            CountRingEdges(startLoops, steps, closed, out addedVertices);
            Clay ringClay = new Clay(clay, 0, 0, addedVertices);

            // Duplicated vertices start at the old vertex count, right after the vertices copied
            // from the source clay.
            List<List<List<int>>> strips = BuildRingStrips(ref ringClay, startLoops, endLoops, steps, clay.Vertices.Length);
            List<List<List<int>>> rings = BuildRingQuads(ref ringClay, strips);

            if (rings == null)
            {
                return new NestedIndexResult { ErrorMessage = "" };
            }
            NestedIndexResult result = new NestedIndexResult();
            result.Clays = new Clay[] { ringClay };
            result.Layers = rings;
            return result;
        }
        /// <summary>
        /// Builds, per loop, the vertex rings from the start loop through the duplicated intermediate rings to the end loop
        /// </summary>
        private static List<List<List<int>>> BuildRingStrips(ref Clay clay,
            List<List<int>> startLoops, List<List<int>> endLoops,
            int steps, int firstNewVertex)
        {
            var strips = new List<List<List<int>>>(steps + 2);
            var nextVertex = firstNewVertex;
            for (int i = 0; i < startLoops.Count; i++)
            {
                // Each strip runs from the start loop, through the steps copied rings, to the end
                // loop, so it holds steps + 2 rings.
                strips.Add(new List<List<int>> { startLoops[i]});
                for (int ii = 0; ii < steps; ii++)
                {
                    strips[i].Add(DuplicateRingVertices(ref clay, startLoops[i], ref nextVertex));
                }
                strips[i].Add(endLoops[i]);
            }
            return strips;
        }
        /// <summary>
        /// Copies the vertices of a loop to new vertex slots of the clay and returns the loop of the copies
        /// </summary>
        private static List<int> DuplicateRingVertices(ref Clay clay, List<int> loop, ref int nextVertex)
        {
            List<int> ring = new List<int>();
            Dictionary<int, int> copies = new Dictionary<int, int>();
            for (int i = 0; i < loop.Count; i++)
            {
                var vertexIndex = loop[i];
                // An index that repeats in the loop reuses its first copy. The ring therefore
                // repeats at the same positions, for example the closing vertex of a closed loop.
                if (!copies.ContainsKey(vertexIndex))
                {
                    // The copy takes only the location of the source vertex.
                    clay.Vertices[nextVertex] =
                        new Vertex(clay.Vertices[vertexIndex].Location);
                    copies.Add(vertexIndex, nextVertex); //dictionary
                    nextVertex++; //actual
                }
                ring.Add(copies[vertexIndex]);
            }
            return ring;
        }
        /// <summary>
        /// Counts the vertices to add for the intermediate rings
        /// </summary>
        private static void CountRingEdges(List<List<int>> loops, int steps, bool closed, out int addedVertices)
        {
            addedVertices = 0;
            // With no steps, the strips hold only the start and end loops, and no vertices are
            // added.
            if (steps == 0)
            {
                return;
            }
            foreach (var item in loops)
            {
                // A closed loop duplicates every entry per step. An open one duplicates each distinct entry.
                // A loop of 5 distinct entries with 2 steps adds 10 either way.
                int loopVertices = closed ? item.Count * steps : item.Distinct().Count() * steps;
                addedVertices += loopVertices;
            }
        }
        /// <summary>
        /// Builds the quads between consecutive rings of each strip and rebuilds the clay from them
        /// </summary>
        /// <returns>the rings of each strip, or null if the clay could not be rebuilt</returns>
        private static List<List<List<int>>> BuildRingQuads(ref Clay clay, List<List<List<int>>> strips)
        {
            var quads = new List<List<List<int>>>();
            var rings = new List<List<List<int>>>();
            for (int i = 0; i < strips.Count; i++)
            {
                quads.Add(new List<List<int>>());
                rings.Add(new List<List<int>>());
                for (int ii = 0; ii < strips[i].Count - 1; ii++)
                {
                    var stripQuads = new List<List<int>>();
                    var lowerRing = strips[i][ii];
                    rings[i].Add(lowerRing);
                    var upperRing = strips[i][ii + 1];
                   
                    for (int iii = 0; iii < lowerRing.Count - 1; iii++)
                    {
                        int next = iii == lowerRing.Count - 1 ? 0 : iii + 1;
                        var lowerA = lowerRing[iii];
                        var lowerB = lowerRing[next];
                        var upperB = upperRing[next];
                        var upperA = upperRing[iii];
                        // Quad corners run lowerA, lowerB, upperB, upperA, so every quad in a
                        // strip has the same winding.
                        var quad = new List<int>(4)
                        {lowerA, lowerB, upperB, upperA };
                        stripQuads.Add(quad);
                    }
                    quads[i].AddRange(stripQuads);
                }
                // The last ring has no quad above it, so it is added after the loop. This makes
                // rings[i] hold every ring of the strip.
                rings[i].Add(strips[i].Last()); //append the last ring
            }
            var rebuilt = BuildFromLoops(clay, quads, uint.MaxValue);
            if (rebuilt.HasError)
            {
                return null;
            }
            // The rebuilt clay replaces the caller's clay only when the rebuild succeeded. On
            // failure, the caller's clay is left as it was.
            clay = rebuilt.Clays[0];
            return rings;
        }
        /// <summary>
        /// Merges the given vertices of a copy of the clay that lie within the tolerance and removes the elements that degenerate
        /// </summary>
        internal static ClayResult OffsetClay(Clay clay, double tolerance,
            List<int> vertexIndexes)
        {
            // The index list becomes a mask as long as the vertex array, so only the listed
            // vertices can merge.
            return OffsetClay(clay, tolerance, BitArrayHelpers.ToBitArray(vertexIndexes, clay.Vertices.Length));
        }
        /// <summary>
        /// Merges the vertices of a copy of the clay that lie within the tolerance and removes the elements that degenerate
        /// </summary>
        /// <param name="clay">the source clay</param>
        /// <param name="tolerance">merge distance</param>
        /// <param name="vertexMask">vertices taking part; all when null</param>
        internal static ClayResult OffsetClay(Clay clay, double tolerance, BitArray vertexMask = null)
        {
            Clay result = new Clay(clay);
            List<int> removedVertices, removedEdges, removedFaces;
            int[] vertexGroups;
            // Grouping must run first. The edge index and the face check both read vertexGroups to
            // learn which vertices became one.
            if (!GroupCoincidentVertices(ref result, (float)tolerance, vertexMask, out vertexGroups, out removedVertices))
            {
                return new ClayResult { ErrorMessage = "re-meshing failed at geodesic sampling" };
            }
            int[] edgeMap;
            BitArray edgeFlags;
            // The original clay is passed with the result. Its edges are mapped through the vertex
            // groups to find those that collapse or coincide.
            if (!BuildEdgeIndex(clay, result, vertexGroups, out removedEdges, out edgeFlags, out edgeMap))
            {
                return new ClayResult {  ErrorMessage = "re-meshing failed at dictionary setup"};
            }
            // This uses edgeFlags and edgeMap from the step before, so the order of these steps is
            // fixed.
            if (!CollectDegenerateFaces(clay, result, vertexGroups, edgeFlags, edgeMap, out removedFaces))
            {
                return new ClayResult { ErrorMessage = "re-meshing failed at bit array" };
            }
            // Removal comes last, so that every index list still refers to the unshrunk copy.
            return RemoveElements(result, removedVertices, removedEdges, removedFaces);
        }
        /// <summary>
        /// Moves the given vertices of a copy of the clay to their common centroid
        /// </summary>
        internal static ClayResult CollapseVertices(Clay clay, List<int> vertexIndexes)
        {
            Clay result = new Clay(clay);
            // The centroid is taken from the original clay. Moving vertices of the copy therefore
            // cannot change it while the loop runs.
            var centroid = ComputeGroupCentroid(clay, vertexIndexes);
            foreach (var vertexIndex in vertexIndexes)
            {
                result.Vertices[vertexIndex].Location = centroid;
            }
            return new ClayResult { Clays = new Clay[] { result } };
        }
    }
}
