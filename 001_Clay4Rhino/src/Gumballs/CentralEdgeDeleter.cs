/*
 * Places one point on each edge listed in a region topology built around a selected set of clay
 * edges, at a chosen distance from the selected end, then cuts the mesh through those points and,
 * if asked, deletes the selected edges. Execute first validates the selection, which fills the
 * pair table, the vertex mask, the outline curves, the selection segments and the distance cap.
 * The chosen PickStep, either a cursor pick or a typed distance, then fills offsetPoints through
 * ComputeOffsetPoints. With symmetry, the points and edges are mapped across the mirror before
 * ClayCutter runs, and the rebuilt object replaces the original in the document.
 */
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Gumballs
{
    /// <summary>
    /// Each instance serves one run: construct it with the object and edge indices, then call
    /// RunWithPointPick or RunWithOptions, which differ only in how the distance is obtained.
    /// </summary>
    class CentralEdgeDeleter
    {
        /// <summary>
        /// Added to the edge length when the distance exceeds it, so the parameter in
        /// GetOffsetPoint stays just under 1 instead of passing the far vertex.
        /// </summary>
        private const double OffsetPadding = 0.01;
        private readonly RhinoDoc doc;
        /// <summary>
        /// Selected edge indices plus a bit mask of the same edges, sized to the primitive clay's
        /// edge count; the topology, grouping and cutter calls take this pair.
        /// </summary>
        private readonly Tuple<List<int>, BitArray> selection;
        private readonly ClayObjectBase clayObject;
        private readonly SymmetryInfoV2 symmetryInfo;
        private List<PolylineCurve> previewCurves;
        /// <summary>
        /// Offset point per edge index found in edgePairs, rebuilt whole by ComputeOffsetPoints;
        /// under symmetry Execute swaps in the mirrored set.
        /// </summary>
        private Dictionary<int, Point3d> offsetPoints;
        /// <summary>
        /// Lookup table from BuildRegionTopology; code reads the first two edge indices of each
        /// entry, so every list needs at least two.
        /// </summary>
        private Dictionary<int, List<int>> edgePairs;
        /// <summary>
        /// One two-point polyline per selected edge, used to measure how far the cursor is from the
        /// selection.
        /// </summary>
        private HashSet<Polyline> selectedSegments;
        private Dictionary<int, List<PolylineCurve>> edgePairCurves;
        /// <summary>
        /// Shortest of the first two edges over all pairs; it is the upper limit of the typed
        /// distance in GetDistanceOption.
        /// </summary>
        private double minimumEdgeLength;
        private OptionToggle deleteCentralEdgeToggle;
        /// <summary>
        /// Vertices covered by the edge selection; GetOffsetPoint measures each edge from its end
        /// that is in this mask.
        /// </summary>
        private BitArray vertexMask;
        /// <summary>
        /// Distance step chosen by the Run methods; false means the user cancelled and Execute
        /// fails.
        /// </summary>
        private PickStep pickStep;
        public CentralEdgeDeleter(
          ClayObjectBase clayObject,
          List<int> edgeIndices,
          RhinoDoc doc)
        {
            this.clayObject = clayObject;
            this.symmetryInfo = this.clayObject.GetSymmetryInfo();
            // The mask length equals the edge count so indices from the selection can be set
            // directly.
            this.selection = new Tuple<List<int>, BitArray>(edgeIndices, ClayMeshing.BitArrayHelpers.ToBitArray(edgeIndices, clayObject.PrimitiveClay.Edges.Length));
            this.doc = doc;
        }
        /// <summary>
        /// Draws the offset segments in blue at thickness 3 over the red outlines of each pair's
        /// edges; previewCurves is built by UpdatePreview, which OnMouseMove calls.
        /// </summary>
        public void DrawPreview(
          object sender,
          GetPointDrawEventArgs e)
        {
            if (this.previewCurves.Count != 0)
            {
                foreach (PolylineCurve polylineCurve in this.previewCurves)
                    e.Display.DrawCurve(polylineCurve, System.Drawing.Color.Blue, 3);
            }
            foreach (KeyValuePair<int, List<PolylineCurve>> keyValuePair in this.edgePairCurves)
            {
                foreach (PolylineCurve curve in keyValuePair.Value)
                    e.Display.DrawCurve(curve, System.Drawing.Color.Red);
            }
        }

        public void OnMouseMove(
          object sender,
          GetPointMouseEventArgs e)
        {
            this.UpdatePreview(e.Point);
        }

        internal Result RunWithPointPick()
        {
            this.pickStep = new PickStep(this.PickDistancePoint);
            return this.Execute();
        }

        internal Result RunWithOptions()
        {
            this.pickStep = new PickStep(this.GetDistanceOption);
            return this.Execute();
        }

        /// <summary>
        /// Splits the selection into the inner loops reported by ComputeBoundaryLoops, each with
        /// its own mask sized like the selection mask. An error from the loop computation fails at
        /// once; otherwise it succeeds only when every loop gets a nonzero class from
        /// ClassifyFaceLoop, so no loops at all also succeeds.
        /// </summary>
        private static bool TrySplitIntoGroups(
          Clay mesh,
          Tuple<List<int>, BitArray> selection,
          bool keepBoundary,
          out List<Tuple<List<int>, BitArray>> groups)
        {
            groups = new List<Tuple<List<int>, BitArray>>();
            List<int> edgeIndices = selection.Item1;
            var boundaryLoops = ClayMeshing.RegionTopology.ComputeBoundaryLoops(mesh, edgeIndices);
            if (boundaryLoops.HasError)
                return false;
            foreach (List<int> loop in boundaryLoops.InnerIndices)
            {
                BitArray bitArray = new BitArray(selection.Item2.Count);
                foreach (int index in loop)
                    bitArray.Set(index, true);
                groups.Add(new Tuple<List<int>, BitArray>(loop, bitArray));
            }
            return groups.All<Tuple<List<int>, BitArray>>(group => ClayMeshing.RegionTopology.ClassifyFaceLoop(mesh, group.Item1, keepBoundary) != 0);
        }

        /// <summary>
        /// Checks the selection and, as side effects, fills vertexMask, edgePairs, edgePairCurves,
        /// minimumEdgeLength and selectedSegments, which every later step reads; on failure message
        /// holds the text Execute prints.
        /// </summary>
        private bool ValidateSelection(out string message)
        {
            Clay clay = this.clayObject.PrimitiveClay;
            message = "";
            // Under symmetry, a selection touching any edge listed in EdgeSymmetryBounds is
            // rejected as a whole.
            if (this.symmetryInfo.HasSymmetry && this.symmetryInfo.EdgeSymmetryBounds.Intersect<int>(this.selection.Item1).Count<int>() != 0)
            {
                message = Localize.sThe_selection_is_invalid;
                return false;
            }
            List<Tuple<List<int>, BitArray>> groups;
            if (!CentralEdgeDeleter.TrySplitIntoGroups(clay, this.selection, false, out groups))
            {
                message = Localize.sThe_selection_is_invalid;
                return false;
            }
            ClayMeshing.SelectionState vertexSelection = ClayMeshing.BitArrayHelpers.ResolveSelection(clay, SelectionMode.Edge, this.selection.Item1);
            this.vertexMask = vertexSelection.Bits;
            var topology = ClayMeshing.RegionTopology.BuildRegionTopology(clay, this.selection);
            if (topology.HasError)
            {
                message = topology.ErrorMessage;
                return false;
            }
            this.edgePairs = topology.LookupTable;
            this.edgePairCurves = this.BuildEdgePairCurves();
            // Returns the number of pair entries, not the number of segments it builds.
            int pairCount = this.BuildSelectedEdgeSegments();
            int halfPairCount = pairCount / 2;
            // A selection larger than half the pair count must match it exactly: with 10 pairs, 5
            // or fewer edges pass, 6 to 9 fail, 10 passes, 11 or more fail.
            if (this.selection.Item1.Count > halfPairCount)
            {
                if (this.selection.Item1.Count != pairCount)
                {
                    message = Localize.sThe_selection_is_invalid;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Prompts for a distance starting at 0 and limited to the range 0 to minimumEdgeLength,
        /// next to the delete toggle.
        /// </summary>
        private bool GetDistanceOption()
        {
            using (GetOption getOption = new GetOption())
            {
                getOption.AddOptionToggle(Localize.sDeleteCentralEdge, ref this.deleteCentralEdgeToggle);
                OptionDouble current = new OptionDouble(0.0, 0.0, this.minimumEdgeLength);
                int distanceIndex = getOption.AddOptionDouble(new LocalizeStringPair(StringTable.GetString(13366), Localize.sDistance), ref current);
                getOption.AcceptNothing(true);
                while (true)
                {
                    // Clicking the toggle prompts again; only setting the distance, pressing Enter
                    // or cancelling leaves the loop.
                    if (getOption.Get() == GetResult.Option && getOption.Option().Index != distanceIndex)
                        continue;
                    break;
                }
                // Anything but Enter or the distance option, such as Cancel, stops the command.
                if (getOption.Result() != GetResult.Nothing && getOption.Result() != GetResult.Option)
                    return false;
                // Enter without typing keeps 0, which puts each point on its edge's selected
                // vertex.
                this.ComputeOffsetPoints(current.CurrentValue);
            }
            return true;
        }

        /// <summary>
        /// Converts the cursor into a distance, the shortest gap from targetPoint to any selected
        /// segment; the extra double.MaxValue keeps Min from throwing when there are no segments.
        /// </summary>
        private void UpdatePreview(Point3d targetPoint)
        {
            this.previewCurves = new List<PolylineCurve>();
            double cursorDistance = this.selectedSegments.Select<Polyline, Point3d>(polyline => polyline.ClosestPoint(targetPoint)).Select<Point3d, double>(point => point.DistanceTo(targetPoint)).Concat<double>(new double[1]
            {
        double.MaxValue
            }).Min();
            this.ComputeOffsetPoints(cursorDistance);
            // For each pair, the preview segment joins the offset points on its first two edges.
            foreach (KeyValuePair<int, List<int>> edgePair in this.edgePairs)
            {
                foreach (int index in edgePair.Value)
                    this.previewCurves.Add(new PolylineCurve(new Point3d[2]
                    {
            this.offsetPoints[edgePair.Value[0]],
            this.offsetPoints[edgePair.Value[1]]
                    }));
            }
        }

        /// <summary>
        /// Starts from an empty table each call; an edge index shared by several pairs gets one
        /// point.
        /// </summary>
        private void ComputeOffsetPoints(double distance)
        {
            this.offsetPoints = new Dictionary<int, Point3d>();
            using (Dictionary<int, List<int>>.Enumerator enumerator = this.edgePairs.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    foreach (int key in enumerator.Current.Value)
                    {
                        if (!this.offsetPoints.ContainsKey(key))
                            this.offsetPoints.Add(key, this.GetOffsetPoint(key, distance));
                    }
                }
            }
        }

        /// <summary>
        /// Point pick snapped onto the object's mesh, so the clay object must be a MeshObject for
        /// the cast to succeed; the mouse handlers redraw the segments live.
        /// </summary>
        private bool PickDistancePoint()
        {
            using (GetPoint getPoint = new GetPoint())
            {
                getPoint.MouseMove += new EventHandler<GetPointMouseEventArgs>(this.OnMouseMove);
                getPoint.DynamicDraw += new EventHandler<GetPointDrawEventArgs>(this.DrawPreview);
                getPoint.Constrain(((MeshObject)this.clayObject).MeshGeometry, false);
                getPoint.PermitElevatorMode(0);
                getPoint.AddOptionToggle(Localize.sDeleteCentralEdge, ref this.deleteCentralEdgeToggle);
                GetResult getResult;
                // Toggle clicks return Option and loop; Enter or Cancel abort; only a picked point
                // ends the loop.
                do
                {
                    getResult = getPoint.Get();
                    if (getResult == GetResult.Nothing || getResult == GetResult.Cancel)
                        return false;
                }
                while (getResult != GetResult.Point);
                // Recomputes with the accepted point so offsetPoints matches it rather than the
                // last mouse move.
                this.UpdatePreview(getPoint.Point());
            }
            return true;
        }

        /// <summary>
        /// Runs validation, the distance step, the optional mirroring, the cut and the optional
        /// deletion in that order; each failure prints a message and returns before the document
        /// changes.
        /// </summary>
        private Result Execute()
        {
            string message;
            if (!this.ValidateSelection(out message))
            {
                RhinoApp.WriteLine(message);
                return Result.Failure;
            }
            // The toggle is reset to No on every run before the pick step adds it to its prompt.
            this.deleteCentralEdgeToggle = new OptionToggle(false, Localize.sNo, Localize.sYes);
            if (!this.pickStep())
                return Result.Failure;
            bool deleteCentralEdge = this.deleteCentralEdgeToggle.CurrentValue;
            Tuple<List<int>, BitArray> edgeSelection = this.selection;
            if (this.symmetryInfo.HasSymmetry)
            {
                Dictionary<int, Point3d> symmetricPoints;
                edgeSelection = this.BuildSymmetricSelection(out symmetricPoints);
                this.offsetPoints = symmetricPoints;
            }
            // The cut takes the clay from GetClay, the possibly mirrored edge selection and one
            // point per pair edge, and only its first resulting clay is used.
            ComputeResult splitResult = ClayMeshing.ClayCutter.BuildBreakSegments(this.clayObject.GetClay(), edgeSelection, this.offsetPoints);
            if (splitResult.HasError)
            {
                RhinoApp.WriteLine(splitResult.ErrorMessage);
                return Result.Failure;
            }
            Clay clay = splitResult.Clays[0];

            if (deleteCentralEdge)
            {
                // Deletion runs on the split clay with the edge indices from before the split.
                var deleteResult = ClayMeshing.ClayCutter.DeleteEdges(splitResult.Clays[0], edgeSelection.Item1);
                if (deleteResult.HasError)
                {
                    RhinoApp.WriteLine(deleteResult.ErrorMessage);
                    return Result.Failure;
                }
                clay = deleteResult.Clays[0];
            }
            // The new object keeps the old smooth level and symmetry info and replaces the
            // original under the same id.
            ClayObjectBase newObject = ClayMeshBuilder.CreateClayObject(clay, SelectionCallback.Instance.DominantVisualization, this.clayObject.SmoothLevel, this.clayObject.GetSymmetryInfo());
            this.doc.Objects.Replace(new ObjRef(this.clayObject.Id), (RhinoObject)newObject);
            // When the central edges stay, they are reselected; with symmetry the ids are first
            // expanded through the new object's symmetry map.
            if (!deleteCentralEdge)
            {
                if (this.symmetryInfo.HasSymmetry)
                {
                    SymmetryInfoV2 symmetryInfoV2 = newObject.GetSymmetryInfo();
                    List<int> selectedEdges = ClayMeshing.SymmetrySelector.BuildEdgeSymmetryMap(edgeSelection.Item1, newObject.GetClay().Edges.Length, symmetryInfoV2).CollectUniqueIds();
                    newObject.SetSelectedIndices(selectedEdges, true);
                }
                else
                    newObject.SetSelectedIndices(edgeSelection.Item1, true);
            }
            return Result.Success;
        }

        /// <summary>
        /// Copies offsetPoints and the selection across the mirror planes and returns the combined
        /// edge selection with its mask.
        /// </summary>
        private Tuple<List<int>, BitArray> BuildSymmetricSelection(
          out Dictionary<int, Point3d> symmetricPoints)
        {
            List<int> selectedEdges = this.selection.Item1;
            Clay clay = this.clayObject.GetClay();
            symmetricPoints = new Dictionary<int, Point3d>();
            Transform[] mirrorTransforms = this.symmetryInfo.GetMirrorTransforms(false);
            SymmetryGroupMap pointGroups = ClayMeshing.SymmetrySelector.BuildEdgeSymmetryMap(this.offsetPoints.Keys.ToList<int>(), clay.Edges.Length, this.symmetryInfo);
            foreach (KeyValuePair<int, List<SymmetryVertexRef>> keyValuePair in pointGroups)
            {
                int key = keyValuePair.Key;
                foreach (SymmetryVertexRef edgeSymmetryEntry in keyValuePair.Value)
                {
                    // The first point recorded for an edge id wins; later groups naming it are
                    // skipped.
                    if (!symmetricPoints.ContainsKey(edgeSymmetryEntry.Id))
                    {
                        Point3d point = new Point3d(this.offsetPoints[edgeSymmetryEntry.Id]);
                        // Group key 0 keeps the entry's own id and point; any other key files the
                        // point under the entry's first mapping and moves it by the mirror
                        // transform at that key.
                        int index = key == 0 ? edgeSymmetryEntry.Id : edgeSymmetryEntry.Mappings[0];
                        if (!symmetricPoints.ContainsKey(index))
                        {
                            if (key != 0)
                                point.Transform(mirrorTransforms[key]);
                            symmetricPoints.Add(index, point);
                        }
                    }
                }
            }
            SymmetryGroupMap edgeGroups = ClayMeshing.SymmetrySelector.BuildEdgeSymmetryMap(selectedEdges, clay.Edges.Length, this.symmetryInfo);
            List<int> edges = new List<int>();
            BitArray edgeMask = new BitArray(clay.Edges.Length);
            foreach (KeyValuePair<int, List<SymmetryVertexRef>> keyValuePair in edgeGroups)
            {
                int key = keyValuePair.Key;
                foreach (SymmetryVertexRef edgeSymmetryEntry in keyValuePair.Value)
                {
                    // Same id choice as for the points; the mask drops repeats so each edge
                    // appears once in the list.
                    int index = key == 0 ? edgeSymmetryEntry.Id : edgeSymmetryEntry.Mappings[0];
                    if (!edgeMask[index])
                    {
                        edgeMask[index] = true;
                        edges.Add(index);
                    }
                }
            }
            return new Tuple<List<int>, BitArray>(edges, edgeMask);
        }

        /// <summary>
        /// Returns the point at distance along the edge, measured from the end whose first vertex
        /// is in vertexMask, otherwise from the second vertex. Length 2, distance 0.5 gives
        /// parameter 0.25, a point 0.5 from the start; distance 3 on that edge turns the length
        /// into 3.01, giving about 0.997, close to the far vertex.
        /// </summary>
        private Point3d GetOffsetPoint(
          int edgeIndex,
          double distance)
        {
            Edge edge = this.clayObject.PrimitiveClay.Edges[edgeIndex];
            Line line = this.vertexMask[edge.I] ? new Line((Point3d)this.clayObject.PrimitiveClay.Vertices[edge.I].Location, (Point3d)this.clayObject.PrimitiveClay.Vertices[edge.J].Location) : new Line((Point3d)this.clayObject.PrimitiveClay.Vertices[edge.J].Location, (Point3d)this.clayObject.PrimitiveClay.Vertices[edge.I].Location);
            double edgeLength = this.clayObject.PrimitiveClay.Vertices[edge.I].Location.DistanceTo(this.clayObject.PrimitiveClay.Vertices[edge.J].Location);
            if (edgeLength < distance)
                edgeLength = distance + OffsetPadding;
            return line.PointAt(distance / edgeLength);
        }

        /// <summary>
        /// Builds a red outline pair for each entry from its first two edges and, in the same pass,
        /// lowers minimumEdgeLength from double.MaxValue to the shortest of those edges.
        /// </summary>
        private Dictionary<int, List<PolylineCurve>> BuildEdgePairCurves()
        {
            this.edgePairCurves = new Dictionary<int, List<PolylineCurve>>();
            this.minimumEdgeLength = double.MaxValue;
            foreach (KeyValuePair<int, List<int>> edgePair in this.edgePairs)
            {
                Point3d firstStart = (Point3d)this.clayObject.PrimitiveClay.Vertices[this.clayObject.PrimitiveClay.Edges[edgePair.Value[0]].I].Location;
                Point3d firstEnd = (Point3d)this.clayObject.PrimitiveClay.Vertices[this.clayObject.PrimitiveClay.Edges[edgePair.Value[0]].J].Location;
                Point3d secondStart = (Point3d)this.clayObject.PrimitiveClay.Vertices[this.clayObject.PrimitiveClay.Edges[edgePair.Value[1]].I].Location;
                Point3d secondEnd = (Point3d)this.clayObject.PrimitiveClay.Vertices[this.clayObject.PrimitiveClay.Edges[edgePair.Value[1]].J].Location;
                double firstLength = firstStart.DistanceTo(firstEnd);
                if (firstLength < this.minimumEdgeLength)
                    this.minimumEdgeLength = firstLength;
                double secondLength = secondStart.DistanceTo(secondEnd);
                if (secondLength < this.minimumEdgeLength)
                    this.minimumEdgeLength = secondLength;
                List<Point3d> firstPoints = new List<Point3d>();
                List<Point3d> secondPoints = new List<Point3d>();
                firstPoints.Add(firstStart);
                firstPoints.Add(firstEnd);
                secondPoints.Add(secondStart);
                secondPoints.Add(secondEnd);
                PolylineCurve firstCurve = new PolylineCurve(firstPoints);
                PolylineCurve secondCurve = new PolylineCurve(secondPoints);
                List<PolylineCurve> curves = new List<PolylineCurve>()
        {
          firstCurve,
          secondCurve
        };
                this.edgePairCurves.Add(edgePair.Key, curves);
            }
            return this.edgePairCurves;
        }

        /// <summary>
        /// Builds a segment per selected edge; since Polyline compares by reference, equal edges
        /// still add separate entries.
        /// </summary>
        private int BuildSelectedEdgeSegments()
        {
            int count = this.edgePairs.Count;
            this.selectedSegments = new HashSet<Polyline>();
            foreach (int index in this.selection.Item1)
            {
                Polyline segment = new Polyline();
                segment.Add((Point3d)this.clayObject.PrimitiveClay.Vertices[this.clayObject.PrimitiveClay.Edges[index].I].Location);
                segment.Add((Point3d)this.clayObject.PrimitiveClay.Vertices[this.clayObject.PrimitiveClay.Edges[index].J].Location);
                this.selectedSegments.Add(segment);
            }
            return count;
        }
        /// <summary>
        /// Signature of the distance step; true means offsetPoints has been filled.
        /// </summary>
        private delegate bool PickStep();
    }
}
