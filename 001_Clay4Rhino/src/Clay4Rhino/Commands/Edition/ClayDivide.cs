/*
 * Implements a Rhino command that divides clay meshes by cutting new edges and vertices into them.
 * RunCommand turns off the gumball and picks one of three paths from the current selection mode.
 * Scene mode, run interactively, starts a chained point-picking loop. Complete mode cuts each
 * selected object along an edge loop or builds a face from its selected edges. Other modes cut
 * between the selected vertices or split along a linear strip. Each path gets a new Clay from
 * ClayMeshing.ClayCutter, wraps it with ClayMeshBuilder.CreateClayObject and swaps it into the
 * document with doc.Objects.Replace; with nothing selected it lets the user pick on any clay
 * object instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Clay4Rhino.Input;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using SelectionMode = ClayKernel.SelectionMode;


namespace Clay4Rhino.Commands.Edition
{
    [System.Runtime.InteropServices.Guid("bb04c6e7-a6e2-4e47-9887-9c8539ebf7a6")]

    [HotKeysDefinition.HotKeysDefinition("FB2B6BBD-2F1C-44D5-B1CC-CD995F8E5D4F", DefaultModes.Both, UiCategory.EDITION,
        0, typeof(ClayDivide), nameof(Hotkey), nameof(HotkeyIcon), nameof(HotkeyTitle),
        // Default hotkey
        Keys.D, Keys.None)]

    public sealed class ClayDivide : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Set by every constructor call, so Instance returns the most recently constructed
        /// command, or null before any has been built.
        /// </summary>
        private static ClayDivide s_instance;

        public ClayDivide()
        {
            s_instance = this;
        }

        ///<summary>The only instance of the ClayDivide command.</summary>
        public static ClayDivide Instance
        {
            get { return s_instance; }
        }

        /// <summary> The command name as it appears on the Rhino command line. </summary>
        public override string EnglishName => Localization.Common._ClayDivide;

        public override string LocalName => Localization.Localize._ClayDivide;

        public override bool MandatoryEdit => true;

        /// <summary>
        /// The "_-" prefix asks Rhino for the English, command-line version of the command, so the
        /// hotkey runs it without a dialog.
        /// </summary>
        public static void Hotkey()
        {
            RunScriptHelper.Run("_-" + Localization.Common._ClayDivide, true, "");
        }

        public static string HotkeyTitle(Guid guid) => Localization.Localize.cDivide;

        public static Bitmap HotkeyIcon(Guid guid) => ImageResources.ICO_CLAYOO_EDITION_DIVIDE;

        /// <summary>
        /// Any base result other than Success, including a cancel, is reported as Failure before
        /// any state is changed.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            // The gumball stays off while the cut runs and is turned back on after dispatch; the
            // early return above happens before this, so no path leaves it disabled.
            GumballController.GetCurrent().SetEnabled(false, default(Plane));
            // Object mode has no sub-object selection to cut, so the object selection is cleared
            // and the mode set to Partial. This sends control to SelectedClaySubdivision with an
            // empty selection, which then falls back to GetDivisionDataAddVertex.
            if (SelectionCallback.Instance.SelectionMode == SelectionMode.Object)
            {
                doc.Objects.UnselectAll();
                SelectionCallback.Instance.SelectionMode = SelectionMode.Partial;
            }

            // Scene subdivision
            Result res;
            // A Scene-mode run that is not interactive matches neither test and goes to
            // SelectedClaySubdivision.
            if (SelectionCallback.Instance.SelectionMode == SelectionMode.Scene && mode == RunMode.Interactive)
            {
                res = SceneSubdivision(doc);
            }
            else if (SelectionCallback.Instance.SelectionMode == SelectionMode.Complete)
            {
                res = SceneSubdivision2(doc, mode);
            }
            else
            {
                res = SelectedClaySubdivision(doc, mode);
            }

            // Runs after every dispatch result, so the document is left with nothing selected
            // whether the cut succeeded or not.
            doc.Objects.UnselectAll();
            GumballController.GetCurrent().SetEnabled(true, default(Plane));
            Dispose();
            return res;
        }

        /// <summary> Subdivide a list of vertices </summary>
        private Result SelectedClaySubdivision(RhinoDoc doc, RunMode mode)
        {

            Dictionary<ClayObjectBase, Tuple<List<int>, BitArray>> elementDict = new Dictionary<ClayObjectBase, Tuple<List<int>, BitArray>>(); //tableau temporaire

            List<ClayObjectBase> selection = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            if (selection.Count == 0)
            {
                return GetDivisionDataAddVertex(doc, mode);
            }

            foreach (ClayObjectBase obj in selection)
            {
                elementDict.Add(obj, obj.GetSelectionData());
            }

            foreach (KeyValuePair<ClayObjectBase, Tuple<List<int>, BitArray>> entry in elementDict)
            {
                Tuple<List<int>, BitArray> clayVerticesIndices = entry.Key.GetSelectionData();
                // With symmetry the snapshot is used in place of the live selection data, so the
                // cut covers the symmetric copies too.
                if (entry.Key.GetSymmetryInfo().HasSymmetry)
                    clayVerticesIndices = entry.Key.GetSelectionSnapshot();
                Clay clay = entry.Key.GetClay();

                Result res;
                // Several vertices go to the strip split only if their edges form a single
                // connected face group and Linear accepts the layout; every other case cuts
                // between the vertices.
                if (clayVerticesIndices.Item1.Count == 1)
                {
                    res = ManageOneVertex(doc, entry, clay, clayVerticesIndices);
                }
                else if (ClayMeshing.RegionTopology.FindConnectedFaceGroups(clay, ClayMeshing.BitArrayHelpers.ConvertSelection(clay, SelectionMode.Vertex, SelectionMode.Edge, clayVerticesIndices.Item1).Indices).Count == 1)
                {
                    if (Linear(clay, clayVerticesIndices))
                        res = ManageLinearEdge(doc, entry, clay, clayVerticesIndices);
                    else
                        res = ManageOneVertex(doc, entry, clay, clayVerticesIndices);
                }
                else
                {
                    res = ManageOneVertex(doc, entry, clay, clayVerticesIndices);
                }
                if (res != Result.Success)
                    return res;
            }
            return Result.Success;
        }

        /// <summary>
        /// Builds one EdgeDivisionParameters per selected vertex that cuts across two of its edges
        /// at their midpoints, then applies all the cuts in one SplitClayByCuts call.
        /// </summary>
        private Result ManageLinearEdge(RhinoDoc doc, KeyValuePair<ClayObjectBase, Tuple<List<int>, BitArray>> entry, Clay clay,
            Tuple<List<int>, BitArray> clayVerticesIndices)
        {
            var subdivisionInfo = new List<EdgeDivisionParameters>();
            Dictionary<int, List<int>> commonEdge = new Dictionary<int, List<int>>();


            // For each selected vertex, commonEdge collects those of its edges that are also an
            // edge of a selected neighbour, i.e. the strip edges it touches. The first entry from
            // CollectNeighborVertices is skipped, and Item2 is indexed by vertex.
            foreach (int vIndex in clayVerticesIndices.Item1)
            {
                commonEdge.Add(vIndex, new List<int>());
                List<int> relatedEdges = clay.CollectNeighborVertices(vIndex, clay.NextVisitStamp()).Skip(1).ToList();
                List<int> valideEdge = new List<int>();
                for (int k = 0; k < relatedEdges.Count; k++)
                {
                    if (clayVerticesIndices.Item2[relatedEdges[k]])
                        valideEdge.Add(relatedEdges[k]);
                }

                for (int j = 0; j < clay.Vertices[vIndex].CurrentEdges; j++)
                {
                    int edge = clay.Vertices[vIndex].Edges[j];
                    foreach (int validEdge in valideEdge)
                        for (int i = 0; i < clay.Vertices[validEdge].CurrentEdges; i++)
                        {
                            if (clay.Vertices[validEdge].Edges[i] == edge)
                                commonEdge[vIndex].Add(edge);
                        }
                }
            }

            // A vertex at the end of the strip has only one strip edge, so the edge about half-way
            // round its edge list is added as the second one. Example with 4 edges: strip edge at
            // position 3, offset 2, 3+2 >= 4 so position 1 is used. Position 0 gives position 2.
            foreach (var vertex in commonEdge)
            {
                if (vertex.Value.Count == 1)
                {
                    int pairOrIndexedEdge;
                    int edgeIndexInVertex = 0;
                    for (int i = 0; i < clay.Vertices[vertex.Key].CurrentEdges; i++)
                        if (clay.Vertices[vertex.Key].Edges[i] == vertex.Value[0])
                            edgeIndexInVertex = i;
                    int indexedIndex = (int)clay.Vertices[vertex.Key].CurrentEdges / 2;

                    if (edgeIndexInVertex + indexedIndex >= clay.Vertices[vertex.Key].CurrentEdges)
                        pairOrIndexedEdge = clay.Vertices[vertex.Key].Edges[edgeIndexInVertex - indexedIndex];
                    else
                        pairOrIndexedEdge = clay.Vertices[vertex.Key].Edges[edgeIndexInVertex + indexedIndex];
                    vertex.Value.Add(pairOrIndexedEdge);
                }
            }

            // Each list is read at positions 0 and 1, so every selected vertex must have at least
            // two edges recorded by this point.
            foreach (var vertex in commonEdge)
            {
                var subdivisionDefinition = new EdgeDivisionParameters
                {
                    Clay = clay,
                    EdgeIndex1 = vertex.Value[0]
                };

                subdivisionDefinition.PBreak1 =
                    clay.GetEdgeMidpoint(subdivisionDefinition.EdgeIndex1);
                subdivisionDefinition.EdgeIndex2 = vertex.Value[1];
                subdivisionDefinition.PBreak2 =
                    clay.GetEdgeMidpoint(subdivisionDefinition.EdgeIndex2);

                subdivisionInfo.Add(subdivisionDefinition);
            }

            ComputeResult res = ClayMeshing.ClayCutter.SplitClayByCuts(
                clay,
                subdivisionInfo);

            if (res.HasError)
            {
                RhinoApp.WriteLine(res.ErrorMessage);
                return Result.Failure;
            }
            // Only the first clay returned by the cutter is kept; view mode, smooth level,
            // symmetry and attributes are carried over from the original object.
            ClayObjectBase newMesh = ClayMeshBuilder.CreateClayObject(res.Clays[0], entry.Key.ViewMode, entry.Key.SmoothLevel,
                                                                      entry.Key.GetSymmetryInfo());

            newMesh.Attributes = entry.Key.Attributes.Duplicate();
            bool reres = doc.Objects.Replace(new ObjRef(entry.Key.Id), newMesh);

            return Result.Success;
        }

        /// <summary>
        /// Cuts the clay between the listed vertices in one call and replaces the original object
        /// with the result.
        /// </summary>
        private Result ManageOneVertex(RhinoDoc doc, KeyValuePair<ClayObjectBase, Tuple<List<int>, BitArray>> entry, Clay clay,
            Tuple<List<int>, BitArray> clayVerticesIndices)
        {
            ComputeResult res = ClayMeshing.ClayCutter.CutBetweenVertices(
                clay,
                clayVerticesIndices.Item1);
            if (res.HasError)
            {
                RhinoApp.WriteLine(res.ErrorMessage);
                return Result.Failure;
            }
            ClayObjectBase newMesh = ClayMeshBuilder.CreateClayObject(res.Clays[0], entry.Key.ViewMode, entry.Key.SmoothLevel,
                                                                      entry.Key.GetSymmetryInfo());

            bool reres = doc.Objects.Replace(new ObjRef(entry.Key), newMesh);

            return Result.Success;
        }

        /// <summary>
        /// Handles Complete mode. Each selected object is handled from its selection snapshot,
        /// either by a user-picked division along an edge loop or by building a face from the
        /// selected edges.
        /// </summary>
        private Result SceneSubdivision2(RhinoDoc doc, RunMode mode)
        {
            Dictionary<ClayObjectBase, Tuple<List<int>, BitArray>> elementDict =
                new Dictionary<ClayObjectBase, Tuple<List<int>, BitArray>>(); //tableau temporaire

            List<ClayObjectBase> selection = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            if (selection.Count == 0)
                return GetDivisionDataAddVertex(doc, mode);
            foreach (ClayObjectBase clay in selection)
            {
                elementDict.Add(clay, clay.GetSelectionSnapshot());
            }

            foreach (KeyValuePair<ClayObjectBase, Tuple<List<int>, BitArray>> entry in elementDict)
            {
                // The edge region is grown from the first selected vertex only; an error in it
                // skips this object and leaves the others to be handled.
                List<int> firstVertex = new List<int> { entry.Value.Item1[0] };
                ClayMeshing.SelectionState loop = ClayMeshing.BitArrayHelpers.ExtractEdgeRegion(entry.Key.PrimitiveClay, firstVertex);
                if (loop.HasError)
                {
                    RhinoApp.WriteLine(loop.ErrorMessage);
                    continue;
                }

                // Except leaves the selected vertices not in the loop, so this holds when the
                // whole selection lies on the loop. Example: selection {3,7} and loop {3,7,9} give
                // an empty difference, so with two vertices the loop branch runs.
                if (!entry.Value.Item1.Except(loop.Indices).Any() && entry.Value.Item1.Count > 1)
                {
                    EdgeDivider divider = new EdgeDivider(new List<Clay> { entry.Key.PrimitiveClay }, mode,
                        new List<List<int>> { entry.Key.GetSelectionData().Item1 });
                    // A cancelled or empty pick skips this object only, while a cutter error below
                    // aborts the whole command.
                    if (!divider.PickDivisionParameters())
                        continue;
                    if (!(divider.DivisionParameters?.Count > 0))
                        continue;

                    DivisionParameterList parameters = new DivisionParameterList(divider.DivisionParameters);
                    SymmetryInfoV2 symmetry = entry.Key.GetSymmetryInfo();
                    // The division is picked on PrimitiveClay but applied to GetClay; with
                    // symmetry, BuildBreakPoints adds the matching break points on the symmetric
                    // parts.
                    if (symmetry.HasSymmetry)
                        parameters = parameters.BuildBreakPoints(entry.Key.GetClay(), symmetry);

                    ComputeResult res = ClayMeshing.ClayCutter.SplitClayByCuts(entry.Key.GetClay(), parameters);
                    if (res.HasError)
                    {
                        RhinoApp.WriteLine(res.ErrorMessage);
                        return Result.Failure;
                    }
                    ClayObjectBase newMesh = ClayMeshBuilder.CreateClayObject(res.Clays[0], entry.Key.ViewMode, entry.Key.SmoothLevel, symmetry);
                    newMesh.Attributes = entry.Key.Attributes.Duplicate();
                    bool reres = doc.Objects.Replace(new ObjRef(entry.Key.Id), newMesh);
                    continue;
                }

                // Otherwise the selected indices are handed to BuildFaceFromEdges, and the new
                // vertex indices it reports are not used further.
                ComputeResult vertexRes = ClayMeshing.ClayCutter.BuildFaceFromEdges(entry.Key.GetClay(), entry.Value.Item1, out int[] newVertices, null);
                if (vertexRes.HasError)
                {
                    RhinoApp.WriteLine(vertexRes.ErrorMessage);
                    return Result.Failure;
                }
                ClayObjectBase vertexMesh = ClayMeshBuilder.CreateClayObject(vertexRes.Clays[0], entry.Key.ViewMode, entry.Key.SmoothLevel,
                                                                             entry.Key.GetSymmetryInfo());
                vertexMesh.Attributes = entry.Key.Attributes.Duplicate();
                bool replaced = doc.Objects.Replace(new ObjRef(entry.Key.Id), vertexMesh);
            }

            return Result.Success;
        }

        /// <summary>
        /// Fallback when nothing is selected: the user picks a division on any clay object returned
        /// by GetObjects. SurfaceIndex from the divider picks the object that is cut.
        /// </summary>
        private Result GetDivisionDataAddVertex(RhinoDoc doc, RunMode mode)
        {
            List<ClayObjectBase> selection = DocumentTools.GetObjects<ClayObjectBase>(false, false);


            List<Clay> clayObjects = new List<Clay>();
            // selectionInfo runs parallel to selection and clayObjects, recording per index
            // whether that object has symmetry.
            var selectionInfo = new BitArray(selection.Count);
            int i = 0;
            foreach (var item in selection)
            {
                selectionInfo[i++] = item.GetSymmetryInfo().HasSymmetry;
                clayObjects.Add(item.PrimitiveClay);
            }


            EdgeDivider divider = new EdgeDivider(clayObjects, mode, null);
            if (!divider.PickDivisionParameters())
                return Result.Failure;
            if (!(divider.DivisionParameters?.Count > 0))
                return Result.Failure;

            int surfaceIndex = divider.SurfaceIndex;
            Clay clay = clayObjects[surfaceIndex];
            DivisionParameterList parameters = new DivisionParameterList(divider.DivisionParameters);
            SymmetryInfoV2 symmetry = selection[surfaceIndex].GetSymmetryInfo();
            // Objects without symmetry are cut on their PrimitiveClay. Symmetric ones switch to
            // GetClay, with break points built for the symmetric parts.
            if (selectionInfo[surfaceIndex])
            {
                clay = selection[surfaceIndex].GetClay();
                parameters = parameters.BuildBreakPoints(clay, symmetry);
            }

            ComputeResult res = ClayMeshing.ClayCutter.SplitClayByCuts(clay, parameters);
            if (res.HasError)
            {
                RhinoApp.WriteLine(res.ErrorMessage);
                return Result.Failure;
            }
            ClayObjectBase newMesh = ClayMeshBuilder.CreateClayObject(res.Clays[0], selection[surfaceIndex].ViewMode, selection[surfaceIndex].SmoothLevel,
                                                                      symmetry);
            bool reres = doc.Objects.Replace(new ObjRef(selection[surfaceIndex].Id), newMesh);

            return Result.Success;
        }

        /// <summary>
        /// Interactive chain of cuts: the first pick sets a start point, and each later pick cuts
        /// from the previous end point to the new one. The loop ends with Success when a pick is
        /// refused, and all cuts go to the object hit by the first pick.
        /// </summary>
        private Result SceneSubdivision(RhinoDoc doc)
        {
            EdgeDivisionParameters divisionParameters = new EdgeDivisionParameters();
            List<ClayObjectBase> selection = DocumentTools.GetObjects<ClayObjectBase>(false, false);
            List<Clay> clayObjects = new List<Clay>();
            for (int i = 0; i < selection.Count; i++)
            {
                clayObjects.Add(selection[i].PrimitiveClay);
            }

            GetPointOnEdgesToDivide gp = new GetPointOnEdgesToDivide(clayObjects);
            if (!gp.TryPick(ref divisionParameters))
                return Result.Failure;
            // A successful pick that leaves no parameters means the user chose nothing, which is
            // reported as Nothing rather than Failure.
            if (divisionParameters == null)
                return Result.Nothing;

            int surfaceIndex = gp.SurfaceIndex;
            while (true)
            {
                // clay keeps the pre-cut mesh of this step; the symmetry lookups below still index
                // into it.
                Clay clay = divisionParameters.Clay;
                Point3d anchor = new Point3d(gp.VertexPoint3D);
                gp = new GetPointOnEdgesToDivide(clay, divisionParameters);
                // The new getter is anchored at the last picked point, so the next segment is
                // dragged from where the previous cut ended.
                gp.DragAnchor = anchor;
                if (!gp.TryPick(ref divisionParameters))
                {
                    int unselres = doc.Objects.UnselectAll();
                    return Result.Success;
                }

                SymmetryInfoV2 symmetry = new SymmetryInfoV2(selection[surfaceIndex].GetSymmetryInfo());
                DivisionParameterList parameters = new DivisionParameterList(new[] { divisionParameters });
                if (symmetry.HasSymmetry)
                    parameters = parameters.BuildBreakPoints(selection[surfaceIndex].GetClay(), selection[surfaceIndex].GetSymmetryInfo());

                ComputeResult res = ClayMeshing.ClayCutter.SplitClayByCuts(selection[surfaceIndex].GetClay(), parameters);
                if (res.HasError)
                {
                    RhinoApp.WriteLine(res.ErrorMessage);
                    return Result.Failure;
                }

                // When the cut ended on an existing vertex its index is kept; otherwise the chain
                // continues from the last vertex of the new clay.
                int lastVertex = divisionParameters.IsVertex2 ? divisionParameters.VertexIndex2 : res.Clays[0].Vertices.Length - 1;
                ClayObjectBase newMesh = ClayMeshBuilder.CreateClayObject(res.Clays[0], selection[surfaceIndex].ViewMode, selection[surfaceIndex].SmoothLevel,
                                                                          symmetry);
                bool reres = doc.Objects.Replace(new ObjRef(selection[surfaceIndex].Id), newMesh);
                // The replaced object is stored back so the next iteration cuts the updated mesh
                // rather than the one just removed from the document.
                selection[surfaceIndex] = newMesh;

                // The next cut always starts at a vertex; which index depends on symmetry and on
                // whether this cut ended on an edge or a vertex.
                EdgeDivisionParameters next = new EdgeDivisionParameters
                {
                    Clay = newMesh.PrimitiveClay,
                    IsVertex1 = true
                };
                if (!newMesh.GetSymmetryInfo().HasSymmetry)
                {
                    next.VertexIndex1 = lastVertex;
                }
                else if (divisionParameters.EdgeIndex2 != -1)
                {
                    // If the end edge, looked up by the same index in the new clay, has lastVertex
                    // as an endpoint, that vertex is kept. Otherwise the edge's symmetry group is
                    // found and lastVertex is mapped to its primary-side index.
                    if (next.Clay.Edges[divisionParameters.EdgeIndex2].I == lastVertex || next.Clay.Edges[divisionParameters.EdgeIndex2].J == lastVertex)
                    {
                        next.VertexIndex1 = lastVertex;
                    }
                    else
                    {
                        SymmetryGroupMap edgeSymmetry = ClayMeshing.SymmetrySelector.BuildSymmetryMap(new List<int> { divisionParameters.EdgeIndex2 },
                            SelectionCallback.Instance.SelectionMode, symmetry, clay);
                        int symmetryIndex = edgeSymmetry.GetKeyList()[0];
                        List<int> mapped = ClayMeshing.SymmetrySelector.GetPrimarySymmetricIndices(new List<int> { lastVertex }, symmetryIndex,
                            newMesh.GetClay(), newMesh.GetSymmetryInfo(), SelectionMode.Scene);
                        next.VertexIndex1 = mapped[0];
                    }
                }
                else
                {
                    // When the cut ended on a vertex, symmetry group 0 keeps that vertex as is.
                    // Any other group takes the first mapping of its first reference and maps that
                    // vertex to the primary side.
                    SymmetryGroupMap vertexSymmetry = ClayMeshing.SymmetrySelector.BuildVertexSymmetryMap(new List<int> { divisionParameters.VertexIndex2 },
                        clay.Vertices.Length, symmetry);
                    int symmetryIndex = vertexSymmetry.GetKeyList()[0];
                    if (symmetryIndex == 0)
                    {
                        next.VertexIndex1 = divisionParameters.VertexIndex2;
                    }
                    else
                    {
                        SymmetryVertexRef reference = vertexSymmetry[symmetryIndex][0];
                        int vertex = reference.Mappings[0];
                        List<int> mapped = ClayMeshing.SymmetrySelector.GetPrimarySymmetricIndices(new List<int> { vertex }, symmetryIndex,
                            newMesh.GetClay(), newMesh.GetSymmetryInfo(), SelectionMode.Scene);
                        next.VertexIndex1 = mapped[0];
                    }
                }

                divisionParameters = next;
            }
        }

        /// <summary>
        /// Decides whether the selected vertices form a single open strip by counting, for each
        /// one, how many of its neighbours are also selected.
        /// </summary>
        private bool Linear(Clay c, Tuple<List<int>, BitArray> selection)
        {
            // Two vertices are expected to see one selected neighbour each, longer strips two, and
            // any vertex with more rejects the selection at once.
            int gridCount = selection.Item1.Count < 3 ? 1 : 2;
            int edgesRequired = selection.Item1.Count - 2;
            int index = 0;

            foreach (int vertex in selection.Item1)
            {
                List<int> edgesExteriorToVertex = c.CollectNeighborVertices(vertex, c.NextVisitStamp()).Skip(1).ToList();
                int count = 0;
                foreach (int edgeIndex in edgesExteriorToVertex)
                {
                    if (selection.Item2[edgeIndex])
                    {
                        count++;
                    }
                }

                if (count == gridCount)
                {
                    index++;
                }
                else if (count > gridCount)
                {
                    return false;
                }
            }

            // Example: four vertices in a row have 1, 2, 2, 1 selected neighbours. With gridCount
            // 2 this gives index 2, which meets edgesRequired 4-2=2, so the result is true. A
            // T-shape of four fails because its centre sees 3.
            if (index >= edgesRequired)
            {
                return true;
            }
            return false;
        }

    }
}
