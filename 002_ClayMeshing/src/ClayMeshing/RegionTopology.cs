/*
 * Answers adjacency and connectivity questions on a Clay mesh: neighbouring faces, splitting a
 * face selection into connected regions with their boundary edges, grouping and ordering edge
 * selections into loops or chains, classifying such loops as open, closed or invalid, and building
 * a per-face edge lookup around selected loops. Face and edge VisitStamp fields on the Clay are
 * shared, mutable state, and they are never cleared. A face or edge counts as visited only while
 * its VisitStamp equals the stamp of the current pass, which most passes take from NextVisitStamp.
 * BuildRegionTopology chains the rest: it groups edges through FindConnectedFaceGroups, checks
 * each group with ClassifyFaceLoop, and orders it with OrderLoopEdges. It then collects nearby
 * selected edges and maps the faces beside each loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClayKernel.Geometry;
using Rhino.Geometry;
using Clay = ClayKernel.Geometry.Clay;
using Face = ClayKernel.Geometry.Face;

// ReSharper disable CompareOfFloatsByEqualityOperator
// ReSharper disable ForCanBeConvertedToForeach
namespace ClayMeshing
{
    internal static class RegionTopology
    {
        /// <summary>
        /// Gathers the other faces across every edge of the face, without removing repeats. A
        /// neighbour sharing two edges appears twice, and each extra face on a non-manifold edge is
        /// listed. ClassifyRegionBoundary counts these entries as they are.
        /// </summary>
        internal static List<int> GetAdjacentFaces(Clay clay, int faceIndex)
        {
            var adjacentFaces = new List<int>();
            for (var edgeSlot = 0; edgeSlot < clay.Faces[faceIndex].CurrentEdges; edgeSlot++)
            {
                var edgeIndex = clay.Faces[faceIndex].Edges[edgeSlot];
                for (var faceSlot = 0; faceSlot < clay.Edges[edgeIndex].FacesAdj; faceSlot++)
                {
                    var adjacentFace = clay.Edges[edgeIndex].Faces[faceSlot];
                    if (adjacentFace != faceIndex)
                    {
                        adjacentFaces.Add(adjacentFace);
                    }
                }
            }
            return adjacentFaces;
        }

        /// <summary>
        /// Unions the faces of every edge around the vertex through a HashSet, so each face appears
        /// once. Unlike GetAdjacentFaces, no face is excluded. The order of the result follows
        /// HashSet enumeration.
        /// </summary>
        internal static List<int> GetUniqueAdjacentFaces(Clay clay, int vertexIndex)
        {
            var adjacentFaces = new HashSet<int>();
            for (var edgeSlot = 0; edgeSlot < clay.Vertices[vertexIndex].CurrentEdges; edgeSlot++)
            {
                var edgeIndex = clay.Vertices[vertexIndex].Edges[edgeSlot];
                for (var faceSlot = 0; faceSlot < clay.Edges[edgeIndex].FacesAdj; faceSlot++)
                {
                    var adjacentFace = clay.Edges[edgeIndex].Faces[faceSlot];
                    adjacentFaces.Add(adjacentFace);
                }
            }
            return adjacentFaces.ToList();
        }

        internal static ParameterGroupSet SplitIntoRegions(Clay clay, List<int> faces)
        {
            // Builds a mask sized to the face count and takes a fresh stamp, so no face in the
            // list starts out marked as visited.
            return SplitIntoRegions(clay, faces, BitArrayHelpers.ToBitArray(faces, clay.Faces.Length), clay.NextVisitStamp());
        }

        internal static ParameterGroupSet SplitIntoRegions(Clay clay, BitArray faceMask, uint stamp)
        {
            // The caller's stamp is used as is. Any masked face that already carries it is skipped
            // as visited, so the stamp has to be unused on these faces.
            return SplitIntoRegions(clay, BitArrayHelpers.ToIndexList(faceMask),
                faceMask, stamp);
        }

        internal static List<List<int>> GroupConnectedFaces(Clay clay, List<int> faces)
        {
            // A null list gives null rather than an empty group list.
            if (faces == null)
            {
                return null;
            }
            var groups = new List<List<int>>();
            // One stamp is shared by every fill. Faces reached by an earlier fill are skipped as
            // seeds, so each listed face ends up in exactly one group.
            var stamp = clay.NextVisitStamp();
            foreach (var face in faces)
            {
                if (clay.Faces[face].VisitStamp != stamp)
                {
                    var group = FloodFillFaces(clay, faces, face, stamp);
                    groups.Add(group);
                }
            }
            return groups;
        }

        /// <summary>
        /// Returns Invalid as soon as a face has no masked neighbour entry. It returns Open if some
        /// face has exactly one entry and Closed otherwise; an empty list stays Closed. Entries
        /// come from GetAdjacentFaces, so a neighbour sharing two edges counts twice.
        /// </summary>
        internal static BoundaryState ClassifyRegionBoundary(Clay clay, List<int> faces)
        {
            var scope = new FaceMaskScope();
            var pending = new Stack<int>(faces);
            scope.Mask = BitArrayHelpers.ToBitArray(faces, clay.Faces.Length);
            var state = BoundaryState.Closed;
            while (pending.Count > 0)
            {
                var face = pending.Pop();
                var neighbours = GetAdjacentFaces(clay, face);
                // The ?? assignment creates the predicate delegate on the first face only and
                // reuses it for every later face.
                var maskedCount = neighbours.Count(scope.MaskPredicate ?? (scope.MaskPredicate = scope.IsMasked));
                if (maskedCount == 0)
                {
                    return BoundaryState.Invalid;
                }
                // Open is not returned here, because a later face with zero masked neighbours must
                // still turn the result into Invalid.
                if (maskedCount == 1)
                {
                    state = BoundaryState.Open;
                }
            }
            return state;
        }

        /// <summary>
        /// Holds the face mask, so that a single cached delegate can test membership by face index.
        /// </summary>
        private sealed class FaceMaskScope
        {
            internal bool IsMasked(int faceIndex)
            {
                return Mask[faceIndex];
            }

            public BitArray Mask;

            public Func<int, bool> MaskPredicate;
        }

        /// <summary>
        /// Depth-first search from each unvisited seed, limited to masked faces. It also records
        /// the edges where the region stops: edges shared with an unmasked face, and edges that
        /// have only one face. regions[i] and boundaries[i] describe the same region.
        /// </summary>
        private static ParameterGroupSet SplitIntoRegions(Clay clay, List<int> faces, BitArray faceMask, uint stamp)
        {
            var regions = new List<List<int>>();
            var boundaries = new List<List<int>>();
            // Empty input still returns empty region and boundary lists next to the error text, so
            // callers can enumerate them without a null check.
            if (faces == null || faces.Count == 0)
            {
#pragma warning disable 612,618
                return new ParameterGroupSet
#pragma warning restore 612,618
                {
                    ErrorMessage = StringTable.GetString(3425),
                    SecondaryGroups = boundaries,
                    PrimaryGroups = regions
                };
            }
            foreach (var seed in faces)
            {
                if (clay.Faces[seed].VisitStamp != stamp)
                {
                    var region = new List<int>();
                    var boundary = new List<int>();
                    var pending = new Stack<int>();
                    // The seed is pushed without a mask check. A seed that is listed in faces but
                    // not masked still forms a region.
                    pending.Push(seed);
                    while (pending.Count > 0)
                    {
                        var face = pending.Pop();
                        // A face can be pushed several times before it is popped, so the visit
                        // test is repeated here and only the first pop adds it.
                        if (clay.Faces[face].VisitStamp != stamp)
                        {
                            clay.Faces[face].VisitStamp = stamp;
                            region.Add(face);
                            for (var edgeSlot = 0; edgeSlot < clay.Faces[face].CurrentEdges; edgeSlot++)
                            {
                                var edgeIndex = clay.Faces[face].Edges[edgeSlot];
                                // Edges share the region stamp, so each edge is examined once for
                                // the whole call. An edge is never reported again for a second
                                // face or region.
                                if (clay.Edges[edgeIndex].VisitStamp != stamp)
                                {
                                    clay.Edges[edgeIndex].VisitStamp = stamp;
                                    for (var faceSlot = 0; faceSlot < clay.Edges[edgeIndex].FacesAdj; faceSlot++)
                                    {
                                        var adjacentFace = clay.Edges[edgeIndex].Faces[faceSlot];
                                        if (faceMask[adjacentFace])
                                        {
                                            pending.Push(adjacentFace);
                                            // An edge with a single face lies on the open border
                                            // of the mesh, so it bounds the region even though its
                                            // face is masked.
                                            if (clay.Edges[edgeIndex].FacesAdj == 1)
                                            {
                                                boundary.Add(edgeIndex);
                                            }
                                        }
                                        else
                                        {
                                            // One boundary entry is added per unmasked face on the
                                            // edge. An edge with two unmasked faces is therefore
                                            // listed twice.
                                            boundary.Add(edgeIndex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    regions.Add(region);
                    boundaries.Add(boundary);
                }
            }
            return new ParameterGroupSet
            {
                SecondaryGroups = boundaries,
                PrimaryGroups = regions
            };
        }

        // Requires that input faces are manifold !!!
        private static List<int> FloodFillFaces(Clay clay, List<int> faces, int startFace, uint stamp)
        {
            // A negative start index, or one above the face count, yields an empty list.
            if (startFace < 0 || startFace > clay.Faces.Length)
            {
                return new List<int>();
            }
            #region rhinoname
            // The mask is rebuilt from the whole list, so the fill stays inside the listed faces.
            var faceMask = BitArrayHelpers.ToBitArray(faces, clay.Faces.Length);
            var initial = new HashSet<int>();
            initial.Add(startFace);
            var connected = initial;
            var pending = new Stack<int>(faces.Count);
            pending.Push(startFace);
            // Faces are stamped when pushed rather than when popped, so each face enters the stack
            // and the result once.
            clay.Faces[startFace].VisitStamp = stamp;
            while (pending.Count > 0)
            {
                var faceIndex = pending.Pop();
                var face = clay.Faces[faceIndex];
                for (var edgeSlot = 0; edgeSlot < face.CurrentEdges; edgeSlot++)
                {
                    var adjFace = clay.Edges[face.Edges[edgeSlot]].Faces;
                    var adjFaceCount = clay.Edges[face.Edges[edgeSlot]].FacesAdj;
                    for (var faceSlot = 0; faceSlot < adjFaceCount; faceSlot++)
                    {
                        var neighbour = adjFace[faceSlot];
                        if (faceMask[neighbour])
                        {
                            if (clay.Faces[neighbour].VisitStamp != stamp)
                            {
                                pending.Push(neighbour);
                                var added = connected.Add(neighbour);
                                clay.Faces[neighbour].VisitStamp = stamp;
                            }
                        }
                    }
                }
            }
            return connected.ToList();
            #endregion
        }

        /// <summary>
        /// Groups the selected edges by shared vertices and checks every group with
        /// ClassifyFaceLoop. Only if none is Invalid are the groups ordered into edge and vertex
        /// sequences; otherwise only the error text is returned.
        /// </summary>
        internal static IndexGroupSet ComputeBoundaryLoops(Clay clay, List<int> edges)
        {
            var loops = FindConnectedFaceGroups(clay, edges);
            if (AreAllLoopsValid(clay, loops))
            {
                List<List<int>> orderedEdges;
                List<List<int>> orderedVertices;
                // The out lists are dropped here, because the returned set holds the same ordered
                // lists.
                return OrderLoops(clay, loops, out orderedEdges, out orderedVertices);
            }
            return new IndexGroupSet
            {
                ErrorMessage = StringTable.GetString(3506)
            };
        }

        /// <summary>
        /// An empty loop list passes. Shared faces are allowed, so only connectivity and branching
        /// are checked.
        /// </summary>
        private static bool AreAllLoopsValid(Clay clay, List<List<int>> loops)
        {
            foreach (var loop in loops)
            {
                if (ClassifyFaceLoop(clay, loop, true) == BoundaryState.Invalid)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Orders the loops of the selected edges, turns the selection into a face mask, and maps
        /// each face beside a loop to its nearby selected edges. Errors from either step are
        /// returned with a common prefix.
        /// </summary>
        internal static ParameterLookup BuildRegionTopology(Clay clay, Tuple<List<int>, BitArray> selection)
        {
            var boundaryLoops = ComputeBoundaryLoops(clay, selection.Item1);
            if (boundaryLoops.HasError)
            {
#pragma warning disable 612,618
                return new ParameterLookup
#pragma warning restore 612,618
                {
                    ErrorMessage = StringTable.GetString(3593) + boundaryLoops.ErrorMessage
                };
            }
            var loops = boundaryLoops.InnerIndices;
            // Linearize movement inside two loops
            var stamp = clay.NextVisitStamp();
            // Every loop edge gets the new stamp before CollectAdjacentSelectedEdges receives that
            // same stamp, so the marking has to come first.
            foreach (var loop in loops)
            {
                foreach (var edgeIndex in loop)
                {
                    clay.Edges[edgeIndex].VisitStamp = stamp;
                }
            }
            var selectionState = BitArrayHelpers.GetFacesOfEdges(clay, selection);
            if (selectionState.HasError)
            {
#pragma warning disable 618,612
                return new ParameterLookup
#pragma warning restore 618,612
                {
                    ErrorMessage = StringTable.GetString(3593) +
                                         selectionState.ErrorMessage
                };
            }
            var faceMask = selectionState.Bits;
            // candidateEdges is built before the lookup, because BuildFaceEdgeLookup keeps only
            // edges found in it.
            var candidateEdges = CollectAdjacentSelectedEdges(clay, loops, stamp, faceMask);
            var lookup = BuildFaceEdgeLookup(clay, loops, faceMask, candidateEdges);
            return new ParameterLookup
            {
                LookupTable = lookup
            };
        }

        /// <summary>
        /// Builds one chain per group, in group order. An ArgumentException from BuildChain stops
        /// the whole call.
        /// </summary>
        internal static List<SelectionState> BuildChains(Clay clay, List<List<int>> edgeGroups, BitArray faceMask, bool forward)
        {
            var chains = new List<SelectionState>();
            foreach (var edgeGroup in edgeGroups)
            {
                chains.Add(BuildChain(clay, edgeGroup, faceMask, forward));
            }
            return chains;
        }

        /// <summary>
        /// Needs at least one edge. The chain starts with edges[0] and grows only from its J end,
        /// so edges[0] must be one end of an open chain or any edge of a closed one. Bits marks the
        /// edges used, over the whole edge range.
        /// </summary>
        internal static SelectionState BuildChain(Clay clay, List<int> edges, BitArray faceMask, bool forward)
        {
            var chain = new List<int>(edges.Count);
            var used = new BitArray(clay.Edges.Length);
            var firstEdge = edges[0];
            chain.Add(firstEdge);
            var currentVertex = clay.Edges[firstEdge].J;
            used[firstEdge] = true;
            int usedCount = 1;
            while (usedCount < edges.Count)
            {
                var previousCount = usedCount;
                // One pass can append several edges as currentVertex moves on. For example, with
                // e0 (1-2), e1 (3-2) and e2 (3-4), the vertex goes 2 to 3 to 4 and all three edges
                // are placed in a single pass.
                foreach (var edgeIndex in edges)
                {
                    if (!used[edgeIndex])
                    {
                        var ed = clay.Edges[edgeIndex];
                        if (ed.I == currentVertex || ed.J == currentVertex)
                        {
                            used[edgeIndex] = true;
                            chain.Add(edgeIndex);
                            currentVertex = ed.I == currentVertex ? ed.J : ed.I;
                            usedCount++;
                        }
                    }
                }
                // A pass that adds nothing means the remaining edges cannot be reached. This
                // happens with a gap, a branch, edges[0] not at an end, or a repeated index, since
                // a repeat can never be marked used twice.
                if (previousCount == usedCount)
                {
                    throw new ArgumentException(StringTable.GetString(3632));
                }
            }

            return new SelectionState
            {
                Indices = OrientChain(clay, firstEdge, faceMask, chain, forward),
                Bits = used
            };
        }

        /// <summary>
        /// Uses the winding of the first masked face on firstEdge. The chain is kept if that face
        /// runs from startVertex to endVertex, and reversed if it runs the other way. For example,
        /// with forward true, an edge I=5, J=9 and a face [9,5,7], the pair 9 to 5 matches the
        /// reverse case.
        /// </summary>
        private static List<int> OrientChain(Clay clay, int firstEdge, BitArray faceMask, List<int> chain, bool forward)
        {
            var startVertex = forward ? clay.Edges[firstEdge].I : clay.Edges[firstEdge].J;
            var endVertex = forward ? clay.Edges[firstEdge].J : clay.Edges[firstEdge].I;
            for (var faceSlot = 0; faceSlot < clay.Edges[firstEdge].FacesAdj; faceSlot++)
            {
                var faceIndex = clay.Edges[firstEdge].Faces[faceSlot];
                if (faceMask[faceIndex])
                {
                    var face = clay.Faces[faceIndex];
                    for (var corner = 0; corner < face.Vertices.Length; corner++)
                    {
                        var current = face.Vertices[corner];
                        // The modulo wraps the last corner back to the first, so the closing side
                        // of the face is tested too.
                        var next = face.Vertices[(corner + 1) % face.Vertices.Length];
                        if (current == startVertex && next == endVertex)
                        {
                            return chain;
                        }
                        if (current == endVertex && next == startVertex)
                        {
                            // Reverses the caller's list in place, so the chain passed in and the
                            // one returned are the same object.
                            chain.Reverse();
                            return chain;
                        }
                    }
                    // Only the first masked face is examined. If its ring does not hold the edge,
                    // or if no adjacent face is masked, the result is null.
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns edge indices, not vertex indices: the edges of the given faces that have more
        /// than one selected face beside them.
        /// </summary>
        internal static List<int> GetBoundaryVertices(Clay clay, List<int> faces)
        {
            var result = new HashSet<int>();
            var stamp = clay.NextVisitStamp();
            var faceEdges = BitArrayHelpers.ConvertSelection(clay, ClayKernel.SelectionMode.Face, ClayKernel.SelectionMode.Edge, faces, false).Indices;
            foreach (var faceIndex in faces)
            {
                // Stamping the selected faces lets the count below test membership by a stamp
                // comparison instead of a lookup.
                clay.Faces[faceIndex].VisitStamp = stamp;
            }
            foreach (var edgeIndex in faceEdges)
            {
                var ed = clay.Edges[edgeIndex];
                // The edge stamp shares the face stamp's value. That is fine because faces and
                // edges are separate arrays, and each edge is counted only once.
                if (ed.VisitStamp != stamp)
                {
                    ed.VisitStamp = stamp;
                    var selectedFaceCount = 0;
                    for (var faceSlot = 0; faceSlot < ed.FacesAdj; faceSlot++)
                    {
                        if (clay.Faces[ed.Faces[faceSlot]].VisitStamp == stamp)
                        {
                            selectedFaceCount++;
                        }
                    }
                    if (selectedFaceCount > 1)
                    {  // The internal ones of are the ones that appear twice
                        var added = result.Add(edgeIndex);
                    }
                }
            }
            return result.ToList();
        }

        /// <summary>
        /// Keys every face next to a loop edge, first encounter wins. Masked faces get their own
        /// edges that are also in candidateEdges, in the face's edge order. Unmasked faces keep an
        /// empty list.
        /// </summary>
        private static Dictionary<int, List<int>> BuildFaceEdgeLookup(Clay clay, List<List<int>> loops, BitArray faceMask, List<int> candidateEdges)
        {
            var lookup = new Dictionary<int, List<int>>();
            foreach (var loop in loops)
            {
                foreach (var edgeIndex in loop)
                {
                    for (var faceSlot = 0; faceSlot < clay.Edges[edgeIndex].FacesAdj; faceSlot++)
                    {
                        // A face touching several loop edges is filled only once, when it is first
                        // met.
                        if (lookup.ContainsKey(clay.Edges[edgeIndex].Faces[faceSlot]))
                        {
                            continue;
                        }
                        lookup.Add(clay.Edges[edgeIndex].Faces[faceSlot], new List<int>());
                        if (faceMask[clay.Edges[edgeIndex].Faces[faceSlot]])
                        {
                            //Controlled listing of edges, might want to do this to all faces
                            //but then we lose insertion order information
                            for (var edgeSlot = 0; edgeSlot < clay.Faces[clay.Edges[edgeIndex].Faces[faceSlot]].CurrentEdges; edgeSlot++)
                            {
                                // candidateEdges.Contains scans the whole list, so the cost grows
                                // with both the face size and the candidate count.
                                if (candidateEdges.Contains(clay.Faces[clay.Edges[edgeIndex].Faces[faceSlot]].Edges[edgeSlot]))
                                {
                                    lookup[clay.Edges[edgeIndex].Faces[faceSlot]].Add(clay.Faces[clay.Edges[edgeIndex].Faces[faceSlot]].Edges[edgeSlot]);
                                }
                            }
                        }
                    }
                }
            }
            return lookup;
        }

        /// <summary>
        /// For each loop edge, keeps the edges from CollectConnectedEdges that have at least one
        /// masked face. Nothing here removes repeats across loop edges.
        /// </summary>
        private static List<int> CollectAdjacentSelectedEdges(Clay clay, List<List<int>> loops, uint stamp, BitArray faceMask)
        {
            var result = new List<int>();
            foreach (var loop in loops)
            {
                for (var position = 0; position < loop.Count; position++)
                {
                    foreach (var edgeIndex in clay.CollectConnectedEdges(loop[position], stamp))
                    {
                        for (var faceSlot = 0; faceSlot < clay.Edges[edgeIndex].FacesAdj; faceSlot++)
                        {
                            if (faceMask[clay.Edges[edgeIndex].Faces[faceSlot]])
                            {
                                result.Add(edgeIndex);
                                // break stops after the first masked face, so one call adds an
                                // edge at most once even if several of its faces are masked.
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// On an error, the out lists hold only the loops ordered so far, and the returned set
        /// carries just the message.
        /// </summary>
        private static IndexGroupSet OrderLoops(Clay clay, List<List<int>> loops, out List<List<int>> orderedEdges, out List<List<int>> orderedVertices)
        {
            orderedEdges = new List<List<int>>(loops.Count);
            orderedVertices = new List<List<int>>(loops.Count);
            foreach (var loop in loops)
            {
                var ordered = OrderLoopEdges(clay, loop);
                if (ordered.HasError)
                {
#pragma warning disable 612,618
                    return new IndexGroupSet
#pragma warning restore 612,618
                    {
                        ErrorMessage = ordered.ErrorMessage
                    };
                }
                orderedEdges.Add(ordered.EndIndices);
                // A closed loop ends on its starting vertex, so the repeat is dropped. For
                // example, [4,7,9,4] becomes [4,7,9], one vertex per edge.
                if (ordered.StartIndices[0] == ordered.StartIndices[ordered.StartIndices.Count - 1])
                {
                    ordered.StartIndices.RemoveAt(ordered.StartIndices.Count - 1);
                }
                orderedVertices.Add(ordered.StartIndices);
            }
            return new IndexGroupSet
            {
                InnerIndices = orderedEdges,
                OuterIndices = orderedVertices
            };
        }

        /// <summary>
        /// Grows a path from edges[0] at both ends, keeping headVertex and tailVertex as the open
        /// ends. It stops when they meet. vertices always holds one entry more than orderedEdges
        /// until OrderLoops trims a closed loop.
        /// </summary>
        internal static IndexPair2 OrderLoopEdges(Clay clay, List<int> edges)
        {
            var stamp = clay.NextVisitStamp();
            var edgeMask = BitArrayHelpers.ToBitArray(edges, clay.Edges.Length);
            var pending = new Stack<int>();
            pending.Push(edges[0]);
            var headVertex = clay.Edges[edges[0]].I;
            var tailVertex = clay.Edges[edges[0]].J;
            var vertices = new List<int> { headVertex, tailVertex };
            var orderedEdges = new List<int> { edges[0] };
            while (pending.Count > 0)
            {
                foreach (var edgeIndex in clay.CollectConnectedEdges(pending.Pop(), stamp))
                {
                    // When head and tail meet, the loop is closed and any further connected edges
                    // are ignored.
                    if (headVertex == tailVertex)
                    {
                        break;
                    }
                    if (!orderedEdges.Contains(edgeIndex))
                    {
                        if (edgeMask[edgeIndex])
                        {
                            var edgeStart = clay.Edges[edgeIndex].I;
                            var edgeEnd = clay.Edges[edgeIndex].J;
                            // Each case attaches the edge at the end it touches and moves that end
                            // to the edge's far vertex. For example, starting from e0 (1 to 2), e1
                            // (2 to 3) is appended and the tail becomes 3; then e2 (4 to 1) is
                            // inserted in front and the head becomes 4, giving vertices [4,1,2,3].
                            if (edgeStart == headVertex)
                            {
                                orderedEdges.Insert(0, edgeIndex);
                                vertices.Insert(0, edgeEnd);
                                headVertex = edgeEnd;
                            }
                            else if (edgeStart == tailVertex)
                            {
                                orderedEdges.Add(edgeIndex);
                                vertices.Add(edgeEnd);
                                tailVertex = edgeEnd;
                            }
                            else if (edgeEnd == headVertex)
                            {
                                orderedEdges.Insert(0, edgeIndex);
                                vertices.Insert(0, edgeStart);
                                headVertex = edgeStart;
                            }
                            else if (edgeEnd == tailVertex)
                            {
                                orderedEdges.Add(edgeIndex);
                                vertices.Add(edgeStart);
                                tailVertex = edgeStart;
                            }
                            else
                            {
#pragma warning disable 612,618
                                // A masked edge that is not yet placed and touches neither open
                                // end cannot continue a single path, so ordering fails.
                                return new IndexPair2
#pragma warning restore 612,618
                                {
                                    ErrorMessage = StringTable.GetString(3699)
                                };
                            }
                            // The new edge is pushed so that the next pop continues the search
                            // from its vertices.
                            pending.Push(edgeIndex);
                        }
                    }
                }
            }
#pragma warning disable 618
            return new IndexPair2
#pragma warning restore 618
            {
                EndIndices = orderedEdges,
                StartIndices = vertices
            };
        }

        /// <summary>
        /// Invalid is 0, so it is also the default value of the enum.
        /// </summary>
        internal enum BoundaryState
        {
            Invalid = 0,
            Closed = 1,
            Open = 2
        }

        /// <summary>
        /// Counts, for each loop edge, how many other loop edges list it among their connected
        /// edges. If each edge's connected set holds just its loop neighbours, a chain a-b-c gives
        /// counts 1, 2, 1, so two ends and Open. A closed triangle gives 2 for every edge, so no
        /// ends and Closed.
        /// </summary>
        internal static BoundaryState ClassifyFaceLoop(Clay clay, List<int> edges, bool allowSharedFaces = true)
        {
            #region toporebuild
            // Input is given in form of a list of ordered Edges
            int edgeCount = edges.Count;
            // A single edge is Open. An empty list skips the loop, leaves connected false and is
            // classed Invalid.
            if (edgeCount == 1)
            {
                return BoundaryState.Open;
            }
            var loopEdgeMask = BitArrayHelpers.ToBitArray(
                edges, 
                clay.Edges.Length);

            var connected = false;
            var usedFaces = new BitArray(clay.Faces.Length, false);
            var neighbourCounts = new int[clay.Edges.Length];
            for (var position = 0; position < edgeCount; position++)
            {
                // Mark edges
                var stamp = clay.NextVisitStamp();
                // A new stamp is taken for each edge, so marks set during the previous edge's
                // CollectConnectedEdges call do not carry over.
                clay.Edges[edges[position]].VisitStamp = stamp;
                var connectedEdges = clay.CollectConnectedEdges(edges[position], stamp);
                // With shared faces disallowed, any face beside two loop edges makes the loop
                // Invalid, including two edges of the same face.
                if (!allowSharedFaces)
                {
                    for (var faceSlot = 0; faceSlot < clay.Edges[edges[position]].FacesAdj; faceSlot++)
                    {
                        if (usedFaces[clay.Edges[edges[position]].Faces[faceSlot]]) //Two faces with same edge!
                        {
                            return BoundaryState.Invalid;
                        }
                        usedFaces[clay.Edges[edges[position]].Faces[faceSlot]] = true;
                    }
                }
                for (var neighbour = 0; neighbour < connectedEdges.Count; neighbour++)
                {
                    if (loopEdgeMask[connectedEdges[neighbour]])
                    {
                        connected = true;
                        // More than two connections on one edge means three or more loop edges
                        // meet, which is a branch.
                        if (++neighbourCounts[connectedEdges[neighbour]] > 2)
                        {
                            return BoundaryState.Invalid;
                        }
                    }
                }
            }
            if (!connected)
            {
                return BoundaryState.Invalid;
            }

            var endCount = 0;
            foreach (var edgeIndex in edges)
            {
                if (neighbourCounts[edgeIndex] == 1)
                {
                    endCount++;
                }
            }
            // Any end count other than 0 or 2, such as two separate chains giving 4, is Invalid.
            switch (endCount)
            {
                case 2:
                    return BoundaryState.Open;
                case 0:
                    return BoundaryState.Closed;
                default:
                    return BoundaryState.Invalid;
            }
            #endregion
        }

        /// <summary>
        /// Despite the name, groups edges: selected edges joined through shared vertices form one
        /// group. Null input gives null. One stamp covers every group, so each listed edge lands in
        /// exactly one group.
        /// </summary>
        internal static List<List<int>> FindConnectedFaceGroups(Clay clay, List<int> edges)
        {
            if (edges == null)
            {
                return null;
            }
            var uniqueLabel = clay.NextVisitStamp();
            var isEdgeSelected = BitArrayHelpers.ToBitArray(edges, clay.Edges.Length);
            var outputList = new List<List<int>>(edges.Count);
            for (var i = 0; i < edges.Count; i++)
            {
                var startSeed = edges[i];
                // Edges already reached from an earlier seed are skipped, so they do not start a
                // second group.
                if (clay.Edges[startSeed].VisitStamp == uniqueLabel)
                {
                    continue;
                }
                clay.Edges[startSeed].VisitStamp = uniqueLabel;
                var newBranch = new List<int>(edges.Count);
                var exploreStack = new Stack<int>(edges.Count);
                exploreStack.Push(startSeed);
                newBranch.Add(startSeed);
                while (exploreStack.Count > 0)
                {
                    var popEdge = exploreStack.Pop();
                    var edgeI = clay.Edges[popEdge].I;
                    var edgeJ = clay.Edges[popEdge].J;
                    var adjListI = GetVertexEdges(clay, edgeI);
                    var adjListJ = GetVertexEdges(clay, edgeJ);
                    // adjListI is a fresh list from GetVertexEdges, so appending to it leaves the
                    // vertex's own edge storage untouched.
                    adjListI.AddRange(adjListJ);
                    foreach (var adjacentEdge in adjListI)
                    {
                        //not visited, is selected
                        if (isEdgeSelected[adjacentEdge])
                        {
                            if (clay.Edges[adjacentEdge].VisitStamp != uniqueLabel)
                            {
                                newBranch.Add(adjacentEdge);
                                exploreStack.Push(adjacentEdge);
                                clay.Edges[adjacentEdge].VisitStamp = uniqueLabel;
                            }
                        }
                    }
                }
                if (newBranch.Count > 0)
                {
                    outputList.Add(newBranch);
                }
            }
            return outputList;
        }

        /// <summary>
        /// Copies only the first CurrentEdges slots of the vertex's edge array into a new list.
        /// Slots beyond that count are not read.
        /// </summary>
        private static List<int> GetVertexEdges(Clay clay, int vertexIndex)
        {
            var adjList = new List<int>();
            for (var edgeSlot = 0; edgeSlot < clay.Vertices[vertexIndex].CurrentEdges; edgeSlot++)
            {
                var edge = clay.Vertices[vertexIndex].Edges[edgeSlot];
                adjList.Add(edge);
            }
            return adjList;
        }


        /// <summary>
        /// Scans every edge in the mesh for a shared endpoint, so the cost grows with the total
        /// edge count. The edge itself is excluded, and an edge sharing both endpoints is still
        /// added once.
        /// </summary>
        internal static List<int> GetAdjacentEdges(Clay clay, int edgeIndex)
        {
            var a = clay.Edges[edgeIndex].I;
            var b = clay.Edges[edgeIndex].J;
            var outList = new List<int>();

            // find them touching edges
            for (var other = 0; other < clay.Edges.Length; other++)
            {
                if (edgeIndex != other)
                {
                    var x = clay.Edges[other].I;
                    var y = clay.Edges[other].J;
                    if (x == a || x == b || y == a || y == b)
                    {
                        outList.Add(other);
                    }
                }
            }
            return outList;
        }
    }
}
// ReSharper restore ForCanBeConvertedToForeach
// ReSharper restore CompareOfFloatsByEqualityOperator
