/*
 * Inset, flip and offset operations on Clay meshes. InsetFaces keeps only four-edged faces,
 * rebuilds the mesh from their edges, adds one center vertex per face, and hands off to
 * BuildInsetFaces, which fans new faces from each center and then removes the replaced faces.
 * FlipFaces replaces each chosen face with ReverseFace's reversed copy. InsetWithOffsets builds
 * ring solids from selection groups and runs InsetRegion on each, chaining the clay from ring to
 * ring and collecting per-vertex offset vectors. InsetRegion finds the boundary chains and
 * ApplyInsetVertices picks a miter, individual or boundary offset for each vertex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ClayKernel.Geometry;
using ClayKernel.Operations;

using Rhino.Geometry;

namespace ClayMeshing
{
    internal static partial class ClayCutter
    {
        internal static ClayResult InsetFaces(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> faceIndices)
        {
            if (faceIndices == null || faceIndices.Count == 0 || clay == null)
                return new ClayResult() { ErrorMessage = "Input Data Null or Empty." };

            // Removes faces that do not have exactly four edges; this edits the caller's list in
            // place.
            for (int i = 0; i < faceIndices.Count; i++)
            {
                if (clay.Faces[faceIndices[i]].CurrentEdges != 4)
                {
                    faceIndices.RemoveAt(i);
                    // Steps back so the item shifted into slot i is checked too: for [3,7,9] with
                    // face 7 a triangle, 9 moves to slot 1 and is tested next.
                    i--;
                }
            }

            if (faceIndices.Count == 0)
                return new ClayResult() { ErrorMessage = "No Faces with 4 Edges left after cleanup." };

            SelectionState selection = BitArrayHelpers.GetEdgesOfFaces(clay, faceIndices);

            if (selection.HasError)
                return new ClayResult() { ErrorMessage = "Select Faces are not a valid Mesh selection." + selection.HasError };


            ClayResult edgeResult;
            int[] edgeMap;

            // edgeMap is indexed by source edge index, and BuildInsetFaces uses each entry as a
            // vertex index in the rebuilt clay.
            edgeResult = BuildFaceFromEdges(clay, selection.Indices, out edgeMap, null);
            if (edgeResult.HasError)
                return edgeResult;


            // The loop below writes vertices past the rebuilt clay's vertex count, one per kept
            // face, so this copy must have that many extra vertex slots.
            ClayKernel.Geometry.Clay insetClay = new ClayKernel.Geometry.Clay(edgeResult.Clays[0], 0, 0, faceIndices.Count);

            for (int i = 0; i < faceIndices.Count; i++)
            {
                // Center vertices go after the existing ones in face order: with 20 rebuilt
                // vertices and three faces they land at 20, 21 and 22.
                int vertexIndex = i + edgeResult.Clays[0].Vertices.Length;
                // The center is measured on the input clay, not the rebuilt one, using a fresh
                // visit stamp.
                insetClay.Vertices[vertexIndex] = new ClayKernel.Geometry.Vertex(clay.GetFaceCenter(faceIndices[i], clay.NextVisitStamp()));
            }

            return BuildInsetFaces(clay, insetClay, faceIndices, edgeMap);
        }

        private static ClayResult BuildInsetFaces(ClayKernel.Geometry.Clay source, ClayKernel.Geometry.Clay target, System.Collections.Generic.List<int> faceIndices, int[] edgeMap)
        {
            List<List<int>> loops = new List<List<int>>();

            // One stamp marks every face being replaced and is handed to BuildFromLoops with the
            // new loops.
            uint stamp = target.NextVisitStamp();

            for (int index = 0; index < faceIndices.Count; index++)
            {
                List<int> loop = new List<int>();

                int faceIndex = faceIndices[index];

                target.Faces[faceIndex].VisitStamp = stamp;

                // Face indices match between source and target, so edges are read from the source
                // face and vertex order from the target face.
                List<int> vertices = target.Faces[faceIndex].Vertices.ToList();

                for (int i = 0; i < source.Faces[faceIndex].CurrentEdges; i++)
                {
                    // Starts each loop with this face's center vertex, matching the slot
                    // InsetFaces wrote: target length 23, three faces, index 1 gives 21.
                    loop = new List<int> { target.Vertices.Length - faceIndices.Count + index, edgeMap[source.Faces[faceIndex].Edges[i]] };

                    int found, next;

                    found = vertices.FindIndex(vertex => vertex == loop[1]);
                    // Takes the two vertices that follow the mapped edge vertex in the face's
                    // vertex list, wrapping to the start at the end, giving a four-vertex loop per
                    // edge.
                    next = found + 1;
                    if (next > vertices.Count - 1)
                        next = 0;
                    loop.Add(vertices[next]);

                    next++;
                    if (next > vertices.Count - 1)
                        next = 0;
                    loop.Add(vertices[next]);

                    loops.Add(loop);
                }
            }

            ClayResult built;
            // All loops go in as a single group, so one BuildFromLoops call adds every new face.
            built = BuildFromLoops(target, new List<List<List<int>>> { loops }, stamp);
            if (built.HasError)
                return built;


            ClayResult removed;
            // Original faces are removed only after the new ones exist, so faceIndices still names
            // the faces being replaced.
            removed = RemoveFaces(built.Clays[0], faceIndices);
            if (removed.HasError)
                return new TripleResult() { ErrorMessage = removed.ErrorMessage };

            return new ClayResult() { Clays = removed.Clays };
        }

        internal static ClayResult InsetBoundaryFaces(ClayKernel.Geometry.Clay clay)
        {
            List<int> boundaryEdges = new List<int>();

            for (int i = 0; i < clay.Edges.Length; i++)
            {
                // An edge with one adjacent face lies on the open border of the mesh.
                if (clay.Edges[i].FacesAdj == 1)
                    boundaryEdges.Add(i);
            }

            List<List<int>> groups = RegionTopology.FindConnectedFaceGroups(clay, boundaryEdges);

            return MergeChainedLoops(clay, groups);
        }

        internal static ClayResult FlipFaces(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> faceIndices)
        {
            // Edits a new Clay built from the input, and returns it as the only result.
            ClayKernel.Geometry.Clay flipped = new ClayKernel.Geometry.Clay(clay);

            for (int i = 0; i < faceIndices.Count; i++)
            {
                int faceIndex = faceIndices[i];

                ClayKernel.Geometry.Face face = flipped.Faces[faceIndex];

                // No check on indices: listing a face twice reverses it twice, which restores its
                // original order.
                flipped.Faces[faceIndex] = ReverseFace(face);
            }

            return new ClayResult() { Clays = new Clay[] { flipped } };
        }

        internal static ClayResult FlipAllFaces(ClayKernel.Geometry.Clay clay)
        {
            List<int> faceIndices = new List<int>(clay.Faces.Length);

            for (int i = 0; i < clay.Faces.Length; i++)
                faceIndices.Add(i);

            return FlipFaces(clay, faceIndices);
        }

        internal static ClayKernel.Geometry.Face ReverseFace(ClayKernel.Geometry.Face face)
        {
            ClayKernel.Geometry.Face reversed = new ClayKernel.Geometry.Face(face);

            // Slots beyond CurrentEdges are never written below and stay 0.
            int[] edges = new int[face.Edges.Length];

            int[] vertices = new int[face.Vertices.Length];

            // Reverse Edges Array
            int position = 0;
            // Only the first CurrentEdges entries are reversed: [e0,e1,e2,e3] becomes
            // [e3,e2,e1,e0].
            for (int i = face.CurrentEdges - 1; i >= 0; i--)
            {
                edges[position] = face.Edges[i];
                position++;
            }

            // Reverse Vertices Array, but keep First Item first
            position = 1;
            // Keeping the first vertex turns [v0,v1,v2,v3] into [v0,v3,v2,v1], the same cycle run
            // backwards from the same start.
            vertices[0] = face.Vertices[0];
            for (int i = face.Vertices.Length - 1; i > 0; i--)
            {
                vertices[position] = face.Vertices[i];
                position++;
            }

            reversed.Edges = edges;
            reversed.Vertices = vertices;

            return reversed;
        }

        // Create Frames
        internal static SelectionResult InsetWithOffsets(ClayKernel.Geometry.Clay clay, List<int> faceIndices,
            out Dictionary<int, Vector3d> offsets, ClayKernel.Operations.InsetMode mode, List<int> fixedEdges)
        {
            offsets = new Dictionary<int, Vector3d>();

            // The InsetMode only decides whether ComputeSelectionOffset treats faces individually;
            // the Outer side is fixed here.
            GroupResult groupResult = ComputeSelectionOffset(clay, faceIndices, mode == InsetMode.Individual, Side.Outer, fixedEdges);

            if (groupResult.HasError)
                return new SelectionResult(groupResult);

            ClayKernel.Geometry.Clay current = groupResult.Clays[0];

            List<int> indices = new List<int>();

            foreach (CurveRingData ring in groupResult.Groups)
            {
                indices.AddRange(ring.VertexIndices);

                // Each ring is built on the clay left by the previous ring, so later rings see
                // earlier insets.
                ClayResult ringResult = CreateRingSolid(current, ring.Outlines, ring.Segments, 0, ring.IsClosed);

                if (ringResult.HasError)
                    return new SelectionResult(new ClayResult() { ErrorMessage = ringResult.ErrorMessage });

                CurveRingLayout layout = new CurveRingLayout(ringResult.Clays[0], ring);

                // The ring's layout lists fill InsetRegion's index and boundary parameters in the
                // order it declares them.
                ClayResult insetResult = InsetRegion(ringResult.Clays[0], ring.VertexIndices, layout.OutlineIndices, layout.SegmentIndices, mode, layout.BorderIndices, ring.IsClosed, layout.BoundaryFlags, out Dictionary<int, Vector3d> ringOffsets);

                if (insetResult.HasError)
                    return new SelectionResult(insetResult);

                foreach (KeyValuePair<int, Vector3d> kvp in ringOffsets)
                {
                    // Dictionary.Add throws if two rings report an offset for the same vertex
                    // index.
                    offsets.Add(kvp.Key, kvp.Value);
                }
                current = insetResult.Clays[0];
            }

            return new SelectionResult() { Clays = new Clay[] { current }, Indices = indices };
        }

        internal static ClayResult InsetRegion(ClayKernel.Geometry.Clay clay, List<int> faceIndices,  List<int> startIndices, List<int> vertexIndices, ClayKernel.Operations.InsetMode mode, List<int> boundaryEdges, bool hasBoundary, BitArray boundaryVertexBits, out Dictionary<int, Vector3d> offsets)
        {
            // Turns the face list into a bit mask sized to the face count, used for fast
            // membership tests downstream.
            BitArray faceBits = BitArrayHelpers.ToBitArray(faceIndices, clay.Faces.Length);

            SelectionState edgeSelection = BitArrayHelpers.ConvertSelection(clay, ClayKernel.SelectionMode.Face, ClayKernel.SelectionMode.Edge, faceIndices, false);

            // Keeps the selected edges that border the region, then groups them by connectivity
            // and orders each group into a chain.
            SelectionState boundary = BitArrayHelpers.GetBoundaryEdges(clay, faceBits, edgeSelection.Indices);

            List<List<int>> edgeGroups = RegionTopology.FindConnectedFaceGroups(clay, boundary.Indices);

            List<SelectionState> chains = RegionTopology.BuildChains(clay, edgeGroups, faceBits, true);

            return ApplyInsetVertices(clay, faceBits, chains, boundary.Bits, startIndices, vertexIndices, mode, boundaryEdges, hasBoundary, boundaryVertexBits, out offsets);
        }

        private static ClayResult ApplyInsetVertices(ClayKernel.Geometry.Clay clay, BitArray faceBits, List<SelectionState> chains, BitArray edgeBits, List<int> startIndices, List<int> vertexIndices, ClayKernel.Operations.InsetMode mode, List<int> boundaryEdges, bool hasBoundary, BitArray boundaryVertexBits, out Dictionary<int, Vector3d> offsets)
        {
            offsets = new Dictionary<int, Vector3d>();;

            foreach(SelectionState chain in chains)
            {
                // Chains whose ordered loop fails are skipped without an error.
                SelectionState vertexLoop = BitArrayHelpers.GetOrderedEdgeLoop(clay, chain.Indices);

                // SINCE IT IS AN INSET IT NEEDS TO BE OPEN FOR THE MESH TO WORK,
                // OTHERWISE THE CENTER POINT IS THE NEAREST POINT
                if (!vertexLoop.HasError)
                {
                    // The trimmed list is what PrepareInsetData sees, so directions, planes,
                    // lengths and flags line up with loop positions.
                    vertexLoop.Indices.RemoveAt(vertexLoop.Indices.Count - 1);

                    BitArray flags;
                    List<Vector3d> directions;
                    List<Plane> planes;
                    List<double> lengths;

                    ClayResult prepared = PrepareInsetData(clay, vertexLoop.Indices, faceBits, out directions, out planes, out lengths, out flags);

                    if (prepared.HasError)
                        return prepared;

                    Dictionary<int, int> loopPositions = new Dictionary<int, int>();


                    uint stamp = clay.NextVisitStamp();

                    for (int i = 0; i < vertexLoop.Indices.Count; i++)
                    {
                        loopPositions.Add(vertexLoop.Indices[i], i);
                    }

                    // Only vertices in vertexIndices that also sit on this chain's loop get an
                    // offset, and the first chain to reach a vertex keeps it.
                    for (int i = 0; i < vertexIndices.Count; i++)
                    {
                        int vertexIndex = vertexIndices[i];

                        if (!offsets.ContainsKey(vertexIndex))
                        {
                            if (loopPositions.ContainsKey(vertexIndex))
                            {
                                int position;

                                position = loopPositions[vertexIndex];

                                // boundaryVertexBits is read only when hasBoundary is true, so it
                                // may be null otherwise.
                                if (hasBoundary && boundaryVertexBits[vertexIndex])
                                    offsets.Add(vertexIndex, ComputeMiterVector(clay, vertexIndex, edgeBits, boundaryEdges));
                                else
                                {
                                    // startIndices[i] pairs by position with vertexIndices[i], so
                                    // startIndices must be at least as long.
                                    offsets.Add(vertexIndex, mode == InsetMode.Individual ? ComputeOffsetVector(clay, edgeBits, faceBits, startIndices[i], vertexIndices[i], directions[position], planes[position], lengths[position], flags[position], stamp) : ComputeBoundaryOffset(clay, edgeBits, faceBits, vertexIndices[i], directions[position], lengths[position], flags[position], stamp));
                                }
                            }                      
                        }
                    }
                }
            }

            // The clay is returned unmodified; the result of this pass is the offsets dictionary.
            return new ClayResult() { Clays = new Clay[] { clay } };
        }

        private static Vector3d ComputeMiterVector(ClayKernel.Geometry.Clay clay, int vertexIndex, BitArray edgeBits, List<int> boundaryEdges)
        {
            ClayKernel.Geometry.Vertex vertex = clay.Vertices[vertexIndex];

            Vector3d vect1 = Vector3d.Unset, vect2 = Vector3d.Unset;

            for (int i = 0; i < vertex.CurrentEdges; i++)
            {
                int edge = vertex.Edges[i];

                ClayKernel.Geometry.Edge clayEdge = clay.Edges[edge];

                // Among the vertex's selected edges, one on a boundary edge sets vect2 and any
                // other sets vect1; if several match, the last one wins.
                if (edgeBits[edge])
                {
                    int otherVertex = clayEdge.I == vertexIndex ? clayEdge.J : clayEdge.I;

                    if (boundaryEdges.Contains(edge))
                        vect2 = clay.Vertices[otherVertex].Location - vertex.Location;
                    else
                        vect1 = clay.Vertices[otherVertex].Location - vertex.Location; 
                }                  
            }

            // Both directions are required; a vertex missing either one throws.
            if (vect1 == Vector3d.Unset || vect2 == Vector3d.Unset)
                throw new ArgumentException("Boundary Vertex not Unset");

            vect1.Unitize();
            vect2.Unitize();

            double vectAngle = Vector3d.VectorAngle(vect1, vect2);
            // Scales the interior edge so the offset lies one unit from the boundary edge line: at
            // 30 degrees sin is 0.5, so the vector has length 2, and 2 times sin 30 is 1. As the
            // angle nears zero the factor grows without bound.
            double divide = (vectAngle > HalfPi) ? 1 / System.Math.Cos(vectAngle - HalfPi) : 1 / System.Math.Sin(vectAngle);

            return vect1 * divide;
        }

        private static ClayResult PrepareInsetData(ClayKernel.Geometry.Clay clay, 
            List<int> loop, BitArray faceBits, 
            out List<Vector3d> directions, out List<Plane> planes, out List<double> lengths, out BitArray flags)
        {

            // A true result from ComputeVertexFrames means some normals are unset and must be
            // filled from neighbors; false switches to polyline frames.
            if (ComputeVertexFrames(clay, loop, faceBits, out directions, out planes, out lengths, out flags))
            {
                // If propagation fails, the whole inset stops with an error.
                if (!PropagateUnsetNormals(clay, loop, ref directions, ref planes))
                    return new ClayResult() { ErrorMessage = "Invert Result was Null" };
            }
            else
                BuildPolylineFrames(clay, loop, ref directions, ref planes);

            // flags keeps whatever ComputeVertexFrames produced on both paths.
            return new ClayResult();
        }
    }
}
