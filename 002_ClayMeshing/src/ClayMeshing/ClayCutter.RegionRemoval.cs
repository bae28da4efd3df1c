using ClayKernel.Geometry;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;

namespace ClayMeshing
{
    static partial class ClayCutter
    {

        // separete different windows (holes) that colide in same plane.
        //it's so general (by means of "seed_faces") because if recivies colinder object, goes trough faces not adjecent to caps.
        static TripleResult SplitRegion(ClayKernel.Geometry.Clay clay, List<int> seedEdges, RegionTopology.BoundaryState state)
        {

            List<int> holeEdges;
            List<int> holeVertices;
            List<int> holeFaces;

            List<List<int>> loops;
            List<List<List<int>>> loopGroups = new List<List<List<int>>>();

            // clay is passed by ref. When the seeds are open edges, this call replaces clay with
            // the mesh left after removing their faces and returns false. Then no loops are added,
            // and the lists stay empty for RemoveElements below.
            if (TryExtractRegion(ref clay, seedEdges, state, // adds windows
                out loops
                , out holeVertices
                , out holeEdges
                , out holeFaces)) loopGroups.Add(loops);

            //separate Windows
            if (loopGroups.Count > 0) // Separates these windows
            {
                // This is computed on the mesh before the rebuild, because the edge indices it
                // tests belong to that mesh.
                var onlyBoundaryEdges = HasOnlyBoundaryEdges(clay, seedEdges, holeEdges);
                // A fresh stamp tags only the hole faces, so BuildFromLoops can tell them apart
                // from faces stamped in earlier passes.
                uint holeStamp = clay.NextVisitStamp();

                foreach (int faceIndex in holeFaces) clay.Faces[faceIndex].Id = holeStamp;

                var rebuilt = BuildFromLoops(clay, loopGroups, holeStamp);

                // A failed rebuild stops here, before any removal is attempted.
                if (rebuilt.HasError) return new TripleResult { ErrorMessage = StringTable.GetString(9726) };
                if (onlyBoundaryEdges) foreach (int edgeIndex in rebuilt.SecondaryIndices) rebuilt.Clays[0].Edges[edgeIndex].MarkBoundary();

                // From here on the rebuilt mesh replaces the input. The hole lists still hold the
                // indices gathered before the rebuild.
                clay = rebuilt.Clays[0];
            }



            // This runs whether or not windows were built. With empty lists it only passes the
            // current mesh through.
            var removal = RemoveElements(clay, holeVertices, holeEdges, holeFaces);

            return !removal.HasError ? new TripleResult {
                Clays = new ClayKernel.Geometry.Clay[] { removal.Clays[0] },
                Triples
                = new Tuple<List<int>, List<int>, List<int>>(holeVertices, holeEdges, holeFaces)
                                                             } : new TripleResult {
                                                                 ErrorMessage = StringTable.GetString(9797)
                                                             };

        }

        /// <summary>
        /// Return true if selected edges are cut edges with respect to cut_edges (a hole)
        /// </summary>
        static bool HasOnlyBoundaryEdges(ClayKernel.Geometry.Clay clay, List<int> seedEdges, List<int> cutEdges)
        {
            // Both masks are sized to the edge count, so every index in either list must be below
            // clay.Edges.Length.
            var cutMask = BitArrayHelpers.ToBitArray(cutEdges, clay.Edges.Length);
            var seedMask = BitArrayHelpers.ToBitArray(seedEdges, clay.Edges.Length);

            cutMask.Xor(seedMask);
            var unmatchedEdges = BitArrayHelpers.ToIndexList(cutMask);

            foreach (var item in unmatchedEdges)
            {

                // A single cut edge that fails the edge test makes the whole answer false.
                if (!clay.Edges[item].Marked) return false;
            }

            // An empty cut set counts as false, not as vacuously true.
            return unmatchedEdges.Count > 0;
        }

        /// <summary>
        /// Given faces, count how many edges of the first face are contained in the edges of the other faces.
        /// </summary>
        static int CountSharedEdges(ClayKernel.Geometry.Clay clay, List<int> faceIndices)
        {
            var faceEdgeLists = new List<List<int>>();
            foreach (var item in faceIndices)
            {
                var faceEdges = new List<int>();
                for (int i = 0; i < clay.Faces[item].CurrentEdges; i++)
                {
                    faceEdges.Add(clay.Faces[item].Edges[i]);
                }
                faceEdgeLists.Add(faceEdges);
            }

            var sharedCount = 0;
            // Face 0 is compared only against the others, never against itself. An edge shared
            // with several later faces is counted once per face. Fewer than two faces gives 0.
            for (int i = 1; i < faceEdgeLists.Count; i++)
            {
                for (int j = 0; j < faceEdgeLists[0].Count; ++j)
                {
                    // List.Contains makes this linear per lookup, so the cost grows with the
                    // product of the edge counts.
                    if (faceEdgeLists[i].Contains(faceEdgeLists[0][j])) ++sharedCount;
                }
            }

            return sharedCount;
        }

        /// <summary>
        /// Divide edges into the possible "windows/holes" they may belong.
        /// Edges should be at all times contiguous, so if left border must be at first index of the returning list
        /// 
        /// Besides the window loops, returns all vertices that are part of the hole, the edges of the hole and
        /// finally a group of faces that are limited by the selected edges.
        /// </summary>
        static bool TryExtractRegion(ref ClayKernel.Geometry.Clay clay, List<int> seedEdges, RegionTopology.BoundaryState state
            , out List<List<int>> loops
            , out List<int> holeVertices
            , out List<int> holeEdges
            , out List<int> holeFaces
            )
        {
            var buffer = new FaceBuffer();

            holeVertices = new List<int>();
            holeEdges = new List<int>();
            holeFaces = new List<int>();
            buffer.Members = new List<int>();

            loops = new List<List<int>>();

            // check if the selection is one anexed entity
            if (seedEdges.Count == 0) return false;
            var isValid = true;
            // The first seed edge decides the mode. Two adjacent faces means inner edges,
            // otherwise border edges. All other seeds must match, or the loop below rejects the
            // selection.
            bool hasTwoFaces = clay.Edges[seedEdges[0]].FacesAdj == 2;

            // check if seed edges are from a surface window with external border
            // if not we need to revert the seed faces to rebild
            foreach (var edgeIdx in seedEdges)
            {
                if (hasTwoFaces)
                {
                    // In inner mode only a one-face edge breaks consistency. Edges with other face
                    // counts are let through.
                    if (clay.Edges[edgeIdx].FacesAdj != 1) continue;
                    isValid = false;
                    break;
                }

                if (clay.Edges[edgeIdx].FacesAdj == 2)
                {
                    isValid = false;
                    break;
                }
            }

            if (!isValid) return false;


            //    ORDER IS FALSE
            //  needs to flip the seed faces to reconstruct the solids because idx is not consistent.
            {
                if (!hasTwoFaces)
                {
                    var seedFaces = new List<int>();
                    foreach (int item in seedEdges)
                    {
                        // Only the first adjacent face of each seed edge is taken.
                        seedFaces.Add(clay.Edges[item].Faces[0]);
                    }

                    //here gotta revert the order of the  window
                    clay = RemoveFaces(clay, BitArrayHelpers.ToBitArray(seedFaces, clay.Faces.Length)).Clays[0];

                    // False here does not mean nothing happened, because clay has already been
                    // replaced through the ref parameter.
                    return false;
                }
            }


            // ORDER IS TRUE
            var openEnds = new Dictionary<int, List<int>>();

            // get all edges of separation
            var boundary = RegionTopology.ComputeBoundaryLoops(clay, seedEdges);

            // In Closed state every vertex of every boundary loop joins the hole. In other states
            // only the loop interiors always join, and the two endpoints are tested.
            if (state == RegionTopology.BoundaryState.Closed)
            {
                foreach (var item in boundary.OuterIndices)
                {
                    foreach (var vertexIndex in item)
                    {
                        holeVertices.Add(vertexIndex);
                    }
                }
            }
            else
            {
                foreach (var leaves in boundary.OuterIndices)
                {
                    {
                        //verify extrimities
                        int[] edgesLeaf = clay.Vertices[leaves[0]].Edges;
                        uint numLeaf = clay.Vertices[leaves[0]].CurrentEdges;
                        bool isClosed = true;

                        for (int i = 0; i < numLeaf; i++)
                        {
                            // Seed edges are skipped. The endpoint stays closed only if each of
                            // its other edges has exactly one adjacent face.
                            if (!seedEdges.Contains(edgesLeaf[i])) // if its not already a hole edge
                            {
                                if (clay.Edges[edgesLeaf[i]].FacesAdj != 1) isClosed = false;
                            }
                        }
                        if (isClosed) holeVertices.Add(leaves[0]);
                        else openEnds.Add(leaves[0], RegionTopology.GetUniqueAdjacentFaces(clay, leaves[0]));
                    }


                    // fill leaves
                    for (int i = 1; i < leaves.Count - 1; i++)
                    {
                        holeVertices.Add(leaves[i]);

                    }


                    //verify extrimities
                    {
                        int[] edgesLeaf = clay.Vertices[leaves[leaves.Count - 1]].Edges;
                        uint numLeaf = clay.Vertices[leaves[leaves.Count - 1]].CurrentEdges;
                        bool isClosed = true;

                        for (int i = 0; i < numLeaf; i++)
                        {
                            if (!seedEdges.Contains(edgesLeaf[i]))
                            {
                                if (clay.Edges[edgesLeaf[i]].FacesAdj != 1) isClosed = false;
                            }
                        }
                        if (isClosed) holeVertices.Add(leaves[leaves.Count - 1]);
                        else openEnds.Add(leaves[leaves.Count - 1], RegionTopology.GetUniqueAdjacentFaces(clay, leaves[leaves.Count - 1]));
                    }

                }
            }

            //Create windows and fill windows
            //for each padding window (for acending order)
            for (int i = 0; i < seedEdges.Count; i++)
            {
                // Each seed edge gets its own stamp, so IsLoopReversed sees only the faces of this
                // edge.
                var windowStamp = clay.NextVisitStamp();

                var edge = clay.Edges[seedEdges[i]];
                var windowFaces = new List<int>();

                //for ever face adjacent to the window_edge
                for (var ii = 0; ii < edge.FacesAdj; ii++)
                {
                    var faceIndex = edge.Faces[ii];
                    clay.Faces[faceIndex].Id = windowStamp;
                    windowFaces.Add(faceIndex);
                }

                // edges of the faces of the window
                var edges = new List<int>();
                foreach (var faceIndex in windowFaces)
                {
                    var faceEdges = clay.Faces[faceIndex].Edges;
                    for (int k = 0; k < clay.Faces[faceIndex].CurrentEdges; ++k) edges.Add(faceEdges[k]);
                }

                //edges of the window 
                edges.RemoveAll(seedEdges.Contains);

                var windowLoops = RegionTopology.ComputeBoundaryLoops(clay, edges);

                // Exactly one boundary loop per seed edge is required. Any other count aborts the
                // whole extraction.
                if (windowLoops.HasError || windowLoops.OuterIndices.Count != 1) { holeVertices.Clear(); return false; } // Nonsence
                var windowLoop = windowLoops.OuterIndices[0];

                //remove padding vertexes
                windowLoop.RemoveAll(holeVertices.Contains);
                if (IsLoopReversed(clay, windowLoop, windowStamp)) windowLoop.Reverse();

                loops.Add(windowLoop);
                buffer.Members.AddRange(windowFaces);
            }

            // For some corner cases. Exmple: divide cornes of a box
            foreach (var item in openEnds)
            {
                // Faces already taken by a window are dropped. A corner is handled only when
                // exactly one face remains.
                item.Value.RemoveAll(buffer.Matcher ?? (buffer.Matcher = new Predicate<int>(buffer.ContainsMember)));
                if (item.Value.Count == 1)
                {
                    var faceIndex = item.Value[0];
                    var cornerFace = clay.Faces[faceIndex];
                    if (cornerFace.CornerAnchor == Anchor.Maximum)
                    {
                        // The corner vertex becomes part of the hole. Its face's other vertices,
                        // minus hole vertices, form a new loop, and the vertex is taken out of
                        // every existing loop.
                        holeVertices.Add(item.Key); // add vertex as a windows
                        buffer.Members.Add(faceIndex); // face is part of the hole

                        var cornerLoop = new List<int>(cornerFace.Vertices); // render list of leavers as the rest of the face ignoring the window vertex
                        cornerLoop.RemoveAll(holeVertices.Contains);

                        foreach (var loop in loops) if (loop.Contains(item.Key))
                            {
                                loop.Remove(item.Key);
                            }


                        loops.Add(cornerLoop);
                    }
                }
            }



            // render dictionary for colinders edges to reconstruct window borders
            foreach (var item in holeVertices)
            {

                var edges = clay.Vertices[item].Edges;


                for (int i = 0; i < clay.Vertices[item].CurrentEdges; i++)
                {

                    // Every non-seed edge touching a hole vertex is removed with it. An edge
                    // between two hole vertices is listed twice.
                    if (seedEdges.Contains(edges[i])) continue;
                    holeEdges.Add(edges[i]);
                }
            }

            holeFaces = buffer.Members;
            // Seed edges are appended last, so the non-seed edges always come first in holeEdges.
            holeEdges.AddRange(seedEdges);
            return true;


        }

        internal static TripleResult RemoveFaces(ClayKernel.Geometry.Clay clay, BitArray faceMask)
        {
            List<int> holeEdges, holeVertices, holeFaces;

            if (ComputeFaceBoundary(clay, faceMask,
                 out holeVertices
                , out holeEdges
                , out holeFaces))
            {

                var removal = RemoveElements(clay, holeVertices, holeEdges, holeFaces);


                // The returned triples are the input mesh's indices, not those of the result mesh.
                return removal.HasError ? new TripleResult { ErrorMessage = StringTable.GetString(9850) } : new TripleResult {
                    Triples
                    = new Tuple<List<int>, List<int>, List<int>>(holeVertices, holeEdges, holeFaces),
                    Clays = removal.Clays
                };
            }
            return new TripleResult {
                ErrorMessage = StringTable.GetString(9889)
            };
        }

        internal static TripleResult RemoveFaces(ClayKernel.Geometry.Clay clay, List<int> faceIndices)
        {
            // Face indices must be below clay.Faces.Length.
            return RemoveFaces(clay, BitArrayHelpers.ToBitArray(faceIndices, clay.Faces.Length));
        }



        // separate a window
        // for padding : this becomes an input selection of edges, but we still need some information of the previous edges selections (their positions) to prepair selection to kernel
        static bool ComputeFaceBoundary(Clay clay, BitArray faceMask, out List<int> holeVertices, out List<int> holeEdges, out List<int> holeFaces)
        {

            holeVertices = new List<int>();
            holeEdges = new List<int>();
            holeFaces = new List<int>();


            // select edges
            var removedEdges = new BitArray(clay.Edges.Length);
            for (int i = 0; i < clay.Edges.Length; i++)
            {
                var edge = clay.Edges[i];
                if (!removedEdges[i])
                {
                    var Adj = edge.FacesAdj;
                    for (int j = 0; j < edge.FacesAdj; j++)
                    {
                        if (faceMask[edge.Faces[j]]) Adj -= 1;
                    }

                    // An edge is removed only when every adjacent face is in the mask. An edge
                    // with no faces also gives 0 and is removed.
                    if (Adj == 0)
                    {
                        holeEdges.Add(i); removedEdges[i] = true;
                    }
                }
            }



            // select vertexes
            for (int i = 0; i < clay.Vertices.Length; i++)
            {
                var vertex = clay.Vertices[i];

                var Adj = vertex.CurrentEdges;
                for (int j = 0; j < vertex.CurrentEdges; j++)
                {
                    if (removedEdges[vertex.Edges[j]]) Adj -= 1;
                }

                // A vertex is removed only when all its edges are removed. This includes a vertex
                // with no edges.
                if (Adj == 0) holeVertices.Add(i);
            }



            // select faces
            for (int i = 0; i < clay.Faces.Length; i++)
            {
                if (faceMask[i]) holeFaces.Add(i);
            }

            // An empty mask returns false, so the caller reports an error instead of removing
            // nothing.
            return holeFaces.Count > 0;
        }





        internal static TripleResult ExtractComponent(ClayKernel.Geometry.Clay clay, BitArray vertexMask)
        {
            return ExtractComponent(clay, BitArrayHelpers.ToIndexList(vertexMask));
        }

        internal static TripleResult ExtractComponent(ClayKernel.Geometry.Clay clay, List<int> vertexIndices)
        {

            List<int> adjacentEdges, adjacentFaces;

            if (!CollectAdjacentSets(clay, vertexIndices
                , out adjacentEdges
                , out adjacentFaces))
            {
                // On failure the untouched input mesh is returned together with the error.
                return new TripleResult { ErrorMessage = StringTable.GetString(9954), Clays = new ClayKernel.Geometry.Clay[] { clay } };
            }

            var removal = RemoveElements(clay, vertexIndices, adjacentEdges, adjacentFaces);

            return removal.HasError ? new TripleResult { ErrorMessage = StringTable.GetString(10021) } : new TripleResult {
                Clays = removal.Clays,
                Triples
                             = new Tuple<List<int>, List<int>, List<int>>(vertexIndices, adjacentEdges, adjacentFaces)
            };


        }



        // seperate a patch
        // we need input vertex selection, but we need still to know the edges that are USER selection and not by previous topology operations.
        static bool CollectAdjacentSets(Clay clay, List<int> vertexIndices, out List<int> adjacentEdges, out List<int> adjacentFaces)
        {
            adjacentEdges = new List<int>();
            adjacentFaces = new List<int>();


            // Exactly one vertex is accepted. An empty list, null or a multi-vertex selection
            // returns false.
            if (vertexIndices == null || vertexIndices.Count != 1) return false;

            var neighbourEdges = new HashSet<int>();
            var neighbourFaces = new HashSet<int>();



            foreach (var idx in vertexIndices)
            {
                var vertex = clay.Vertices[idx];


                for (int k = 0; k < vertex.CurrentEdges; k++)
                {
                    neighbourEdges.Add(vertex.Edges[k]);
                }

                // This iterates the whole edge set collected so far. With one vertex, that is just
                // its own edges.
                foreach (var edgeIndex in neighbourEdges)
                {
                    var edge = clay.Edges[edgeIndex];

                    for (int k = 0; k < edge.FacesAdj; k++)
                    {
                        neighbourFaces.Add(edge.Faces[k]);
                    }
                }


            }


            // HashSet removes duplicates, and the resulting order is not defined.
            adjacentEdges = neighbourEdges.ToList();
            adjacentFaces = neighbourFaces.ToList();

            return true;

        }



    }
}
