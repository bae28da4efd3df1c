/*
 * Computes and converts selections of vertices, edges and faces on a Clay mesh. Results come back
 * as a SelectionState that pairs an index list with a BitArray sized to the element count of the
 * kind it holds, and ToBitArray and ToIndexList convert between the two forms. Conversions between
 * selection modes pass through vertex indices: ResolveSelection turns object, face or edge
 * selections into vertices, ExpandToMode turns vertices back into edges or faces, and
 * ConvertSelection and ExpandByRule combine the two. Many methods take a fresh value from
 * clay.NextVisitStamp and write it into the Stamp of vertices, edges or faces to mark what one
 * pass has visited, so they change those stamps on the mesh. The coplanar tests read the tolerance
 * of the active Rhino document, and the ring and region walks cross the mesh by stepping through
 * quad faces and shared vertices.
 */
using ClayKernel.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ClayMeshing {
    /// <summary>
    /// Stateless helpers. Every method takes the Clay it works on as an argument and keeps nothing
    /// between calls apart from the stamps it writes into the mesh.
    /// </summary>
    internal static class BitArrayHelpers
    {
        /// <summary>
        /// An edge is on the rim of a face selection when exactly one of its adjacent faces is
        /// selected. For example, an edge between a selected face and an unselected one counts 1
        /// and is kept, while an edge between two selected faces counts 2 and is dropped. An open
        /// edge whose one face is selected also counts 1. A repeated index in edgeIndices is added
        /// to the list again, but it sets the same bit.
        /// </summary>
        internal static SelectionState GetBoundaryEdges(ClayKernel.Geometry.Clay clay, System.Collections.BitArray selectedFaces, System.Collections.Generic.List<int> edgeIndices)
        {
            // All three inputs are required; a null argument becomes an ArgumentException rather
            // than a NullReferenceException later in the loop.
            if (clay == null || selectedFaces == null || edgeIndices == null)
            {
                throw new System.ArgumentException(StringTable.GetString(4191));
            }

            System.Collections.Generic.List<int> boundaryList = new System.Collections.Generic.List<int>();
            System.Collections.BitArray boundaryBits = new System.Collections.BitArray(clay.Edges.Length);
            foreach (var index in edgeIndices)
            {
                Edge thisedge = clay.Edges[index];

                int isSelectedFacesAdj = 0;
                // Only the first FacesAdj entries of Faces are read, so the count of selected
                // neighbours ranges from 0 to FacesAdj.
                for (int j = 0; j < thisedge.FacesAdj; j++)
                {
                    int findex = thisedge.Faces[j];

                    if (selectedFaces[findex])
                    {
                        ++isSelectedFacesAdj;
                    }
                }

                if (isSelectedFacesAdj == 1)
                {
                    boundaryBits[index] = true;
                    boundaryList.Add(index);
                }
            }

            return new SelectionState(){Indices = boundaryList, Bits = boundaryBits};

        }

        /// <summary>
        /// GetVertexEdges returns the faces around the vertex, so the loop filters face indices. A
        /// face is kept when its bit in mask is set, which means mask must be indexable by face
        /// index. An error from GetVertexEdges is handed back unchanged.
        /// </summary>
        internal static SelectionState GetVertexEdgesWithin(ClayKernel.Geometry.Clay clay, int vertexIndex, System.Collections.BitArray mask)
        {
            SelectionState tuple1 = GetVertexEdges(clay, vertexIndex);
            if (tuple1.HasError)
            {
                return tuple1;
            }

            // CurrentEdges * 2 is only an initial capacity for the list; the list still grows if
            // more faces pass the mask.
            var coutput = new List<int>(System.Convert.ToInt32(clay.Vertices[vertexIndex].CurrentEdges * 2));
            BitArray outB = new BitArray(clay.Faces.Length);

            for (int i = 0; i < tuple1.Indices.Count; ++i)
            {
                if (mask[tuple1.Indices[i]])
                {
                    coutput.Add(tuple1.Indices[i]);
                    outB[tuple1.Indices[i]] = true;
                }
            }

            return new SelectionState(){Indices =  coutput, Bits = outB};
        }

        /// <summary>
        /// Gathers the vertex's edges into a list and bit pair, then hands them to GetFacesOfEdges.
        /// The state returned therefore holds the faces adjacent to those edges, with face-sized
        /// bits, and not the edges themselves; GetVertexEdgeSet is the variant that returns the
        /// edges.
        /// </summary>
        internal static SelectionState GetVertexEdges(ClayKernel.Geometry.Clay clay, int vertexIndex)
        {
            ClayKernel.Geometry.Vertex vertex = clay.Vertices[vertexIndex];

            List<int> tupleOneOut = new List<int>();
            BitArray tupleTwoOut = new BitArray(clay.Edges.Length);

            // CurrentEdges bounds how many entries of vertex.Edges are read.
            for (int i = 0; i < vertex.CurrentEdges; ++i)
            {
                tupleOneOut.Add(vertex.Edges[i]);
                tupleTwoOut[vertex.Edges[i]] = true;
            }

            return GetFacesOfEdges(clay, new System.Tuple<List<int>, BitArray>(tupleOneOut, tupleTwoOut));
        }

        /// <summary>
        /// Takes the union of the faces adjacent to every listed edge. The bit array removes
        /// repeats, so a face shared by two edges appears once, and because Indices is rebuilt by
        /// ToIndexList it comes out in ascending order. For example, edges with faces {2,5} and
        /// {5,9} give [2,5,9]. Only Item1 of the tuple is read.
        /// </summary>
        internal static SelectionState GetFacesOfEdges(ClayKernel.Geometry.Clay clay, System.Tuple<List<int>, BitArray> selection)
        {
            BitArray bitOutput = new BitArray(clay.Faces.Length, false);
            for (int i = 0; i < selection.Item1.Count; ++i)
            {
                int eindex = selection.Item1[i];

                for (int j = 0; j < clay.Edges[eindex].FacesAdj; ++j)
                {
                    bitOutput[clay.Edges[eindex].Faces[j]] = true;
                }
            }

            return new SelectionState() { Bits = bitOutput, Indices = ToIndexList(bitOutput)};
        }

        /// <summary>
        /// Works like GetFacesOfEdges, but a face is kept only when its bit in faceMask is set.
        /// faceMask must cover every face index that the listed edges touch, and the result is
        /// again in ascending face order.
        /// </summary>
        internal static SelectionState GetFacesOfEdgesMasked(ClayKernel.Geometry.Clay clay, System.Tuple<List<int>, BitArray> selection, BitArray faceMask)
        {
            BitArray bitOutput = new BitArray(clay.Faces.Length, false);
            for (int i = 0; i < selection.Item1.Count; ++i)
            {
                int eindex = selection.Item1[i];
                Edge thisEdge = clay.Edges[eindex];

                for (int j = 0; j < thisEdge.FacesAdj; ++j)
                {
                    int fIndex = thisEdge.Faces[j];
                    if (faceMask[fIndex])
                    {
                        bitOutput[thisEdge.Faces[j]] = true;
                    }
                }
            }
            return new SelectionState() { Bits = bitOutput, Indices = ToIndexList(bitOutput) };
        }

        /// <summary>
        /// Returns the vertex's edges in the order the vertex stores them, with an edge-sized bit
        /// array, and without turning them into faces.
        /// </summary>
        internal static SelectionState GetVertexEdgeSet(ClayKernel.Geometry.Clay clay, int vertexIndex)
        {
            ClayKernel.Geometry.Vertex vertex = clay.Vertices[vertexIndex];

            var thisbits = new BitArray(clay.Edges.Length);
            var thislist = new List<int>();
            for (int i = 0; i < vertex.CurrentEdges; ++i)
            {
                int cEdge = vertex.Edges[i];
                thisbits[cEdge] = true;
                thislist.Add(cEdge);
            }

            return new SelectionState() { Bits = thisbits, Indices = thislist };
        }

        /// <summary>
        /// Picks the coplanar grower by mode: Edge goes to ExpandCoplanarEdges and Face goes to
        /// SelectCoplanarFaces. Every other mode, Vertex and Object included, goes to
        /// ExpandCoplanarVertices. Each grower seeds only from the first entry of selection.Item1,
        /// so an empty list makes List's indexer throw.
        /// </summary>
        internal static SelectionState ExpandSelection(ClayKernel.Geometry.Clay clay, System.Tuple<List<int>, BitArray> selection, ClayKernel.SelectionMode mode)
        {
            if (mode == ClayKernel.SelectionMode.Edge)
            {
                return ExpandCoplanarEdges(clay, selection);
            }

            if (mode == ClayKernel.SelectionMode.Face)
            {
                return SelectCoplanarFaces(clay, selection.Item1);
            }
            else
            {
                return ExpandCoplanarVertices(clay, selection);
            }
        }

        /// <summary>
        /// Grows from the first selected edge. Each face adjacent to that edge seeds one coplanar
        /// search, and the edges of all faces found are merged into one edge-sized bit array. A
        /// face whose normal is already in normalset is skipped, so each normal found around the
        /// edge is searched once. The normals are compared for exact equality.
        /// </summary>
        private static SelectionState ExpandCoplanarEdges(ClayKernel.Geometry.Clay clay, System.Tuple<List<int>, BitArray> selection)
        {
            BitArray outB = new BitArray(clay.Edges.Length);
            int firstIndex = selection.Item1[0];
            List<Rhino.Geometry.Vector3d> normalset = new List<Rhino.Geometry.Vector3d>();

            for (int i = 0; i < clay.Edges[firstIndex].FacesAdj; ++i)
            {
                // A new stamp is drawn before each normal query, so every query gets its own stamp
                // value.
                uint stamp = clay.NextVisitStamp();
                int cIndex0 = clay.Edges[firstIndex].Faces[i];
                Rhino.Geometry.Vector3f facenormal = clay.GetFaceNormal(cIndex0, stamp, false);
                if (normalset.Contains(facenormal))
                {
                    continue;
                }

                normalset.Add(facenormal);
                // MarkCoplanarEdges reads only Item1 of the tuple, which holds the single seed
                // face; outB is passed so that each seed's edges add to the same result.
                MarkCoplanarEdges(clay, new System.Tuple<List<int>, BitArray>(new List<int>() { cIndex0 }, new BitArray(clay.Faces.Length)), ref outB);
            }

            return new SelectionState(){Indices = ToIndexList(outB), Bits = outB};
        }

        /// <summary>
        /// Sets the bits of every edge of every face that SelectCoplanarFaces finds for the seed.
        /// Bits are only ever set, never cleared, so repeated calls on one output array build a
        /// union.
        /// </summary>
        private static void MarkCoplanarEdges(ClayKernel.Geometry.Clay clay, System.Tuple<List<int>, BitArray> selection, ref BitArray output)
        {
            SelectionState coplanar = SelectCoplanarFaces(clay, selection.Item1);
            foreach (var index in coplanar.Indices)
            {
                Face face = clay.Faces[index];

                for (int j = 0; j < face.CurrentEdges; ++j)
                {
                    int edgeIndex = face.Edges[j];
                    output[edgeIndex] = true;
                }
            }
        }

        /// <summary>
        /// The first selected index is passed to CollectUniqueVertexFaces, and each index it
        /// returns is then used as a face index both for the normal query and as a coplanar seed.
        /// Seeds whose normal was already seen are skipped. The vertices of all coplanar faces are
        /// set in one vertex-sized bit array.
        /// </summary>
        private static SelectionState ExpandCoplanarVertices(ClayKernel.Geometry.Clay clay, System.Tuple<List<int>, BitArray> selection)
        {
            BitArray bitOutput = new BitArray(clay.Vertices.Length);
            int ind_bitOutput = selection.Item1[0];
            List<int> firstsistervertices = clay.CollectUniqueVertexFaces(ind_bitOutput);

            List<Rhino.Geometry.Vector3d> normalset = new List<Rhino.Geometry.Vector3d>();

            foreach (var vIndex in firstsistervertices)
            {
                uint stamp = clay.NextVisitStamp();
                Rhino.Geometry.Vector3f facenormal = clay.GetFaceNormal(vIndex, stamp, false);
                if (normalset.Contains(facenormal))
                {
                    continue;
                }

                normalset.Add(facenormal);
                MarkCoplanarVertices(clay, new Tuple<List<int>, BitArray>(new List<int>() { vIndex }, new BitArray(clay.Faces.Length)), ref bitOutput);

            }

            return new SelectionState(){Indices = ToIndexList(bitOutput), Bits = bitOutput};
        }

        /// <summary>
        /// Marks every vertex of each coplanar face. The whole Vertices array of a face is iterated
        /// here, whereas edges elsewhere are bounded by CurrentEdges.
        /// </summary>
        private static void MarkCoplanarVertices(ClayKernel.Geometry.Clay clay, System.Tuple<List<int>, BitArray> selection, ref BitArray output)
        {
            foreach (var index in SelectCoplanarFaces(clay, selection.Item1).Indices)
            {
                Face face = clay.Faces[index];
                foreach (var vindex in face.Vertices)
                {
                    output[vindex] = true;
                }
            }
        }

        /// <summary>
        /// Only selection[0] seeds the search. A plane is built through the seed face's first
        /// vertex with the seed's normal, and every face in the mesh is tested, whether or not it
        /// is connected to the seed. A face passes when its normal differs from the seed's by at
        /// most ModelAbsoluteTolerance and each of its vertices lies within that tolerance of the
        /// plane. For example, with tolerance 0.01 and a seed on z=0 with normal (0,0,1), a face at
        /// z=0.005 passes, one at z=0.5 fails, and a flipped normal (0,0,-1) fails because the
        /// difference has length 2.
        /// </summary>
        private static SelectionState SelectCoplanarFaces(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> selection)
        {
            BitArray outBits = new BitArray(clay.Faces.Length);
            int firstIndex = selection[0];
            // One stamp serves the seed's normal query and every face queried in the loop below.
            uint stamp = clay.NextVisitStamp();
            Rhino.Geometry.Vector3d firstnormal = new Rhino.Geometry.Vector3d(clay.GetFaceNormal(firstIndex, stamp, false));
            Rhino.Geometry.Plane informationalPlane = new Rhino.Geometry.Plane((Rhino.Geometry.Point3d) clay.Vertices[clay.Faces[firstIndex].Vertices[0]].Location, firstnormal);

            // Scans all faces, so the cost grows with the face count and faces in separate parts
            // of the mesh on the same plane are included.
            for (int i = 0; i < clay.Faces.Length; ++i)
            {
                Rhino.Geometry.Vector3d thisnormal = new Rhino.Geometry.Vector3d(clay.GetFaceNormal(i, stamp, false));
                Rhino.Geometry.Vector3d dif = firstnormal - thisnormal;

                // The normal test uses the length of the difference vector, so it compares both
                // direction and magnitude against the tolerance.
                if (!(dif.Length > Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
                {
                    bool allOnPlane = true;
                    foreach (var vindex in clay.Faces[i].Vertices)
                    {
                        double u, v;
                        Rhino.Geometry.Point3f ptf = clay.Vertices[vindex].Location;
                        // ClosestParameter followed by PointAt gives the projection of the vertex
                        // onto the plane, and the distance to that projection is the vertex's
                        // offset from the plane.
                        informationalPlane.ClosestParameter((Rhino.Geometry.Point3d) ptf, out u, out v);
                        Rhino.Geometry.Point3d planePoint = informationalPlane.PointAt(u, v);

                        if (!(((Rhino.Geometry.Point3d) ptf - planePoint).Length <= Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
                        {
                            allOnPlane = false;
                            break;
                        }
                    }

                    // A single vertex off the plane breaks out of the inner loop and rejects the
                    // face.
                    if (allOnPlane)
                    {
                        outBits[i] = true;
                    }
                }
            }

            return new SelectionState(){Indices = ToIndexList(outBits), Bits = outBits};
        }

        /// <summary>
        /// Sets every bit for the mode's element count and lists 0 to n-1. Object mode therefore
        /// gives one bit and the list [0].
        /// </summary>
        internal static SelectionState SelectAll(ClayKernel.Geometry.Clay clay, ClayKernel.SelectionMode mode)
        {
            BitArray outB = null;
            List<int> outSet = null;

            outB = new BitArray(GetSelectionCount(clay, mode), true);

            outSet = ToIndexList(outB);

            return new SelectionState(){Bits = outB, Indices = outSet};
        }

        internal static bool IsFullSelection(ClayKernel.Geometry.Clay clay, ClayKernel.SelectionMode mode, System.Collections.Generic.List<int> selection)
        {
            // Only the counts are compared; which indices the list holds is not examined.
            return GetSelectionCount(clay, mode) == selection.Count;
        }

        /// <summary>
        /// BitArray.Not inverts the array in place and returns that same instance, so the caller's
        /// array is flipped as well as being returned in Bits.
        /// </summary>
        internal static SelectionState InvertSelection(System.Collections.BitArray selection)
        {
            System.Collections.BitArray output = selection.Not();
            System.Collections.Generic.List<int> outSet = ToIndexList(output);

            return new SelectionState(){Bits = output, Indices = outSet};
        }

        /// <summary>
        /// Turns a selection of the given mode into vertex indices. A null list gives an error
        /// state, and an empty list gives an empty vertex-sized state with no error. Vertex mode
        /// passes the caller's own list through with bits built from it, and any mode not handled
        /// in the switch gives an error.
        /// </summary>
        internal static SelectionState ResolveSelection(ClayKernel.Geometry.Clay clay, ClayKernel.SelectionMode mode, System.Collections.Generic.List<int> indices)
        {
            if (indices == null)
            {
                return new SelectionState() { ErrorMessage = StringTable.GetString(4250) };
            }

            if (indices.Count == 0)
            {
                // The list is empty; the vertex count is used only as its capacity.
                return new SelectionState(){Indices = new List<int>(clay.Vertices.Length), Bits = new BitArray(clay.Vertices.Length)};
            }

            switch (mode)
            {
                // In Object mode any non-empty list stands for the whole object, so every vertex
                // is selected.
                case ClayKernel.SelectionMode.Object: return ObjectToVertices(clay, indices);
                case ClayKernel.SelectionMode.Face: return FacesToVertices(clay, indices);
                case ClayKernel.SelectionMode.Edge: return EdgesToVertices(clay, indices);
                // No conversion is done: the same list instance is returned as Indices, and
                // ToBitArray throws ArgumentException when an index is outside the vertex range.
                case ClayKernel.SelectionMode.Vertex: return new SelectionState(){Indices = indices, Bits = ToBitArray(indices, clay.Vertices.Length)};
                default: return new SelectionState() { ErrorMessage = StringTable.GetString(4361) };
            }
        }


        /// <summary>
        /// Turns vertex indices into the target mode. With includePartial false, an edge or face is
        /// taken only when all of its vertices were given; with it true, touching any one vertex is
        /// enough. A null or empty input returns an error together with an empty list and bits
        /// sized for the target mode, so callers that read Bits still get an array of the right
        /// length.
        /// </summary>
        internal static SelectionState ExpandToMode(ClayKernel.Geometry.Clay clay, ClayKernel.SelectionMode mode, System.Collections.Generic.List<int> vertexIndices, bool includePartial = false)
        {
            if (vertexIndices == null || vertexIndices.Count <= 0)
            {
                return new SelectionState(){ErrorMessage = StringTable.GetString(4486), Indices = new List<int>(), Bits = new BitArray(GetSelectionCount(clay, mode))};
            }

            switch (mode)
            {
                // In Object mode any vertex selects the single object element 0, with a one-bit
                // array.
                case ClayKernel.SelectionMode.Object: var objectIndices = new List<int>(1) { 0 };
                    return new SelectionState(){Bits = ToBitArray(objectIndices, 1), Indices = objectIndices};

                case ClayKernel.SelectionMode.Face: return VerticesToFaces(clay, vertexIndices, includePartial);

                case ClayKernel.SelectionMode.Edge: return VerticesToEdges(clay, vertexIndices, includePartial);

                case ClayKernel.SelectionMode.Vertex: return new SelectionState(){Indices = vertexIndices, Bits = ToBitArray(vertexIndices, clay.Vertices.Length)};

                default:
                    return new SelectionState() { ErrorMessage = StringTable.GetString(4607) };
            }
        }

        /// <summary>
        /// Collects the edges of the listed faces in first-seen order, and the bits stop an edge
        /// shared by two faces from being listed twice. For example, faces with edges [1,2,3,4] and
        /// [3,5,6,7] give [1,2,3,4,5,6,7].
        /// </summary>
        internal static SelectionState GetEdgesOfFaces(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> faceIndices)
        {
            System.Collections.Generic.List<int> faverage = new System.Collections.Generic.List<int>();
            System.Collections.BitArray outputUnique = new System.Collections.BitArray(clay.Edges.Length);

            foreach (var index in faceIndices)
            {
                Face thisface = clay.Faces[index];

                for (int i = 0; i < thisface.CurrentEdges; ++i)
                {
                    var thisedgeind = thisface.Edges[i];

                    if (outputUnique[thisedgeind])
                    {
                        continue;
                    }

                    faverage.Add(thisedgeind);
                    outputUnique[thisedgeind] = true;
                }
            }

            return new SelectionState(){Indices = faverage, Bits = outputUnique};
        }

        /// <summary>
        /// The same mode passes through with rebuilt bits, a Vertex source goes straight to
        /// ExpandToMode, and Face to Edge is converted directly. Every other pair is resolved to
        /// vertices and then expanded. For example, Edge to Face takes the endpoints of the edges
        /// and then keeps the faces whose vertices were all reached, unless includePartial is set.
        /// </summary>
        internal static SelectionState ConvertSelection(ClayKernel.Geometry.Clay clay, ClayKernel.SelectionMode fromMode, ClayKernel.SelectionMode toMode, System.Collections.Generic.List<int> selection, bool includePartial = false)
        {
            if (fromMode == toMode)
            {
                return new SelectionState(){Indices = selection, Bits = ToBitArray(selection, GetSelectionCount(clay, fromMode))};
            }

            if (fromMode == ClayKernel.SelectionMode.Vertex)
            {
                return ExpandToMode(clay, toMode, selection, includePartial);
            }

            // Face to Edge takes every edge of the faces directly, so includePartial has no effect
            // on this path.
            if (fromMode == ClayKernel.SelectionMode.Face && toMode == ClayKernel.SelectionMode.Edge)
            {
                return FacesToEdges(clay, selection);
            }

            SelectionState resolved = ResolveSelection(clay, fromMode, selection);
            if (resolved.HasError)
            {
                return resolved;
            }

            // Resolving to vertices already produced a Vertex result, so only the other target
            // modes need the second step.
            if (toMode != ClayKernel.SelectionMode.Vertex)
            {
                return ExpandToMode(clay, toMode, resolved.Indices, includePartial);
            }

            return resolved;
        }

        /// <summary>
        /// Tests every edge index in turn, so the filter always receives edge indices, and matches
        /// come back in ascending order with edge-sized bits.
        /// </summary>
        internal static SelectionState SelectWhere(ClayKernel.Geometry.Clay clay, System.Func<ClayKernel.Geometry.Clay, int, bool> filter)
        {
            List<int> outputSet = new List<int>(0);

            BitArray visited = new BitArray(clay.Edges.Length);

            for (int i = 0; i < clay.Edges.Length; ++i)
            {
                if (filter(clay, i))
                {
                    outputSet.Add(i);
                    visited[i] = true;
                }
            }

            return new SelectionState(){Indices = outputSet, Bits = visited};
        }

        /// <summary>
        /// Seeds are the selected elements that pass the filter. Each seed grows through shared
        /// vertices into all connected edges that pass the filter, and the visited bits are shared
        /// so that each edge is output once. A seed already reached from an earlier seed is
        /// skipped. When no selected element passes, the whole mesh is searched with SelectWhere.
        /// </summary>
        internal static SelectionState SelectWhereConnected(ClayKernel.Geometry.Clay clay, System.Func<ClayKernel.Geometry.Clay, int, bool> filter, System.Collections.Generic.List<int> selection)
        {
            List<int> filteredIndices = selection.Where(elementIndex => filter(clay, elementIndex)).ToList();
            if (!filteredIndices.Any())
            {
                return SelectWhere(clay, filter);
            }

            BitArray visited = new BitArray(clay.Edges.Length);
            List<int> outputSet = new List<int>(clay.Edges.Length);

            foreach (var index in filteredIndices)
            {
                if (visited[index])
                {
                    continue;
                }

                outputSet.AddRange(CollectConnected(clay, filter, ref visited, index));
            }

            return new SelectionState(){Indices = outputSet, Bits = visited};
        }

        /// <summary>
        /// Turns a chain of edges, listed in chain order, into the ordered sequence of vertices
        /// along it. For example, edges (1,2), (2,3), (3,4) give [1,2,3,4]: the first step takes 1
        /// and 2 from the first two edges, and each later edge adds the end not equal to the last
        /// vertex. A closed loop ends on its start vertex again. An empty list returns an empty
        /// result with no error.
        /// </summary>
        internal static SelectionState GetOrderedEdgeLoop(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> edgeLoop)
        {
            List<int> outputSet = new List<int>();

            foreach (var index in edgeLoop)
            {
                // The first iteration handles edgeLoop[0] through TryGetLoopStart, which orients
                // it against edgeLoop[1]. Fewer than two edges, or first two edges that share no
                // vertex, give an error with an empty list.
                if (outputSet.Count == 0)
                {
                    if (TryGetLoopStart(clay, edgeLoop, out int r0, out int r1))
                    {
                        outputSet.Add(r0);
                        outputSet.Add(r1);
                        continue;
                    }
                    else
                    {
                        return new SelectionState() { ErrorMessage = StringTable.GetString(4716), Indices = outputSet };
                    }
                }

                int currenti = clay.Edges[index].I;
                int currentj = clay.Edges[index].J;
                int last = outputSet[outputSet.Count - 1];

                if (currenti == last)
                {
                    outputSet.Add(currentj);
                }
                else if (currentj == last)
                {
                    outputSet.Add(currenti);
                }
                else
                {
                    // An edge that does not touch the current end of the chain stops the walk,
                    // returning an error along with the vertices ordered so far.
                    return new SelectionState() { ErrorMessage = StringTable.GetString(4813), Indices = outputSet };
                }
            }

            return new SelectionState(){Indices = outputSet, Bits = ToBitArray(outputSet, clay.Vertices.Length)};
        }

        /// <summary>
        /// Has the shape of the filter delegate taken by SelectWhere and SelectWhereConnected: an
        /// edge with exactly one adjacent face passes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal static bool IsBoundaryEdge(ClayKernel.Geometry.Clay clay, int edgeIndex)
        {
            return clay.Edges[edgeIndex].FacesAdj == 1;
        }

        /// <summary>
        /// Reads the edge's Marked flag; it has the same filter shape as IsBoundaryEdge.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal static bool IsMarked(ClayKernel.Geometry.Clay clay, int edgeIndex)
        {
            return clay.Edges[edgeIndex].Marked;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal static bool IsNotMarked(ClayKernel.Geometry.Clay clay, int edgeIndex)
        {
            bool marked = IsMarked(clay, edgeIndex);
            return !marked;
        }

        /// <summary>
        /// Collects the endpoints of the listed edges in first-seen order. A vertex is taken only
        /// while its Stamp is below the fresh stamp and is then stamped, so each endpoint shared by
        /// several edges is added once. This relies on NextVisitStamp returning a value above any
        /// stamp already on the vertices.
        /// </summary>
        private static SelectionState EdgesToVertices(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> indices)
        {
            BitArray bitOutput = new BitArray(clay.Vertices.Length);
            List<int> outputSet = new List<int>(indices.Count * 2);
            uint stamp = clay.NextVisitStamp();

            foreach (var ei in indices)
            {
                int i_index = clay.Edges[ei].I;
                int j_index = clay.Edges[ei].J;

                if (clay.Vertices[i_index].Stamp < stamp)
                {
                    clay.Vertices[i_index].Stamp = stamp;
                    outputSet.Add(i_index);
                    bitOutput[i_index] = true;
                }

                if (clay.Vertices[j_index].Stamp < stamp)
                {
                    clay.Vertices[j_index].Stamp = stamp;
                    outputSet.Add(j_index);
                    bitOutput[j_index] = true;
                }
            }

            return new SelectionState(){Indices = outputSet, Bits = bitOutput};
        }

        /// <summary>
        /// Collects the vertices of the listed faces in first-seen order, with vertex stamps
        /// preventing repeats. The capacity assumes about four vertices per face, but the list
        /// grows if faces have more.
        /// </summary>
        private static SelectionState FacesToVertices(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> indices)
        {
            BitArray bitOutput = new BitArray(clay.Vertices.Length);
            List<int> outputSet = new List<int>(indices.Count * 4);
            uint stamp = clay.NextVisitStamp();

            foreach (var i in indices) // selected Face
            {
                if (i < clay.Faces.Length)
                {
                    foreach (var vIndex in clay.Faces[i].Vertices)
                    {
                        if (clay.Vertices[vIndex].Stamp < stamp)
                        {
                            clay.Vertices[vIndex].Stamp = stamp;
                            bitOutput[vIndex] = true;
                            outputSet.Add(vIndex);
                        }
                    }
                } 
                // indices beyond the face count are skipped
            }

            return new SelectionState(){Indices = outputSet, Bits = bitOutput};
        }

        /// <summary>
        /// Any non-empty list selects every vertex from 0 to Vertices.Length - 1; the values in the
        /// list are not read.
        /// </summary>
        private static SelectionState ObjectToVertices(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> indices)
        {
            if (indices.Count == 0)
            {
                return new SelectionState() { ErrorMessage = StringTable.GetString(4902) };
            }

            BitArray bitOutput = new BitArray(clay.Vertices.Length);
            List<int> outputSet = new List<int>(clay.Vertices.Length);

            for (int i = 0; i < clay.Vertices.Length; ++i)
            {
                outputSet.Add(i);
                bitOutput[i] = true;
            }


            return new SelectionState(){Bits = bitOutput, Indices = outputSet};
        }

        /// <summary>
        /// Counts, per edge, how many distinct selected vertices have reached it. An edge is taken
        /// on its second touch, which happens once both endpoints are selected. For example, with
        /// vertices 1 and 2 selected, edge (1,2) counts 1 and is skipped, then counts 2 and is
        /// taken, while edge (2,3) stops at 1. Repeated input vertices are skipped through their
        /// stamp, so one vertex cannot count twice.
        /// </summary>
        private static SelectionState VerticesToEdges(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> vertexIndices, bool includePartial)
        {
            BitArray bitOutput = new BitArray(clay.Edges.Length);
            List<int> outputSet = new List<int>();
            uint stamp = clay.NextVisitStamp();

            // unless partial edges are wanted, an edge is taken only
            // once both of its vertices are in the selection

            int[] needsHalfAbove = new int[clay.Edges.Length];
            foreach (var ei in vertexIndices) // selected vertex
            {
                if (clay.Vertices[ei].Stamp < stamp)
                {
                    clay.Vertices[ei].Stamp = stamp;

                    int[] thisvsEdges = clay.Vertices[ei].Edges;
                    for (int j = 0; j < clay.Vertices[ei].CurrentEdges; ++j)
                    {
                        // An edge that has already been taken carries the stamp and is not counted
                        // or added again.
                        if (clay.Edges[thisvsEdges[j]].Stamp < stamp)
                        {
                            // With includePartial set, the counter is never incremented and the
                            // first touch takes the edge.
                            if (!includePartial && ++needsHalfAbove[thisvsEdges[j]] < 2)
                            {
                                continue;
                            }

                            clay.Edges[thisvsEdges[j]].Stamp = stamp;
                            outputSet.Add(thisvsEdges[j]);
                            bitOutput[thisvsEdges[j]] = true;
                        }
                    }
                }
            }

            return new SelectionState(){Bits = bitOutput, Indices = outputSet};
        }

        /// <summary>
        /// Counts, per face, each time a selected vertex reaches it through one of the vertex's
        /// edges. A corner of a face reaches it through both face edges meeting at that corner, so
        /// a face whose corners are all selected reaches Vertices.Length * 2. For example, a quad
        /// is taken on its eighth increment, four corners times two edges. With includePartial, the
        /// first touch takes the face.
        /// </summary>
        private static SelectionState VerticesToFaces(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> vertexIndices, bool includePartial)
        {
            BitArray bitOutput = new BitArray(clay.Faces.Length);
            List<int> outputSet = new List<int>(clay.Faces.Length);
            uint stamp = clay.NextVisitStamp();

            // unless partial faces are wanted, a face is taken only
            // once all of its vertices are in the selection

            int[] needsHalfAbove = new int[clay.Faces.Length];
            foreach (var ei in vertexIndices) // selected vertex
            {
                // Repeated vertices in the input are skipped through the vertex stamp, so they
                // cannot inflate a face's count.
                if (clay.Vertices[ei].Stamp < stamp)
                {
                    clay.Vertices[ei].Stamp = stamp;

                    int[] thisvsEdges = clay.Vertices[ei].Edges;
                    for (int j = 0; j < clay.Vertices[ei].CurrentEdges; ++j)
                    {
                        // from the vertex in the selection
                        // get the edges and for each edge
                        // get its faces - and count them
                        int curedgeind = thisvsEdges[j];

                        int[] thisefs = clay.Edges[curedgeind].Faces;
                        int thisefsindex = 0;
                        while (thisefsindex < clay.Edges[curedgeind].FacesAdj)
                        {
                            int curef = thisefs[thisefsindex];

                            // Once a face has been taken its bit stops further counting; the test
                            // uses the exact target with !=, so a face is taken only at the moment
                            // its count reaches that target.
                            if (!bitOutput[curef])
                            {
                                if (!includePartial && ++needsHalfAbove[curef] !=
                                    clay.Faces[curef].Vertices.Length * 2)
                                {
                                    // not yet reached by all of its vertices
                                }
                                else
                                {
                                    // The face is stamped here, but whether a face was already
                                    // taken is decided by bitOutput.
                                    clay.Faces[curef].Stamp = stamp;

                                    outputSet.Add(curef);
                                    bitOutput[curef] = true;
                                }
                            }
                            ++thisefsindex;
                        }
                    }
                }
            }
            return new SelectionState(){Indices = outputSet, Bits = bitOutput};
        }

        /// <summary>
        /// The HashSet removes edges shared between faces. The list is built from the set's
        /// enumeration, so its order is not guaranteed to be sorted or first-seen, while the bits
        /// are rebuilt from that list.
        /// </summary>
        private static SelectionState FacesToEdges(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> faceIndices)
        {
            HashSet<int> edgeSet = new HashSet<int>();
            foreach (var index in faceIndices)
            {
                Face thisface = clay.Faces[index];

                for (int i = 0; i < thisface.CurrentEdges; ++i)
                {
                    edgeSet.Add(thisface.Edges[i]);
                }
            }

            var edges = edgeSet.ToList();
            return new SelectionState(){Indices = edges, Bits = ToBitArray(edges, clay.Edges.Length)};
        }

        /// <summary>
        /// Orients the first edge so that its second vertex is the one shared with the next edge.
        /// For example, a=(5,8) and b=(8,9) share 8 through a.J, giving first=5 and second=8; if
        /// a.I were the shared vertex, the pair would be flipped. Both outputs are -1 when it
        /// fails.
        /// </summary>
        private static bool TryGetLoopStart(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> edgeLoop, out int first, out int second)
        {
            first = second = -1;

            if (edgeLoop.Count < 2)
            {
                return false;
            }

            {
                var aEdge = clay.Edges[edgeLoop[0]];
                var bEdge = clay.Edges[edgeLoop[1]];

                if (aEdge.I == bEdge.I || aEdge.I == bEdge.J)
                {
                    first = aEdge.J;
                    second = aEdge.I;
                    return true;
                }

                if (aEdge.J == bEdge.I || aEdge.J == bEdge.J)
                {
                    first = aEdge.I;
                    second = aEdge.J;
                    return true;
                }

                return false;
            }

        }

        /// <summary>
        /// Depth-first search from edgeIndex over the edges incident to its two endpoints,
        /// recursing into every unvisited neighbour that passes the filter. The start edge is added
        /// without being filtered. A neighbour's visited bit is set before the recursive call, so
        /// the call's own start check does not add it a second time. The recursion depth grows with
        /// the length of a connected chain of passing edges.
        /// </summary>
        private static System.Collections.Generic.List<int> CollectConnected(ClayKernel.Geometry.Clay clay, System.Func<ClayKernel.Geometry.Clay, int, bool> filter, ref System.Collections.BitArray visited, int edgeIndex)
        {
            List<int> output = new List<int>();

            if (!visited[edgeIndex])
            {
                visited[edgeIndex] = true;
                output.Add(edgeIndex);
            }

            for (int i = 0; i < clay.Vertices[clay.Edges[edgeIndex].I].CurrentEdges; ++i)
            {
                int nexte = clay.Vertices[clay.Edges[edgeIndex].I].Edges[i];

                if (visited[nexte])
                {
                    continue;
                }

                if (filter(clay, nexte))
                {
                    output.Add(nexte);
                    visited[nexte] = true;
                    output.AddRange(CollectConnected(clay, filter, ref visited, nexte));
                }
            }

            for (int i = 0; i < clay.Vertices[clay.Edges[edgeIndex].J].CurrentEdges; ++i)
            {
                int nexte = clay.Vertices[clay.Edges[edgeIndex].J].Edges[i];

                if (visited[nexte])
                {
                    continue;
                }

                if (filter(clay, nexte))
                {
                    output.Add(nexte);
                    visited[nexte] = true;
                    output.AddRange(CollectConnected(clay, filter, ref visited, nexte));
                }
            }

            return output;
        }

        /// <summary>
        /// Walks outward from each seed edge along single paths. AddToRegion stamps an edge and its
        /// faces, and GetNextRegionEdges continues from an endpoint only where exactly one unused
        /// edge avoids every face stamped so far in this walk. On a quad grid this follows an edge
        /// loop straight through valence-4 vertices and stops at branches or boundaries. The
        /// caller's list is extended in place and returned as Indices.
        /// </summary>
        internal static SelectionState FloodFillRegion(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> selection)
        {
            // Built from the list, so seeds are popped in reverse list order.
            System.Collections.Generic.Stack<int> pendingEdges = new System.Collections.Generic.Stack<int>(selection);
            System.Collections.BitArray visitedEdges = new System.Collections.BitArray(clay.Edges.Length);

            while (pendingEdges.Count > 0)
            {
                // Each seed gets its own stamp, so faces stamped during one walk do not block the
                // next.
                System.UInt32 stamp = clay.NextVisitStamp();
                int edgeIndex = pendingEdges.Pop();

                if (AddToRegion(clay, ref visitedEdges, ref selection, edgeIndex, stamp))
                {
                    // This inner stack holds the continuation of the current walk; it is drained
                    // before the next seed is taken.
                    System.Collections.Generic.Stack<int> regionEdges = GetNextRegionEdges(clay, visitedEdges, edgeIndex, stamp);

                    while (regionEdges.Count > 0)
                    {
                        int ei = regionEdges.Pop();
                        if (AddToRegion(clay, ref visitedEdges, ref selection, ei, stamp))
                        {
                            System.Collections.Generic.Stack<int> thisEtoPush = GetNextRegionEdges(clay, visitedEdges, ei, stamp);
                            foreach (var ethis in thisEtoPush)
                            {
                                regionEdges.Push(ethis);
                            }
                        }
                    }
                }
            }

            return new SelectionState(){Bits = visitedEdges, Indices = selection};
        }

        /// <summary>
        /// Returns false for an edge already in the region. Otherwise it sets the edge's bit,
        /// appends it to selection, and stamps the edge and each adjacent face with the walk's
        /// stamp, so that later candidates next to those faces are rejected.
        /// </summary>
        private static bool AddToRegion(ClayKernel.Geometry.Clay clay, ref System.Collections.BitArray visitedEdges, ref System.Collections.Generic.List<int> selection, int edgeIndex, uint stamp)
        {
            if (visitedEdges[edgeIndex])
            {
                return false;
            }

            visitedEdges[edgeIndex] = true;
            selection.Add(edgeIndex);
            clay.Edges[edgeIndex].Stamp = stamp;

            for (int i = 0; i < clay.Edges[edgeIndex].FacesAdj; ++i)
            {
                clay.Faces[clay.Edges[edgeIndex].Faces[i]].Stamp = stamp;
            }

            return true;
        }

        /// <summary>
        /// For example, at a valence-4 vertex on a quad grid, the incoming edge has stamped both of
        /// its faces. The two side edges each border one of those faces and are rejected, leaving
        /// the opposite edge as the single candidate. A vertex that leaves zero or several
        /// candidates contributes nothing, which ends the walk at that end.
        /// </summary>
        private static System.Collections.Generic.Stack<int> GetNextRegionEdges(ClayKernel.Geometry.Clay clay, System.Collections.BitArray usedEdges, int edgeIndex, uint stamp)
        {
            System.Collections.Generic.List<int> ceIndex = PickUnstampedEdges(clay, usedEdges, clay.Edges[edgeIndex].I, stamp);
            System.Collections.Generic.List<int> ceJndex = PickUnstampedEdges(clay, usedEdges, clay.Edges[edgeIndex].J, stamp);

            System.Collections.Generic.Stack<int> ceStack = new System.Collections.Generic.Stack<int>();
            if (ceIndex.Count == 1)
            {
                ceStack.Push(ceIndex[0]);
            }

            if (ceJndex.Count == 1)
            {
                ceStack.Push(ceJndex[0]);
            }

            return ceStack;
        }

        /// <summary>
        /// Returns the edges at the vertex that are not yet in usedEdges and have no adjacent face
        /// carrying the stamp.
        /// </summary>
        private static System.Collections.Generic.List<int> PickUnstampedEdges(ClayKernel.Geometry.Clay clay, System.Collections.BitArray usedEdges, int vertexIndex, uint stamp)
        {
            var candidates = new List<int>();
            int[] vindex = clay.Vertices[vertexIndex].Edges;

            for (int i = 0; i < clay.Vertices[vertexIndex].CurrentEdges; ++i)
            {
                if (!(usedEdges[vindex[i]]))
                {
                    Edge thisedge = clay.Edges[vindex[i]];

                    int j = 0;
                    for (; j < thisedge.FacesAdj; ++j)
                    {
                        Face curFace = clay.Faces[thisedge.Faces[j]];
                        if (curFace.Stamp == stamp)
                        {
                            break;
                        }
                    }

                    // j reaches FacesAdj only when the face loop finished without a break, meaning
                    // none of the edge's faces carry the stamp.
                    if (j == thisedge.FacesAdj)
                    {
                        candidates.Add(vindex[i]);
                    }
                }
            }
            return candidates;
        }

        /// <summary>
        /// For each seed edge not already taken, walks an edge ring: the path of opposite edges
        /// across a strip of quads. The seed's endpoints are stamped. In each quad, the edges
        /// touching a stamped vertex are side edges and are skipped, and the unstamped opposite
        /// edge is taken. Its endpoints are then stamped and its faces pushed, so the walk crosses
        /// the next quad. Faces that are not quads end the ring.
        /// </summary>
        internal static SelectionState ExtractEdgeRegion(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> edgeIndices)
        {
            System.Collections.Generic.Stack<int> pendingEdges = new System.Collections.Generic.Stack<int>(edgeIndices);
            System.Collections.Generic.List<int> outputList = new List<int>();
            System.Collections.BitArray retedges = new System.Collections.BitArray(clay.Edges.Length);

            while (pendingEdges.Count > 0)
            {
                int currentLine = pendingEdges.Pop();
                Edge thislineEdge = clay.Edges[currentLine];
                if (!retedges[currentLine])
                {
                    // A new stamp per seed keeps the vertex marks of separate rings apart.
                    uint stamp = clay.NextVisitStamp();
                    thislineEdge.Stamp = stamp;
                    clay.Vertices[thislineEdge.I].Stamp = stamp;
                    clay.Vertices[thislineEdge.J].Stamp = stamp;

                    outputList.Add(currentLine);
                    retedges[currentLine] = true;

                    System.Collections.BitArray visitedFaces = new BitArray(clay.Faces.Length);
                    int[] backupFaces = new int[thislineEdge.FacesAdj];
                    // Copies only the first FacesAdj entries, so the face stack starts with just
                    // the faces actually adjacent to the seed.
                    System.Array.ConstrainedCopy(thislineEdge.Faces, 0, backupFaces, 0, (int)thislineEdge.FacesAdj);
                    System.Collections.Generic.Stack<int> faceStack = new Stack<int>(backupFaces);

                    while (faceStack.Count > 0)
                    {
                        int selectIndex = faceStack.Pop();

                        if (visitedFaces[selectIndex])
                        {
                            // we know we've selected here already
                            continue;
                        }

                        visitedFaces[selectIndex] = true;
                        Face curFace = clay.Faces[selectIndex];
                        // A face that is not a quad is marked visited but not crossed, so rings
                        // stop at triangles and larger polygons.
                        if (curFace.CurrentEdges != 4)
                        {
                            continue;
                        }

                        for (int j = 0; j < curFace.CurrentEdges; ++j)
                        {
                            int curfaceedgeind = curFace.Edges[j];
                            Edge thisFaceEdge = clay.Edges[curfaceedgeind];
                            // retedges is shared across all seeds, so an edge taken by an earlier
                            // ring is neither taken nor crossed again.
                            if (retedges[curfaceedgeind])
                            {
                                continue;
                            }

                            // An edge with a stamped endpoint shares a corner with an edge already
                            // taken in this ring, so it is a side edge of the strip rather than
                            // the next rung.
                            if (thisFaceEdge.Stamp == stamp
                                || clay.Vertices[thisFaceEdge.I].Stamp == stamp
                                || clay.Vertices[thisFaceEdge.J].Stamp == stamp)
                            {
                                continue;
                            }

                            retedges[curfaceedgeind] = true;
                            outputList.Add(curfaceedgeind);
                            clay.Vertices[thisFaceEdge.I].Stamp = stamp;
                            clay.Vertices[thisFaceEdge.J].Stamp = stamp;

                            for (int i = 0; i < thisFaceEdge.FacesAdj; ++i)
                            {
                                if (!visitedFaces[thisFaceEdge.Faces[i]])
                                {
                                    faceStack.Push(thisFaceEdge.Faces[i]);
                                }
                            }
                            thisFaceEdge.Stamp = stamp;
                        }
                    }
                }
            }

            return new SelectionState(){Bits = retedges, Indices = outputList};
        }

        /// <summary>
        /// For each selected quad, GetRingEdges picks the two opposite edges for the requested
        /// direction, or all four if the direction is neither U nor V. ExtractEdgeRegion then walks
        /// rings from those edges. The edge bits of all rings are merged, and every face adjacent
        /// to a ring edge is returned. Faces that are not quads are skipped.
        /// </summary>
        internal static SelectionState SelectFaceRings(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> faceIndices, ClayKernel.RingDirection direction, uint stamp)
        {
            System.Collections.BitArray selectedEdges = new System.Collections.BitArray(clay.Edges.Length);

            foreach (var faceselindex in faceIndices)
            {
                Face selectedF = clay.Faces[faceselindex];
                if (selectedF.CurrentEdges != 4)
                {
                    // just in case
                    continue;
                }

                List<int> edgesThisRow = GetRingEdges(clay, faceselindex, direction);

                SelectionState resulttuple = ExtractEdgeRegion(clay, edgesThisRow);
                if (!resulttuple.HasError)
                {
                    // BitArray.Or modifies selectedEdges in place and requires equal lengths; both
                    // arrays are edge-sized.
                    selectedEdges = selectedEdges.Or(resulttuple.Bits);
                }
            }

            return EdgesToFaces(clay, selectedEdges);
        }

        /// <summary>
        /// Returns every face adjacent to any set edge, in ascending face order.
        /// </summary>
        private static SelectionState EdgesToFaces(ClayKernel.Geometry.Clay clay, System.Collections.BitArray edgeBits)
        {
            System.Collections.BitArray output = new System.Collections.BitArray(clay.Faces.Length);

            for (int i = 0; i < edgeBits.Length; ++i)
            {
                if (edgeBits[i])
                {
                    Edge curEdge = clay.Edges[i];
                    for (int j = 0; j < curEdge.FacesAdj; ++j)
                    {
                        output[curEdge.Faces[j]] = true;
                    }
                }
            }

            return new SelectionState(){Bits = output, Indices = ToIndexList(output)};
        }

        /// <summary>
        /// Measures the four edges of a quad in XY and keeps one opposite pair. For example, with
        /// lengths [4,1,4,1], FirstLongEdgePair returns 0 for V, so edges 0 and 2 are removed and
        /// the short pair 1 and 3 remains. For U it returns 1, so the long pair 0 and 2 remains. A
        /// face that is not a quad returns null.
        /// </summary>
        private static System.Collections.Generic.List<int> GetRingEdges(ClayKernel.Geometry.Clay clay, int faceIndex, ClayKernel.RingDirection direction)
        {
            ClayKernel.Geometry.Face curFace = clay.Faces[faceIndex];
            int howmanysides = curFace.CurrentEdges;
            if (howmanysides != 4)
            {
                return null;
            }

            var curLengths = new List<double>(howmanysides);
            var curEdgesIn = new List<int>(howmanysides);

            for (int i = 0; i < howmanysides; ++i)
            {
                int edgeindex = curFace.Edges[i];
                Edge curEdge = clay.Edges[edgeindex];
                Rhino.Geometry.Point3f pi3F = clay.Vertices[curEdge.I].Location;
                Rhino.Geometry.Point3f pj3F = clay.Vertices[curEdge.J].Location;
                // Both points are projected to the XY plane, so the measured length ignores the
                // height of the edge ends. An edge from (0,0,1) to (2,0,3) measures 2.
                Rhino.Geometry.Point3d iXYTransform = new Rhino.Geometry.Point3d(pi3F.X, pi3F.Y, 0);
                Rhino.Geometry.Point3d jXYTransform = new Rhino.Geometry.Point3d(pj3F.X, pj3F.Y, 0);
                var xydist = iXYTransform.DistanceTo(jXYTransform);

                curLengths.Add(xydist);
                curEdgesIn.Add(edgeindex);
            }

            // We only want the "arc/semicircle" and NOT the
            // cyclical/topological (top -> bottom) of a row
            // thus we compare the distances and we know which
            // pair is the "arc" 
            if (ClayKernel.RingDirection.U != direction && direction != ClayKernel.RingDirection.V)
            {
                return curEdgesIn;
            }

            var firstp = FirstLongEdgePair(curLengths, direction);
            // Remove deletes by value. This matches the position used because curEdgesIn was
            // filled from curFace.Edges in that same order.
            curEdgesIn.Remove(curFace.Edges[firstp]);
            curEdgesIn.Remove(curFace.Edges[(firstp + 2) % 4]);

            return curEdgesIn;
        }

        /// <summary>
        /// Finds the index of the longest length; with strict &gt; a tie keeps the earliest index,
        /// and an empty list leaves 0. V returns that index, and any other direction returns the
        /// next index modulo 4, which selects the other pair of opposite edges.
        /// </summary>
        private static int FirstLongEdgePair(System.Collections.Generic.List<double> edgeLengths, ClayKernel.RingDirection direction)
        {
            var longIndex = 0;
            var longest = double.MinValue;
            for (int i = 0; i < edgeLengths.Count; ++i)
            {
                if (edgeLengths[i] > longest)
                {
                    longIndex = i;
                    longest = edgeLengths[i];
                }
            }

            return ClayKernel.RingDirection.V == direction
                ? longIndex
                : (longIndex + 1) % 4;
        }

        /// <summary>
        /// Only Face mode is supported; any other mode returns an error. A fresh stamp is drawn and
        /// forwarded to SelectFaceRings.
        /// </summary>
        internal static SelectionState SelectRingFaces(ClayKernel.Geometry.Clay clay, System.Tuple<List<int>, System.Collections.BitArray> selection, ClayKernel.SelectionMode mode, ClayKernel.RingDirection direction)
        {
            uint stamp = clay.NextVisitStamp();
            if (mode == ClayKernel.SelectionMode.Face)
            {
                return SelectFaceRings(clay, selection.Item1, direction, stamp);
            }

            return new SelectionState() { ErrorMessage =
            StringTable.GetString(5001) };
        }

        internal static SelectionState SelectRing(ClayKernel.Geometry.Clay clay, ClayKernel.SelectionMode mode, System.Collections.Generic.List<int> selection)
        {
            // Applies SelectFacesWithFullNeighbors to the vertices of the selection and converts
            // the result back to the selection's mode through ExpandByRule.
            return ExpandByRule(clay, mode, selection, SelectFacesWithFullNeighbors);
        }

        internal static SelectionState SelectLoop(ClayKernel.Geometry.Clay clay, ClayKernel.SelectionMode mode, System.Collections.Generic.List<int> selection)
        {
            // Modes other than Face grow by one ring of neighbouring vertices, while Face mode
            // grows by the faces around the selected vertices.
            if (mode != ClayKernel.SelectionMode.Face)
            {
                return ExpandByRule(clay, mode, selection, GetAdjacentVertices);
            }

            return ExpandByRule(clay, mode, selection, SelectFaceLoop);
        }

        /// <summary>
        /// Works on vertex indices. A vertex is kept when the number of entries in its
        /// CollectNeighborVertices list that are selected, minus one, equals its CurrentEdges. For
        /// example, a vertex with four edges needs five selected entries in that list. Each call
        /// draws a new stamp for the neighbour collection.
        /// </summary>
        internal static SelectionState SelectFacesWithFullNeighbors(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> selection)
        {
            System.Collections.Generic.List<int> outputSet = new System.Collections.Generic.List<int>();

            System.Collections.Generic.List<int> cef = selection;
            System.Collections.BitArray selectedBits = ToBitArray(cef, clay.Vertices.Length);
            System.Collections.BitArray outputBits = new System.Collections.BitArray(clay.Vertices.Length);

            foreach (var vertIndex in selection)
            {
                System.Collections.Generic.List<int> ceOfv = clay.CollectNeighborVertices(vertIndex, clay.NextVisitStamp());
                if (ceOfv.Where(neighbor => selectedBits[neighbor]) // count the neighbors that are in the selection
                        .ToList().Count - 1 == clay.Vertices[vertIndex].CurrentEdges)
                {
                    outputSet.Add(vertIndex);
                    outputBits[vertIndex] = true;
                }
            }

            return new SelectionState(){Bits = outputBits, Indices = outputSet};
        }

        /// <summary>
        /// Grows a vertex selection by one ring. The output starts as a copy of the selection, and
        /// then the far end of each edge of each selected vertex is appended if it is neither
        /// selected nor already added. For example, a vertex 1 with edges to 2 and 3 gives [1,2,3].
        /// The bits cover both the original and the added vertices.
        /// </summary>
        internal static SelectionState GetAdjacentVertices(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> selection)
        {
            System.Collections.Generic.List<int> outputSet = new System.Collections.Generic.List<int>(selection);
            System.Collections.BitArray selectedBits = ToBitArray(selection, clay.Vertices.Length);
            System.Collections.BitArray outputBits = new System.Collections.BitArray(clay.Vertices.Length);

            // expands by including all adjacent vertices
            foreach (var vIndex in selection)
            {
                outputBits[vIndex] = true;
                for (int i = 0; i < clay.Vertices[vIndex].CurrentEdges; ++i)
                {
                    Edge curEdge = clay.Edges[clay.Vertices[vIndex].Edges[i]];
                    // A neighbour already selected or added in this pass is not added again.
                    if (curEdge.I != vIndex)
                    {
                        if (!selectedBits[curEdge.I] && !outputBits[curEdge.I])
                        {
                            outputSet.Add(curEdge.I);
                            outputBits[curEdge.I] = true;
                        }
                    }

                    if (curEdge.J != vIndex)
                    {
                        if (!selectedBits[curEdge.J] && !outputBits[curEdge.J])
                        {
                            outputSet.Add(curEdge.J);
                            outputBits[curEdge.J] = true;
                        }
                    }
                }
            }

            return new SelectionState(){Bits = outputBits, Indices = outputSet};
        }

        /// <summary>
        /// Takes every face touching any selected vertex, because includePartial is true, and
        /// returns all vertices of those faces. A single vertex therefore grows to every vertex of
        /// the faces around it. An error from the expansion is passed back.
        /// </summary>
        internal static SelectionState SelectFaceLoop(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> selection)
        {
            SelectionState grownFaces = ExpandToMode(clay, ClayKernel.SelectionMode.Face, selection, true);
            if (!grownFaces.HasError)
            {
                return ResolveSelection(clay, ClayKernel.SelectionMode.Face, grownFaces.Indices);
            }

            return grownFaces;
        }

        /// <summary>
        /// Merges, for every selected index, the edges that CollectConnectedEdges returns with a
        /// fresh stamp. The HashSet removes repeats, so the list order follows the set's
        /// enumeration. When nothing is collected, the input list is returned unchanged together
        /// with its bits.
        /// </summary>
        internal static SelectionState GetFacesAdjacentToEdges(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> selection)
        {
            HashSet<int> connectedEdges = new HashSet<int>();
            System.Collections.BitArray selectedBits = ToBitArray(selection, clay.Edges.Length);

            foreach (var index in selection)
            {
                foreach (var edgeIndex in clay.CollectConnectedEdges(index, clay.NextVisitStamp()))
                {
                    connectedEdges.Add(edgeIndex);
                }
            }

            if (connectedEdges.Count > 0)
            {
                var edges = connectedEdges.ToList();
                return new SelectionState(){Bits = ToBitArray(edges, clay.Edges.Length), Indices = edges};
            }

            return new SelectionState(){Bits = selectedBits, Indices = selection};
        }

        /// <summary>
        /// Object mode returns the single object element. Vertex mode applies the rule directly.
        /// Other modes are resolved to vertices, passed through the rule, and converted back with
        /// includePartial false, so an edge or face survives only if all its vertices are in the
        /// rule's output.
        /// </summary>
        private static SelectionState ExpandByRule(ClayKernel.Geometry.Clay clay, ClayKernel.SelectionMode mode, System.Collections.Generic.List<int> selection, System.Func<ClayKernel.Geometry.Clay, System.Collections.Generic.List<int>, SelectionState> rule)
        {
            switch (mode)
            {
                case ClayKernel.SelectionMode.Object:
                    var current = new List<int>(1) { 0 };
                    var objectBits = new BitArray(1, true);
                    return new SelectionState(){Bits = objectBits, Indices = current};

                case ClayKernel.SelectionMode.Vertex:
                    return rule(clay, selection);

                default:
                    SelectionState firstpass = ResolveSelection(clay, mode, selection);
                    SelectionState fillholes = rule(clay, firstpass.Indices);
                    return ConvertSelection(clay, ClayKernel.SelectionMode.Vertex, mode, fillholes.Indices);
            }
        }

        /// <summary>
        /// Removes edgeIndex from selection.Item1 and clears its bit, both in place, which changes
        /// the caller's tuple. The remaining edges that are not in CollectConnectedEdges around the
        /// removed edge are kept as newedges. When checkBackProp is set and a flood fill from
        /// newedges reproduces leftbits exactly, the result comes from a flood fill that includes
        /// the removed edge. Otherwise the ring region of newedges is returned, as long as newedges
        /// is non-empty.
        /// </summary>
        internal static System.Collections.Generic.List<int> RemoveEdgeFromSelection(ClayKernel.Geometry.Clay clay, System.Tuple<List<int>, System.Collections.BitArray> selection, int edgeIndex, bool checkBackProp)
        {
            var remainingEdges = selection.Item1;
            System.Collections.BitArray leftbits = selection.Item2;

            // List.Remove deletes only the first occurrence, so a repeated entry stays in the
            // list.
            remainingEdges.Remove(edgeIndex);
            leftbits[edgeIndex] = false;
            System.UInt32 stamp = clay.NextVisitStamp();
            List<int> faceselected = clay.CollectConnectedEdges(edgeIndex, stamp);

            // the remaining edges that are not connected to the removed edge
            var newedges = new List<int>();

            foreach (var edgein in remainingEdges)
            {
                if (!faceselected.Contains(edgein))
                {
                    newedges.Add(edgein);
                }
            }

            bool moreThanOneBackProp = false;
            if (checkBackProp)
            {
                if (newedges.Count > 0)
                {
                    // Xor requires leftbits to be edge-sized. A set bit in the result marks an
                    // edge on which the flood fill and the remaining selection disagree.
                    System.Collections.BitArray differingBits = FloodFillRegion(clay, new List<int>(newedges)).Bits.Xor(leftbits);

                    moreThanOneBackProp = true;
                    for (int i = 0; i < differingBits.Length; ++i)
                    {
                        if (differingBits[i])
                        {
                            moreThanOneBackProp = false;
                        }
                    }
                }
            }

            // This branch is taken when newedges is non-empty and the flood-fill comparison did
            // not match exactly.
            if (!((!newedges.SequenceEqual(newedges) || newedges.Count == 0)
                | moreThanOneBackProp))
            {
                return ExtractEdgeRegion(clay, newedges).Indices;
            }

            // In this path the removed edge is put back into the seed list, so it appears at the
            // end of the returned list.
            var pickbackprop = new List<int>(newedges) { edgeIndex };

            // this gets the whole region back, so the picked edges are taken out first
            var other = FloodFillRegion(clay, new List<int>(pickbackprop)).Indices;
            other.RemoveAll(edge => pickbackprop.Contains(edge));
            // and then added back at the end
            other.AddRange(pickbackprop);
            return other;
        }

        /// <summary>
        /// Removes the face from a copy of the selection and collects the edges of the remaining
        /// faces that the removed face also has; an edge is listed once for each remaining face
        /// that owns it. The rings walked from those shared edges are turned back into faces. With
        /// merge, BitArray.Or writes the union into selection.Item2 in place before it is listed.
        /// </summary>
        internal static System.Collections.Generic.List<int> RemoveFaceFromSelection(ClayKernel.Geometry.Clay clay, System.Tuple<List<int>, System.Collections.BitArray> selection, int faceIndex, bool merge)
        {
            System.Collections.BitArray selectedFaces = ToBitArray(selection.Item1, clay.Faces.Length);
            List<int> remaining = new List<int>(selection.Item1);
            remaining.Remove(faceIndex);

            System.Collections.BitArray removedEdges = new System.Collections.BitArray(clay.Edges.Length);
            Face removedFace = clay.Faces[faceIndex];
            for (int i = 0; i < removedFace.CurrentEdges; ++i)
            {
                removedEdges[removedFace.Edges[i]] = true;
            }

            // edges of the remaining faces that are shared with the removed face
            List<int> sharedEdges = new List<int>();
            foreach (var index in remaining)
            {
                for (int j = 0; j < clay.Faces[index].CurrentEdges; ++j)
                {
                    Face thisface = clay.Faces[index];
                    if (removedEdges[thisface.Edges[j]])
                    {
                        sharedEdges.Add(clay.Faces[index].Edges[j]);
                    }
                }
            }

            SelectionState region = ExtractEdgeRegion(clay, sharedEdges);
            if (region.HasError)
            {
                return new List<int>();
            }

            // EdgesToFaces returns every face next to a ring edge, so faces outside the original
            // selection can appear.
            SelectionState regionFaces = EdgesToFaces(clay, region.Bits);
            if (merge)
            {
                return ToIndexList(regionFaces.Bits.Or(selection.Item2));
            }

            return regionFaces.Indices;
        }

        /// <summary>
        /// A null list gives all-false bits of the given capacity, and repeated indices set the
        /// same bit. An index outside 0 to capacity-1 makes the BitArray indexer throw
        /// ArgumentOutOfRangeException, which is rethrown as ArgumentException.
        /// </summary>
        internal static System.Collections.BitArray ToBitArray(System.Collections.Generic.List<int> indices, int capacity)
        {
            if (indices == null)
            {
                return new System.Collections.BitArray(capacity);
            }

            System.Collections.BitArray output = new System.Collections.BitArray(capacity, false);

            try
            {
                foreach (int index in indices)
                {
                    output[index] = true;
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
                throw new System.ArgumentException(StringTable.GetString(5102));
            }

            return output;
        }

        /// <summary>
        /// Lists the set bits in ascending order. The capacity is bits.Length, the largest count
        /// possible.
        /// </summary>
        internal static System.Collections.Generic.List<int> ToIndexList(System.Collections.BitArray bits)
        {
            System.Collections.Generic.List<int> output = new System.Collections.Generic.List<int>(bits.Length);
            for (int i = 0; i < bits.Length; ++i)
            {
                if (bits[i])
                {
                    output.Add(i);
                }
            }

            return output;
        }

        /// <summary>
        /// Object counts as a single element. Vertex and Face use their array lengths, and every
        /// other mode, Edge included, uses the edge count.
        /// </summary>
        internal static int GetSelectionCount(ClayKernel.Geometry.Clay clay, ClayKernel.SelectionMode mode)
        {
            switch (mode)
            {
                case ClayKernel.SelectionMode.Object:
                    return 1;
                case ClayKernel.SelectionMode.Vertex:
                    return clay.Vertices.Length;
                case ClayKernel.SelectionMode.Face:
                    return clay.Faces.Length;
                default:
                    return clay.Edges.Length;
            }
        }

        /// <summary>
        /// An empty list returns true, because no edge fails the one-face test.
        /// </summary>
        internal static bool AllEdgesBoundary(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> edgeIndices)
        {
            foreach (var index in edgeIndices)
            {
                if (clay.Edges[index].FacesAdj != 1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For each distinct input vertex, compares every pair of faces around it (GetVertexEdges
        /// yields faces). Two faces count as duplicates when they have the same vertex count and
        /// the same vertex set, in any order. The face processed first is kept; the others are
        /// listed as duplicates and marked visited so they are never compared as the first face.
        /// For example, faces 10 and 12 both on {1,2,3,4} give [12]. Only Indices is filled.
        /// </summary>
        internal static SelectionState FindDuplicateFaces(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> vertexIndices)
        {
            System.Collections.Generic.List<int> duplicates = new System.Collections.Generic.List<int>();
            System.Collections.BitArray visitedVertices = new System.Collections.BitArray(clay.Vertices.Length);
            System.Collections.BitArray visitedFaces = new System.Collections.BitArray(clay.Faces.Length);

            for (int i = 0; i < vertexIndices.Count; ++i)
            {
                if (visitedVertices[vertexIndices[i]])
                {
                    continue;
                }

                // The vertex is marked visited before the error check, so a repeated vertex is
                // skipped even when its lookup failed.
                SelectionState vertexFaces = GetVertexEdges(clay, vertexIndices[i]);
                visitedVertices[vertexIndices[i]] = true;
                if (vertexFaces.HasError)
                {
                    continue;
                }

                foreach (var faceIndex in vertexFaces.Indices)
                {
                    if (visitedFaces[faceIndex])
                    {
                        continue;
                    }

                    Face thisface = clay.Faces[faceIndex];
                    HashSet<int> faceVertices = new HashSet<int>(thisface.Vertices);

                    foreach (var otherIndex in vertexFaces.Indices)
                    {
                        if (otherIndex != faceIndex
                            && clay.Faces[otherIndex].Vertices.Length == thisface.Vertices.Length
                            && faceVertices.SetEquals(clay.Faces[otherIndex].Vertices))
                        {
                            visitedFaces[otherIndex] = true;
                            duplicates.Add(otherIndex);
                        }
                    }

                    // Marking the face visited after the inner loop keeps it from being processed
                    // again around another of its vertices.
                    visitedFaces[faceIndex] = true;
                }
            }

            return new SelectionState(){Indices = duplicates.ToList()};
        }
    }
}
