/*
 * Computes offset vectors for clay vertices around a face selection, and builds the offset mesh
 * together with the ring records that describe it. ComputeSelectionOffset is the entry point: it
 * drops edge indices past the clay's edge count, then either treats each face as its own group or
 * splits a face mask into connected regions. Both paths end in BuildOffsetResult, which collects
 * loops, builds the mesh in a simple or a layered way, remaps loop indices through the shared
 * RingBuildBuffers maps and packages one CurveRingData per vertex index list. The vector helpers
 * scale a direction by the reciprocal sine of an angle, so the result's component across the
 * reference direction has unit length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClayKernel.Geometry;
using Rhino.Geometry;

namespace ClayMeshing
{
    internal static partial class ClayCutter
    {
        /// <summary>
        /// Returns an offset for a vertex on the edge between two faces, with the length corrected
        /// by the angle to reference. When both face normals point the same way, fallback is used
        /// in place of offset.
        /// </summary>
        private static Vector3d ComputeEdgeOffset
            (ClayKernel.Geometry.Clay clay, int vertexIndex, int firstFaceIndex,
             int secondFaceIndex, uint precInv, Vector3d offset,
             Vector3d reference, Vector3d fallback, bool useHalfPiShift)
        {
            var firstNormal = new Vector3d(clay.GetFaceNormal(firstFaceIndex, precInv, false));
            var secondNormal = new Vector3d(clay.GetFaceNormal(secondFaceIndex, precInv, false));

            double angle, scale;

            // Normals that are parallel and point the same way leave no usable bisector, so the
            // direction comes from fallback.
            if (firstNormal.IsParallelTo(secondNormal) == 1)
            {
                angle = Vector3d
                    .VectorAngle(reference, fallback);
                // For example, an angle of 30° gives sin = 0.5 and a scale of 2; an angle of 90°
                // leaves the length unchanged.
                scale = useHalfPiShift
                    ? 1/Math.Cos(angle - HalfPi)
                    : 1/Math.Sin(angle);
                // Fallback is unitized first, so the returned length is exactly |scale|.
                fallback.Unitize();
                fallback *= Math.Abs(scale);
                return fallback;
            }

            var location = clay.Vertices[vertexIndex].Location;

            // The sum of the two normals, once unitized, bisects them and serves as the normal of
            // a plane through the vertex.
            var bisector = Vector3d.Add((Vector3d) clay.GetFaceNormal(firstFaceIndex, precInv, false),
                (Vector3d) clay.GetFaceNormal(secondFaceIndex, precInv, false));
            bisector.Unitize();

            var plane = new Plane(location, bisector);

            var projected = new Point3d(location);
            projected.Transform(Transform.Translation(offset));

            var projection = Transform.PlanarProjection(plane);
            projected.Transform(Transform.PlanarProjection(plane));

            // Unlike the parallel case, offset is not unitized here, so its own length is
            // multiplied by |scale|.
            angle = Vector3d.VectorAngle(reference, offset);
            scale = useHalfPiShift
                ? 1 / Math.Cos(angle - HalfPi)
                : 1 / Math.Sin(angle);
            offset *= Math.Abs(scale);
            return offset;
        }

        /// <summary>
        /// Picks the unselected edge at vertexIndex whose direction, projected into plane, is
        /// closest in angle to direction. It then lengthens that edge direction by the reciprocal
        /// sine of the smallest angle to any selected edge.
        /// </summary>
        private static Vector3d ComputeVertexOffsetInPlane
            (ClayKernel.Geometry.Clay clay, BitArray selectedEdges, SelectionState vertexEdges,
             int vertexIndex, int pivotVertexIndex, Vector3d direction,
             Plane plane, double distance, bool useHalfPiShift, uint stamp)
        {
            var trans = Transform.PlanarProjection(plane);

            // Max holds the chosen unit edge direction; it stays Vector3d.Unset if no unselected
            // edge qualifies.
            var max = Vector3d.Unset;
            double min = double.MaxValue;

            foreach (var index in vertexEdges.Indices)
            {
                // Takes the endpoint that is not pivotVertexIndex; an edge that does not touch the
                // pivot yields its J end.
                var oppVertId = clay.Edges[index].J == pivotVertexIndex
                    ? clay.Edges[index].I
                    : clay.Edges[index].J;

                // Edges whose far end is the vertex itself are skipped.
                if (oppVertId != vertexIndex)
                {
                    if (!selectedEdges[index])
                    {
                        Vector3d edgeDirection = clay.Vertices[oppVertId].Location -
                                                 clay.Vertices[vertexIndex].Location;
                        edgeDirection.Unitize();

                        // Project to TP and compute angle
                        Line project = new Line(new Point3d(clay.Vertices[vertexIndex].Location), edgeDirection);
                        project.Transform(trans);
                        Vector3d projectedDirection = project.Direction;

                        var angle = Vector3d.VectorAngle(direction, projectedDirection);
                        // A strict comparison keeps the first edge on ties.
                        if (angle < min)
                        {
                            min = angle;
                            // The stored vector is the unprojected edge direction; the projection
                            // only ranks the candidates.
                            max = edgeDirection;
                        }
                    }
                }
            }

            var result = max;

            // If no edge is selected, this stays double.MaxValue and is passed to the
            // trigonometric scale unchanged.
            double minSelectedAngle = double.MaxValue;

            foreach (var index in vertexEdges.Indices)
            {
                if (selectedEdges[index])
                {
                    int vertIndex = clay.Edges[index].J == pivotVertexIndex
                        ? clay.Edges[index].I
                        : clay.Edges[index].J;

                    // Angles from VectorAngle lie in [0, π], so the sine branch of the scale is
                    // never negative.
                    var selectedAngle = Vector3d.VectorAngle((Vector3d)(clay.Vertices[vertIndex].Location - clay.Vertices[vertexIndex].Location), result);

                    if (selectedAngle < minSelectedAngle)
                    {
                        minSelectedAngle = selectedAngle;
                    }
                }
            }

            double scale = useHalfPiShift
                ? 1 / Math.Cos(minSelectedAngle - HalfPi)
                : 1 / Math.Sin(minSelectedAngle);

            result *= scale;
            return result;
        }

        /// <summary>
        /// Projects curVector into the face's plane to get a unit direction, then scales it by the
        /// reciprocal sine (or shifted cosine) of angle.
        /// </summary>
        private static Vector3d ComputeScaledOffset(ClayKernel.Geometry.Clay clay, int vertexIndex, int faceIndex,
            double angle, Vector3d curVector, bool useHalfPiShift,
            uint stamp)
        {
            var projectedDirection = ComputeProjectedDirection(clay, vertexIndex, faceIndex, curVector,
                stamp);

            double scale = useHalfPiShift
                ? 1/Math.Cos(angle - HalfPi)
                : 1/Math.Sin(angle);
            return projectedDirection*Math.Abs(scale);
        }


        /// <summary>
        /// Returns the unit direction from the vertex toward where the vertex lands after stepping
        /// along curVector and dropping onto the plane through the face center with the face
        /// normal.
        /// </summary>
        private static Vector3d ComputeProjectedDirection(ClayKernel.Geometry.Clay clay,
            int vertexIndex, int faceIndex,
            Vector3d curVector, uint stamp)
        {
            var normal = clay.GetFaceNormal(faceIndex, stamp, false);
            var origin = new Point3d(clay.GetFaceCenter(faceIndex, stamp));
            var plane = new Plane(origin, normal);
            // The step length is the distance from the vertex to the face center, not to the
            // plane.
            var distance =
                (plane.Origin - clay.Vertices[vertexIndex].Location).Length;

            var projection = Transform.PlanarProjection(plane);

            var moved = new Point3d(clay.Vertices[vertexIndex].Location);
            moved.Transform(Transform.Translation(curVector*distance));
            moved.Transform(projection);

            var direction = new Vector3d(moved - clay.Vertices[vertexIndex].Location);
            direction.Unitize();
            return direction;
        }

        /// <summary>
        /// Gives the projected direction a length such that its component along target equals
        /// target's length. For example, a target of length 2 at 60° gives 2 / 0.5 = 4.
        /// </summary>
        private static Vector3d ComputeAngleCorrectedOffset(ClayKernel.Geometry.Clay clay, int vertexIndex,
            int faceIndex, Vector3d curVector, Vector3d target,
            uint precInv)
        {
            var projectedDirection = ComputeProjectedDirection(clay, vertexIndex, faceIndex, curVector, precInv);
            var deviation = Vector3d.VectorAngle(projectedDirection, target);

            var angle = target.Length/Math.Cos(deviation);
            return projectedDirection*Math.Abs(angle);
        }

        /// <summary>
        /// A side of Outer combined with perFace gives every face its own group; any other
        /// combination goes through region splitting, and the simple mesh path is used whenever
        /// side is not Outer.
        /// </summary>
        internal static GroupResult ComputeSelectionOffset(ClayKernel.Geometry.Clay clay, List<int> faceIndices,
            bool perFace = false, Side side = Side.Inner, List<int> edgeIndices = null)
        {
            List<int> validEdgeIndices = new List<int>();
            // Only indices below the clay's edge count are kept.
            if (edgeIndices != null)
                foreach (var i in edgeIndices)
                    if (i < clay.Edges.Length)
                        validEdgeIndices.Add(i);

            GroupResult result;

            if (side == Side.Outer & perFace)
                result = BuildPerVertexOffset(clay, faceIndices, validEdgeIndices);
            else
            {
                var faceMask = BitArrayHelpers.ToBitArray(faceIndices, clay.Faces.Length);
                result = BuildMaskedOffset(clay, faceMask, validEdgeIndices,
                    side != Side.Outer);
            }
            return result;
        }

        /// <summary>
        /// Each face becomes a primary group on its own, and the edges converted from that single
        /// face form the matching secondary group at the same index.
        /// </summary>
        private static GroupResult BuildPerVertexOffset(ClayKernel.Geometry.Clay clay, List<int> faceIndices, List<int> edgeIndices = null)
        {
            List<List<int>> faceGroups = new List<List<int>>();
            List<List<int>> edgeGroups = new List<List<int>>();

            foreach (int faceIndex in faceIndices)
            {
                faceGroups.Add(new List<int>() { faceIndex });
                var selection = BitArrayHelpers.ConvertSelection(clay, ClayKernel.SelectionMode.Face, ClayKernel.SelectionMode.Edge, new List<int>() { faceIndex }, false);
                var faceSelection = selection;
                var edgeSelection = faceSelection;
                edgeGroups.Add(edgeSelection.Indices);
            }

            var groups = new ParameterGroupSet() { PrimaryGroups = faceGroups, SecondaryGroups = edgeGroups };

            // This path always builds the layered mesh.
            return BuildOffsetResult(clay, groups, edgeIndices, false);
        }

        private static GroupResult BuildMaskedOffset(ClayKernel.Geometry.Clay clay, BitArray faceMask,
            List<int> edgeIndices, bool simple)
        {
            // A fresh visit stamp is taken for each split.
            ParameterGroupSet regions = RegionTopology.SplitIntoRegions(clay, faceMask, clay.NextVisitStamp());
            // On a split error, the result carries only the message, with no clays or groups.
            if (regions.HasError)
            {
                return new GroupResult() { ErrorMessage = regions.ErrorMessage };
            }

            return BuildOffsetResult(clay, regions, edgeIndices, simple);
        }

        /// <summary>
        /// Collects the loops, builds one mesh and returns it with one record per ring built into
        /// buffers.
        /// </summary>
        private static GroupResult BuildOffsetResult(ClayKernel.Geometry.Clay clay, ParameterGroupSet groups, List<int> edgeIndices,
            bool simple)
        {
            RingBuildBuffers buffers = new RingBuildBuffers();
            List<List<List<int>>> loops;
            List<List<List<int>>> edgeLoops;

            // Flags marks which rings are closed; loops and edgeLoops are filled before either
            // mesh path runs.
            var flags = CollectLoopRegions
                (clay, groups, edgeIndices, out loops, out edgeLoops);

            ClayKernel.Geometry.Clay mesh;

            // In the simple path, loops and edgeLoops stay as CollectLoopRegions returned them.
            if (simple)
            {
                mesh = BuildSimpleOffsetMesh(clay, groups, buffers);
            }
            else
            {
                mesh = RebuildMeshFromLoops(clay, groups, buffers);
                // The layered path replaces loops and remaps edgeLoops in place, so both must be
                // read only after this call.
                SplitTopologyIntoLayers(ref mesh, groups.PrimaryGroups,
                    groups.SecondaryGroups, edgeIndices, out loops, ref edgeLoops, buffers);
            }

            // Loops are mapped through VertexMaps and edge loops through ReverseVertexMaps; both
            // map lists are filled by the mesh builders.
            var remappedLoops = RemapNestedIndices(loops, buffers.VertexMaps);
            var remappedEdgeLoops = RemapNestedIndices(edgeLoops, buffers.ReverseVertexMaps);

            var result = new GroupResult()
            {
                Clays = new[] { mesh },
                Groups =
                    CreateFaceRecords(loops, remappedLoops, edgeLoops, remappedEdgeLoops, buffers, flags)
            };
            return result;
        }

        private static ClayKernel.Geometry.Clay BuildSimpleOffsetMesh(ClayKernel.Geometry.Clay clay, ParameterGroupSet groups,
            RingBuildBuffers buffers)
        {
            ClayKernel.Geometry.Clay mesh = CreateSizedClay(clay, groups, true);
            BuildMeshGeometry(ref mesh, clay, 0, 0, 0, groups.PrimaryGroups, buffers);

            return mesh;
        }

        private static List<CurveRingData> CreateFaceRecords(List<List<List<int>>> loops,
            List<List<List<int>>> remappedLoops, List<List<List<int>>> edgeLoops,
            List<List<List<int>>> remappedEdgeLoops, RingBuildBuffers buffers, BitArray flags)
        {
            List<CurveRingData> records = new List<CurveRingData>();
            // The record count follows VertexIndexLists, so loops, edgeLoops and every other
            // buffer list need at least as many entries.
            for (int i = 0; i < buffers.VertexIndexLists.Count; i++)
            {
                List<List<int>> loop = loops[i];
                List<List<int>> remappedLoop = remappedLoops[i];
                List<List<int>> edgeLoop = edgeLoops[i];
                List<List<int>> remappedEdgeLoop = remappedEdgeLoops[i];
                List<int> vertexIndices = buffers.VertexIndexLists[i];
                List<int> sideIndices = buffers.SideIndexLists[i];
                List<int> topIndices = buffers.TopIndexLists[i];
                List<int> bottomIndices = buffers.BottomIndexLists[i];

                // A null flags array marks every ring as open.
                bool isClosed = flags != null && flags[i];

                var record = new CurveRingData(loop, remappedLoop, edgeLoop, remappedEdgeLoop, vertexIndices, sideIndices, topIndices, bottomIndices, isClosed);
                records.Add(record);
            }

            return records;
        }

        /// <summary>
        /// Splits the mesh, then remaps the buffer lists and edge loops by the three index sets the
        /// split returns.
        /// </summary>
        private static void SplitTopologyIntoLayers(ref ClayKernel.Geometry.Clay mesh,
            List<List<int>> faceGroups, List<List<int>> edgeGroups, List<int> edgeIndices,
            out List<List<List<int>>> loops, ref List<List<List<int>>> edgeLoops, RingBuildBuffers buffers)
        {
            TripleResult split = BuildSplitMesh(ref mesh, faceGroups, edgeGroups, edgeIndices);

            // Each index set is sorted in place before use, so remapping sees its indices in
            // ascending order.
            split.Triples.Item1.Sort();
            split.Triples.Item2.Sort();
            split.Triples.Item3.Sort();

            // The first set remaps the top index lists and vertex maps, the second the edge loops
            // and reverse maps, and the third the vertex index lists.
            RemapIndices(split.Triples.Item1,
                ref buffers.TopIndexLists);
            RemapIndices(split.Triples.Item1,
                ref buffers.VertexMaps);
            RemapIndices(split.Triples.Item2, ref edgeLoops);
            RemapIndices(split.Triples.Item2,
                ref buffers.ReverseVertexMaps);
            RemapIndices(split.Triples.Item3,
                ref buffers.VertexIndexLists);

            // Loops are rebuilt from the remapped edge loops, so they follow the split mesh.
            loops = CopyNestedIndices(mesh, edgeLoops);
        }

        /// <summary>
        /// Builds new outer and middle lists with the same shape as source.
        /// </summary>
        private static List<List<List<int>>> CopyNestedIndices(ClayKernel.Geometry.Clay mesh, List<List<List<int>>> source)
        {
            List<List<List<int>>> copy = new List<List<List<int>>>(source.Count);
            foreach (var value in source)
            {
                copy.Add(new List<List<int>>());
                foreach (var list in value)
                {
                    // Each innermost list goes through the flat-list overload, and its result is
                    // appended to the newest middle list.
                    copy.Last<List<List<int>>>().Add(CopyNestedIndices(mesh, list));
                }
            }

            return copy;
        }
    }
}
