/*
 * Welds selected mesh vertices of clay objects, within one object or across several, and writes
 * the results back into the Rhino document. RunCommand first gathers vertices through
 * GetClayObjectsSelection, which may open an extra vertex pick with Average and Weld toggles
 * (FullSelectionForCommand) and uses TrySelection to decide whether the tolerance path
 * (exactValue) applies. Based on the symmetry type, the result comes from GetAverageClayMesh, from
 * the interactive tolerance preview in GetMaxOrMinClayMesh, or from the midpoint computation in
 * GetPicViewClayMesh. The toggles, the mode flags and the preview list are instance fields shared
 * between these steps, and a successful run resets most of them at the end.
 * DynamicViewModelPropertyChanged must create the toggles before PopulateCommandLine or the
 * GetObject option calls use them.
 */
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using ClayKernel.Symmetry;
using ClayKernel.Symmetry.Selection;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Clay4Rhino.Commands.Edition
{
    [Guid("c1285065-2e8c-477c-9821-2532d031dfbd")]
    [HotKeysDefinition.HotKeysDefinition("0E827540-332A-452C-88AC-2DAA2B3D5D8E", DefaultModes.DorreTro, UiCategory.Edition, 7, typeof(ClayWeld), nameof(Hotkey), nameof(HotkeyIcon), nameof(HotkeyTitle), Keys.None, Keys.None)]
    public sealed class ClayWeld : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Starting value of the tolerance option; DynamicViewModelPropertyChanged gives that
        /// option the model absolute tolerance as its lower limit.
        /// </summary>
        private const double DefaultTolerance = 0.1;
        /// <summary>
        /// Each constructor call overwrites this, so Instance returns the most recently constructed
        /// command.
        /// </summary>
        private static ClayWeld m_instance;
        /// <summary>
        /// RunCommand sets this from the symmetry type. In the single-object branch of
        /// GetAverageClayMesh, false selects PrimitiveClay with DocumentSelection and true selects
        /// GetClay() with OperationSelection.
        /// </summary>
        private bool m_useAverage;
        /// <summary>
        /// PopulateCommandLine checks this for non-null to decide whether to offer Average/Weld or
        /// the tolerance option. It is set to null in GetMaxOrMinClayMesh and at the end of
        /// RunCommand.
        /// </summary>
        private OptionToggle m_AverageToggle;
        /// <summary>
        /// TrySelection sets this only for a single object with exactly two selected vertices.
        /// RunCommand queries the symmetry type only when it is true.
        /// </summary>
        private bool oneObjectOnly;
        /// <summary>
        /// Preview objects drawn by the DrawMe handlers. When this is null, nothing is drawn or
        /// added to the bounding box.
        /// </summary>
        private List<ClayObjectBase> preVisualizeClayObjects;
        /// <summary>
        /// Created once and never reset by RunCommand, so the last tolerance entered carries over
        /// to later runs on the same instance.
        /// </summary>
        private OptionDouble m_TolToggle;
        /// <summary>
        /// Backs the Weld toggle. Its CurrentValue becomes mergePointsAfterWelding.
        /// </summary>
        private OptionToggle m_UseMaxMin;

        public ClayWeld()
        {
            m_instance = this;
        }

        public static ClayWeld Instance => m_instance;

        public override string EnglishName => Localization.Common._ClayWeld;

        public override string LocalName => Localization.Localize._ClayWeld;

        public override bool MandatoryEdit => true;

        public static void Hotkey()
        {
            // The "_-" prefix makes Rhino run the English command name in its command-line form.
            App.RunScriptHelper.Run("_-" + Localization.Common._ClayWeld, true, "");
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cWeld;
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_EDITION_WELD;
        }

        /// <summary>
        /// Rebuilds the options from scratch. Average and Weld take priority over tolerance, and no
        /// option is shown when both fields are null.
        /// </summary>
        protected override void PopulateCommandLine()
        {
            _commandLine.ClearCommandOptions();
            if (m_AverageToggle != null)
            {
                int opAverage = _commandLine.AddOptionToggle(new Rhino.UI.LocalizeStringPair(ToCommandLineName(Localization.Common.sAverage), ToCommandLineName(Localization.Localize.sAverage)), ref m_AverageToggle);
                int opWeld = _commandLine.AddOptionToggle(new Rhino.UI.LocalizeStringPair(ToCommandLineName(Localization.Common.sWeld), ToCommandLineName(Localization.Localize.sWeld)), ref m_UseMaxMin);
            }
            else if (m_TolToggle != null)
            {
                int opTol = _commandLine.AddOptionDouble(new Rhino.UI.LocalizeStringPair(ToCommandLineName(Localization.Common.sTolerance), ToCommandLineName(Localization.Localize.sTolerance)), ref m_TolToggle);
            }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) == Result.Failure)
            {
                return Result.Failure;
            }

            // On failure the command disposes itself before returning, because none of the cleanup
            // at the end of this method runs.
            if (!GetClayObjectsSelection(out Dictionary<Guid, ObjectSelectionState> ClayObjectsSelected, out bool useAverage, out bool mergePointsAfterWelding, out bool exactValue))
            {
                RhinoApp.WriteLine(Localization.Localize.sWeld_canceled__wrong_selection);
                Dispose();
                return Result.Failure;
            }

            // Stays SingleSet unless oneObjectOnly is set, so multi-object and non-symmetric
            // selections take the SingleSet branch and copy symmetry info from the first object.
            SymmetrySelectionType typeSym = SymmetrySelectionType.SingleSet;

            SymmetryInfoV2 symInfo = SymmetryInfoV2.Empty;
            ComputeResult newMesh = null;
            if (oneObjectOnly)
            {
                // ElementAt(0) depends on the dictionary's enumeration order, which is the same
                // order used everywhere else in this class.
                var firstSel = ClayObjectsSelected.ElementAt(0);
                typeSym = GetTypeSym(firstSel.Value.ClayObjectSelected);
            }
            // Mixed symmetry sets: symInfo stays Empty, so rebuilt objects lose symmetry, and the
            // callback is told that symmetry was broken.
            if (typeSym == SymmetrySelectionType.MultipleSet)
            {
                m_useAverage = false;
                newMesh = exactValue ? GetMaxOrMinClayMesh(ClayObjectsSelected) : GetAverageClayMesh(ClayObjectsSelected, useAverage, mergePointsAfterWelding, false);
                SelectionCallback.Instance.SymmetryBroken = true;
            }
            else if (typeSym == SymmetrySelectionType.SingleSet)
            {
                m_useAverage = true;
                newMesh = exactValue ? GetMaxOrMinClayMesh(ClayObjectsSelected) : GetAverageClayMesh(ClayObjectsSelected, useAverage, mergePointsAfterWelding, false);
                var firstSel = ClayObjectsSelected.ElementAt(0);
                symInfo = firstSel.Value.ClayObjectSelected.GetSymmetryInfo();
            }
            else if (typeSym == SymmetrySelectionType.MultipleSetSymmetrycSelection)
            {
                // Symmetric pick of two vertices: GetPicViewClayMesh moves them to their midpoint.
                // Both flags are forced false so the replace loop below takes the per-object path
                // with newMesh.Clays[i].
                var firstSel = ClayObjectsSelected.ElementAt(0);
                newMesh = GetPicViewClayMesh(firstSel.Value.ClayObjectSelected);
                firstSel = ClayObjectsSelected.ElementAt(0);
                symInfo = firstSel.Value.ClayObjectSelected.GetSymmetryInfo();
                mergePointsAfterWelding = exactValue = false;
            }
            else
            {
                // Any other symmetry type uses the same computation with Empty symmetry info and
                // leaves m_useAverage as it was.
                newMesh = exactValue ? GetMaxOrMinClayMesh(ClayObjectsSelected) : GetAverageClayMesh(ClayObjectsSelected, useAverage, mergePointsAfterWelding, false);
            }

            if (newMesh.HasError)
            {
                RhinoApp.WriteLine(newMesh.ErrorMessage);
                Dispose();
                return Result.Failure;
            }

            // Without merging or the tolerance path, the result holds one clay per selected object
            // in selection order, and object i is replaced by Clays[i]. Otherwise everything was
            // joined into Clays[0]. With objects A, B and C, A and B are deleted and C is replaced
            // by the joined mesh.
            for (int i = 0; i < ClayObjectsSelected.Count; i++)
            {
                var selection = ClayObjectsSelected.ElementAt(i);
                var meshSelected = selection.Value.ClayObjectSelected;
                if (!(mergePointsAfterWelding || exactValue))
                {

                    var geoResult = ClayMeshBuilder.CreateClayObject(newMesh.Clays[i], SelectionCallback.Instance.DominantVisualization, meshSelected.SmoothLevel, symInfo);

                    var replace = RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(selection.Key), geoResult);
                }
                else
                {
                    if (i == ClayObjectsSelected.Count - 1)
                    {
                        // The joined mesh goes through OffsetClay at the model absolute tolerance.
                        // If that call reports an error, the unprocessed Clays[0] is used instead.
                        var newResultGeo = ClayMeshing.ClayCutter.OffsetClay(newMesh.Clays[0], RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                        ClayObjectBase geo;
                        if (!(newResultGeo.HasError))
                        {
                            geo = ClayMeshBuilder.CreateClayObject(newResultGeo.Clays[0], SelectionCallback.Instance.DominantVisualization, meshSelected.SmoothLevel, symInfo);
                        }
                        else
                        {
                            geo = ClayMeshBuilder.CreateClayObject(newMesh.Clays[0], SelectionCallback.Instance.DominantVisualization, meshSelected.SmoothLevel, symInfo);
                        }

                        var replace = RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(meshSelected.Id), geo);
                    }
                    else
                    {
                        var deleteFromClayMesh = RhinoDoc.ActiveDoc.Objects.Delete(new ObjRef(meshSelected.Id), true);
                    }
                }
            }

            // Resets the shared state so the next run starts without leftover toggles. m_TolToggle
            // is deliberately kept.
            _commandLine?.Dispose();
            m_AverageToggle = null;
            m_UseMaxMin = null;
            oneObjectOnly = false;
            Dispose();

            var deselect = RhinoDoc.ActiveDoc.Objects.UnselectAll();
            return Result.Success;
        }

        //DEFINING THE SELECTION!!!!!
        private bool GetClayObjectsSelection(out Dictionary<Guid, ObjectSelectionState> selection, out bool useAverage, out bool mergePointsAfterWelding, out bool exactValue)
        {
            // initializing variables
            useAverage = true; //default
            mergePointsAfterWelding = true; //default
            exactValue = false; //default

            // starting by testing whose already selected
            if (SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Component)
            {
                // In component mode, vertices that were already selected before the command
                // started are tried first.
                var preSelected = DocumentTools.GetSelectedObjects<ClayObjectBase>();
                if (preSelected.Count > 0)
                {
                    selection = ObjectSelectionState.CreateSelectionStates(preSelected);
                    if (TrySelection(selection, out exactValue)) return true;

                    // A single preselected vertex is not enough, so the user is asked for more
                    // vertices with the Average/Weld options.
                    if (WhichTypeOfSelection(selection))
                    {
                        return FullSelectionForCommand(ref selection, ref useAverage, ref mergePointsAfterWelding, ref exactValue);
                    }
                }
            }

            // Clears any preselection that was rejected so it does not mix into the new pick.
            RhinoDoc.ActiveDoc.Objects.UnselectAll();

            //Calls preselection of vertices
            if (!DocumentTools.PickObjects(Localization.Localize.sSelect_points_for_welding, ClayKernel.SelectionMode.Component, out selection, 1, 0))
            {
                return false;
            }
            if (TrySelection(selection, out exactValue)) return true;
            if (WhichTypeOfSelection(selection))
            {
                return FullSelectionForCommand(ref selection, ref useAverage, ref mergePointsAfterWelding, ref exactValue);
            }
            // Given the cases handled by TrySelection and WhichTypeOfSelection, this point is
            // reached only with an empty selection, so the method returns false.
            exactValue = true;
            return selection.Count > 0;
        }

        /// <summary>
        /// True only for exactly one object with exactly one selected vertex, the case that needs
        /// further vertices before welding.
        /// </summary>
        private bool WhichTypeOfSelection(Dictionary<Guid, ObjectSelectionState> selection)
        {
            if (selection.Count == 1)
            {
                return selection.ElementAt(0).Value.DocumentSelection.Count == 1;
            }
            return false;
        }

        /// <summary>
        /// Runs a second vertex pick on top of an existing selection, then merges the new picks
        /// into it and reclassifies the result with TrySelection. useAverage is forced false, so
        /// the Average toggle starts off while Weld starts from the incoming
        /// mergePointsAfterWelding.
        /// </summary>
        private bool FullSelectionForCommand(ref Dictionary<Guid, ObjectSelectionState> selection, ref bool useAverage, ref bool mergePointsAfterWelding, ref bool exactValue)
        {
            useAverage = false;
            DynamicViewModelPropertyChanged(useAverage, mergePointsAfterWelding, exactValue);
            // Paired with the call that passes false after the pick. Both run on every path out of
            // the pick loop.
            DocumentTools.SetClayObjectsState(true);

            //Saving selection mode and selecting components
            bool keepSelectionMode = SelectionCallback.Instance.IsSelectionActive;
            ClayKernel.SelectionMode selectionMode = SelectionCallback.Instance.SelectionMode;
            // The current selection mode and active flag are saved here and restored after the
            // loop, whatever the pick result.
            if (selectionMode != ClayKernel.SelectionMode.Component)
            {
                SelectionCallback.Instance.SelectionMode = ClayKernel.SelectionMode.Component;
            }
            SelectionCallback.Instance.IsSelectionActive = true;

            GetObject gos = new GetObject();
            gos.SubObjectSelect = true;
            // These settings keep the earlier vertex selected and keep new picks in the document,
            // because the merged selection is read back from the document afterwards, not from
            // gos.
            gos.DeselectAllBeforePostSelect = false;
            gos.EnablePreSelect(false, true);
            gos.EnableClearObjectsOnEntry(false);
            gos.EnableUnselectObjectsOnExit(false);
            gos.GeometryFilter = Rhino.DocObjects.ObjectType.MeshVertex;
            // Enter yields GetResult.Nothing, which ends the loop without cancelling, so the picks
            // made so far are still merged.
            gos.AcceptNothing(true);
            gos.SetCommandPrompt(Localization.Localize.sSelect_points_for_welding);

            int opAverage = gos.AddOptionToggle(new Rhino.UI.LocalizeStringPair(ToCommandLineName(Localization.Common.sAverage), ToCommandLineName(Localization.Localize.sAverage)), ref m_AverageToggle);
            int opWeld = gos.AddOptionToggle(new Rhino.UI.LocalizeStringPair(ToCommandLineName(Localization.Common.sWeld), ToCommandLineName(Localization.Localize.sWeld)), ref m_UseMaxMin);

            GetResult res = GetResult.NoResult;
            // Option clicks return GetResult.Option and keep the loop going. Only Cancel, Nothing
            // or a completed object pick ends it.
            while (res != GetResult.Cancel && res != GetResult.Nothing && res != GetResult.Object)
            {
                // Asks for at least two vertices; a maximum of 0 means no upper limit.
                res = gos.GetMultiple(2, 0);
                if (res == GetResult.Option)
                {
                    // The toggles are read only on option events, and they become the caller's
                    // flags through the ref parameters.
                    useAverage = m_AverageToggle.CurrentValue;
                    mergePointsAfterWelding = m_UseMaxMin.CurrentValue;
                }
            }

            var retreivedSel = ObjectSelectionState.CreateSelectionStates(DocumentTools.GetSelectedObjects<ClayObjectBase>());

            // Restoring settings
            if (selectionMode != ClayKernel.SelectionMode.Component)
            {
                SelectionCallback.Instance.SelectionMode = selectionMode;
            }
            SelectionCallback.Instance.IsSelectionActive = keepSelectionMode;
            DocumentTools.SetClayObjectsState(false);

            // Settings are restored before this check, so cancelling leaves the selection mode as
            // it was.
            if (res == GetResult.Cancel) return false;

            // Vertices on an object that was already selected are merged into its state. Objects
            // picked for the first time are added as new entries.
            foreach (var keyValue in retreivedSel)
            {
                if (selection.ContainsKey(keyValue.Key))
                {
                    selection[keyValue.Key].MergeSelectionFrom(keyValue.Value);
                }
                else
                {
                    selection.Add(keyValue.Key, keyValue.Value);
                }
            }

            if (TrySelection(selection, out exactValue)) return true;

            return false;
        }

        /// <summary>
        /// Decides whether a selection can be welded. One object with two vertices, or two objects
        /// with one vertex each, is accepted with exactValue false. Any other selection with more
        /// than one object, or whose first object does not have exactly one vertex, is accepted
        /// with exactValue true; for example, one object with three vertices takes the tolerance
        /// path. An empty selection, or one object with one vertex, is rejected.
        /// </summary>
        private bool TrySelection(Dictionary<Guid, ObjectSelectionState> selection, out bool exactValue)
        {
            exactValue = false;

            if (selection.Count == 0) return false;

            var selEntry = selection.ElementAt(0).Value;

            var listComps = selEntry.DocumentSelection; //<- always return a list of the selected vertices

            if (selection.Count == 1)
            {

                if (listComps.Count == 2)
                {
                    // Only a SymmetricClayObject with two vertices triggers the symmetry
                    // classification in RunCommand.
                    oneObjectOnly = (selEntry.ClayObjectSelected is SymmetricClayObject) ? true : false;
                    return true;
                }
            }
            if (selection.Count == 2)
            {
                var listComps2 = selection.ElementAt(1).Value.DocumentSelection;
                if (listComps.Count == 1)
                {
                    if (listComps2.Count == 1)
                    {
                        return true;
                    }
                }
            }

            if (selection.Count > 1 || listComps.Count != 1)
            {
                exactValue = true;
                return true;
            }
            else return false;

        }

        private ClayKernel.Symmetry.Selection.SymmetrySelectionType GetTypeSym(ClayObjectBase obj)
        {
            // Builds a symmetry map from the object's selected vertex indices, its vertex count
            // and its symmetry info, then classifies the selection from that map.
            var symDetect = ClayMeshing.SymmetrySelector.BuildVertexSymmetryMap(obj.GetSelectionData().Item1, obj.GetClay().Vertices.Length, obj.GetSymmetryInfo());
            return symDetect.GetSelectionType();
        }

        /// <summary>
        /// Prepares the input in one of three ways and then welds. With several objects and merging
        /// or exactValue, all meshes are joined into one. With neither flag, each object keeps its
        /// own mesh and vertex list. Otherwise the first object alone is used. The result is either
        /// the per-object meshes or one mesh passed through OffsetClay.
        /// </summary>
        private ComputeResult GetAverageClayMesh(Dictionary<Guid, ObjectSelectionState> selection, bool useAverage, bool mergePointsAfterWelding, bool exactValue)
        {
            ClayKernel.Geometry.Clay mesh = null;
            List<int> vertSel = null;
            ClayKernel.Geometry.Clay[] meshes = null;
            List<List<int>> vertMiddleSel = null;
            KeyValuePair<Guid, ObjectSelectionState> el;

            // Objects are joined one at a time without welding. Each later object's vertex indices
            // are shifted by the vertex count accumulated so far: if the first mesh has 100
            // vertices, vertex 5 of the second becomes 105.
            if (selection.Count > 1 && (mergePointsAfterWelding || exactValue))
            {
                el = selection.ElementAt(0);
                mesh = new ClayKernel.Geometry.Clay(el.Value.ClayObjectSelected.PrimitiveClay);
                el = selection.ElementAt(0);
                vertSel = new List<int>(el.Value.DocumentSelection);

                for (int i = 1; i < selection.Count; i++)
                {
                    el = selection.ElementAt(i);
                    foreach (var c in el.Value.DocumentSelection)
                    {
                        vertSel.Add(c + mesh.Vertices.Length);
                    }

                    var WeldClayObject = ClayMeshing.ClayCutter.JoinClays(new ClayKernel.Geometry.Clay[2] { mesh, el.Value.ClayObjectSelected.PrimitiveClay }, weld: false, useVertexMap: false);
                    if (WeldClayObject.HasError)
                    {
                        WeldClayObject.ErrorMessage = Localization.Localize.sWeld_Error_ + WeldClayObject.ErrorMessage;
                        return WeldClayObject;
                    }
                    mesh = WeldClayObject.Clays[0];
                }
            }
            else if (!mergePointsAfterWelding && !exactValue)
            {
                // One mesh and one vertex list per object, kept index-aligned so that group i
                // belongs to meshes[i].
                vertMiddleSel = new List<List<int>>();
                meshes = new ClayKernel.Geometry.Clay[selection.Count];
                for (int i = 0; i < selection.Count; i++)
                {
                    el = selection.ElementAt(i);
                    meshes[i] = el.Value.ClayObjectSelected.PrimitiveClay;
                    vertMiddleSel.Add(el.Value.DocumentSelection);
                }
            }
            else
            {
                el = selection.ElementAt(0);
                mesh = new ClayKernel.Geometry.Clay((m_useAverage == false) ? el.Value.ClayObjectSelected.PrimitiveClay : el.Value.ClayObjectSelected.GetClay());
                el = selection.ElementAt(0);
                vertSel = (m_useAverage == false) ? el.Value.DocumentSelection : el.Value.OperationSelection;
            }

            // On the tolerance path, the selected vertices go straight to OffsetClay with the
            // user's tolerance, and the averaging steps below are skipped.
            if (exactValue)
            {
                return ClayMeshing.ClayCutter.OffsetClay(mesh, m_TolToggle.CurrentValue, vertSel);
            }

            if (!mergePointsAfterWelding)
            {
                if (useAverage)
                {
                    // WeldGroups receives all groups together and returns new meshes in place of
                    // the input array.
                    var result = ClayMeshing.ClayCutter.WeldGroups(meshes, vertMiddleSel);
                    if (result.HasError)
                    {
                        result.ErrorMessage = Localization.Localize.sWeld_Error_ + result.ErrorMessage;
                        return result;
                    }
                    meshes = result.Clays;
                }
                else
                {
                    // Without averaging, the target is the last vertex of the last group. Every
                    // vertex in the other groups is moved onto it: groups [3,7] and [12] move
                    // vertices 3 and 7 of the first mesh to vertex 12 of the second.
                    var indexAverage = vertMiddleSel[vertMiddleSel.Count - 1][vertMiddleSel[vertMiddleSel.Count - 1].Count - 1];
                    for (int j = 0; j < vertMiddleSel.Count - 1; j++)
                    {
                        for (int k = 0; k < vertMiddleSel[j].Count; k++)
                        {
                            meshes[j].Vertices[vertMiddleSel[j][k]].Location = meshes[vertMiddleSel.Count - 1].Vertices[indexAverage].Location;
                        }
                    }
                }
            }
            else if (useAverage)
            {
                // Merged mesh with averaging: CollapseVertices reduces the selected vertices, and
                // an error keeps the localized weld error prefix.
                var result = ClayMeshing.ClayCutter.CollapseVertices(mesh, vertSel);
                if (result.HasError)
                {
                    result.ErrorMessage = Localization.Localize.sWeld_Error_ + result.ErrorMessage;
                    return result;
                }
                mesh = result.Clays[0];
            }
            else
            {
                // Merged mesh without averaging: every selected vertex moves to the last one
                // selected, so selection [4,9,2] moves vertices 4 and 9 onto vertex 2.
                for (int j = 0; j < vertSel.Count - 1; j++)
                {
                    mesh.Vertices[vertSel[j]].Location = mesh.Vertices[vertSel[vertSel.Count - 1]].Location;
                }
            }

            if (!mergePointsAfterWelding)
            {
                return new ComputeResult { Clays = meshes };
            }

            // The merged mesh is passed through OffsetClay at the model absolute tolerance with
            // the selected vertex indices.
            return ClayMeshing.ClayCutter.OffsetClay(mesh, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, vertSel);
        }

        /// <summary>
        /// Adds the preview meshes to the viewport bounding box so clipping and zoom extents
        /// include them.
        /// </summary>
        void DrawMe(object sender, CalculateBoundingBoxEventArgs e)
        {
            if (preVisualizeClayObjects != null)
            {
                foreach (ClayObjectBase ClayObject in preVisualizeClayObjects)
                {
                    e.IncludeBoundingBox(ClayObject.MeshGeometry.GetBoundingBox(true));
                }
            }
        }

        /// <summary>
        /// Draws each preview object during PostDrawObjects while the tolerance loop is running.
        /// </summary>
        void DrawMe(object sender, DrawEventArgs e)
        {
            if (preVisualizeClayObjects != null)
            {
                foreach (ClayObjectBase ClayObject in preVisualizeClayObjects)
                {
                    ClayObject.DrawPreview(e);
                }
            }
        }

        /// <summary>
        /// Replaces the preview list with one object per result clay, using the global smooth level
        /// from Settings.
        /// </summary>
        private void CreatePreVisualize(ComputeResult resultErr, SymmetryInfoV2 symInfo)
        {
            preVisualizeClayObjects = new List<ClayObjectBase>();
            for (int i = 0; i < resultErr.Clays.Length; i++)
            {
                preVisualizeClayObjects.Add(ClayMeshBuilder.CreateClayObject(resultErr.Clays[i], SelectionCallback.Instance.DominantVisualization, ClaySettings.SmoothLevel, symInfo));
            }

        }

        private void DynamicViewModelPropertyChanged(bool useAverage, bool mergePointsAfterWelding, bool exactValue)
        {
            //updating the variable only to use the preview stuff
            if (exactValue)
            {
                // The tolerance option is created only once, so later calls keep its current
                // value.
                if (m_TolToggle == null)
                {
                    m_TolToggle = new OptionDouble(DefaultTolerance, true, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                }
            }
            else
            {
                // The toggles are recreated on every call, which resets them to the values passed
                // in.
                m_AverageToggle = new OptionToggle(useAverage, Localization.Localize.sNo, Localization.Localize.sYes);
                m_UseMaxMin = new OptionToggle(mergePointsAfterWelding, Localization.Localize.sNo, Localization.Localize.sYes);
            }
        }

        /// <summary>
        /// Needs exactly two selected vertex indices; any other count returns an error result with
        /// a string-table message.
        /// </summary>
        private ComputeResult GetPicViewClayMesh(ClayObjectBase clayObjectSelected)
        {
            var clayMeshSelected = clayObjectSelected.PrimitiveClay;
            var vertIndexes = clayObjectSelected.GetSelectionData().Item1;
            if (vertIndexes.Count != 2)
            {
                var error = new ComputeResult();
                error.ErrorMessage = StringTable.GetString(12919);
                return error;
            }

            // Midpoint of the two vertices: (0,0,0) and (2,4,6) sum to (2,4,6), and halving gives
            // (1,2,3).
            var newPoint = new Point3d(clayMeshSelected.Vertices[vertIndexes[0]].Location) + new Point3d(clayMeshSelected.Vertices[vertIndexes[1]].Location);
            newPoint = newPoint / 2;
            // The midpoint is written to the first index of the selection snapshot on a copy of
            // GetClay(), and that single mesh is the whole result.
            var dupIndex = clayObjectSelected.GetSelectionSnapshot().Item1;
            var result = new ClayKernel.Geometry.Clay(clayObjectSelected.GetClay());
            result.Vertices[dupIndex[0]].Location = ClayMeshing.PointExtensions.ToPoint3f(newPoint);
            return new ComputeResult { Clays = new ClayKernel.Geometry.Clay[] { result } };
        }

        /// <summary>
        /// Interactive tolerance weld. It shows only the tolerance option, previews the result in
        /// place of the hidden originals, recomputes on every option change, and on Enter returns
        /// the last result. On Cancel it returns an error result, which RunCommand prints before
        /// failing.
        /// </summary>
        private ComputeResult GetMaxOrMinClayMesh(Dictionary<Guid, ObjectSelectionState> ClayObjectsSelection)
        {
            InitCommandLine(Localization.Localize.cWeld);
            DynamicViewModelPropertyChanged(false, false, true);
            // Nulling the toggles makes PopulateCommandLine offer only the tolerance option.
            m_AverageToggle = null;
            m_UseMaxMin = null;
            PopulateCommandLine();

            SymmetryInfoV2 symInfo = null;
            foreach (var v in ClayObjectsSelection.Values)
            {
                // Keeps the first non-null symmetry info found in selection order for the preview
                // objects.
                if (symInfo == null)
                {
                    symInfo = v.ClayObjectSelected.GetSymmetryInfo();
                }
            }

            ComputeResult resultMesh = GetAverageClayMesh(ClayObjectsSelection, false, false, true);
            if (resultMesh.HasError) return resultMesh;

            CreatePreVisualize(resultMesh, symInfo);
            // These handlers stay attached for the loop only, and every exit below removes all
            // three.
            DisplayPipeline.PostDrawObjects += DrawMe;
            DisplayPipeline.CalculateBoundingBox += DrawMe;
            DisplayPipeline.CalculateBoundingBoxZoomExtents += DrawMe;

            foreach (var keyValue in ClayObjectsSelection)
            {
                // The originals are hidden so only the preview is visible. Every exit shows them
                // again.
                var hide = RhinoDoc.ActiveDoc.Objects.Hide(keyValue.Key, true);
            }
            GetResult res = GetResult.NoResult;
            while (res != GetResult.Cancel && res != GetResult.Nothing)
            {
                RhinoDoc.ActiveDoc.Views.Redraw();
                res = _commandLine.Get();
                if (res == GetResult.Option)
                {
                    // An option event means the tolerance changed, so the weld is recomputed and
                    // the preview rebuilt.
                    resultMesh = GetAverageClayMesh(ClayObjectsSelection, false, false, true);
                    if (resultMesh.HasError)
                    {
                        foreach (var keyValue in ClayObjectsSelection)
                        {
                            var show = RhinoDoc.ActiveDoc.Objects.Show(keyValue.Key, true);
                        }
                        DisplayPipeline.PostDrawObjects -= DrawMe;
                        DisplayPipeline.CalculateBoundingBox -= DrawMe;
                        DisplayPipeline.CalculateBoundingBoxZoomExtents -= DrawMe;
                        return resultMesh;
                    }
                    CreatePreVisualize(resultMesh, symInfo);
                }
            }

            foreach (var keyValue in ClayObjectsSelection)
            {
                var show = RhinoDoc.ActiveDoc.Objects.Show(keyValue.Key, true);
            }
            DisplayPipeline.PostDrawObjects -= DrawMe;
            DisplayPipeline.CalculateBoundingBox -= DrawMe;
            DisplayPipeline.CalculateBoundingBoxZoomExtents -= DrawMe;
            // Clearing the list stops any pending draw from showing a stale preview.
            preVisualizeClayObjects = null;
            if (res != GetResult.Cancel)
            {
                return resultMesh;
            }

            var retMesh = new ComputeResult();
            retMesh.ErrorMessage = StringTable.GetString(12954);

            return retMesh;
        }
    }
}
