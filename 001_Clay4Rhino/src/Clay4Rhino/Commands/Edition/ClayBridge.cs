/*
 * Runs an interactive bridge between two equal-length loops picked on one or two clay objects.
 * RunCommand validates the current selection through CheckObjects, which dispatches to CheckByEdge
 * or CheckBySurface by selection mode and asks the user to pick again if the check fails. It then
 * loads a BridgeViewModel and loops on the command line until Cancel or Enter. Command-line
 * options and panel edits both change the view model; the _changedFromPanel flag and posted custom
 * messages keep the two in step. On Enter the first object is replaced by the oriented result, and
 * any second object is deleted.
 */
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;
using ClayKernel.Geometry;
using Clay4Rhino.App;
using System.Windows;
using System.Collections.Generic;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.Geometry;
using System;
using Rhino.Display;
using System.Linq;
using System.Runtime.InteropServices;
using Gumballs;
using Utils;
using SelectionMode = ClayKernel.SelectionMode;

namespace Clay4Rhino.Commands.Edition
{
    /// <summary>
    /// Registers default hotkey B and names the static methods Hotkey, HotkeyIcon and HotkeyTitle
    /// of this class by string, so renaming any of them means updating this attribute.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition(
    "302FF980-4F7B-47C6-95F4-966F448618D2",
    HotKeysDefinition.DefaultModes.Item0,
    HotKeysDefinition.UiCategory.Item4,
    9,
    typeof(Clay4Rhino.Commands.Edition.ClayBridge),
    "Hotkey",
    "HotkeyIcon",
    "HotkeyTitle",
    System.Windows.Forms.Keys.B,
    System.Windows.Forms.Keys.None
)] //define the default hotkey
    [System.Runtime.InteropServices.Guid("69e05c15-3916-451c-82d3-9d2d37f493f0")]
    public sealed class ClayBridge : ClayBaseCommand<BridgeViewModel>
    {
        #region Members
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command.
        /// </summary>
        static ClayBridge _instance;
        /// <summary>
        /// Set to true just before a command-line option changes the view model, so that
        /// ViewModel_PropertyChanged swallows the next event instead of posting it back as a custom
        /// message; that handler clears it again.
        /// </summary>
        bool _changedFromPanel = false;
        /// <summary>
        /// Created once by InitOptions and kept afterwards, so the division count carries over
        /// between runs of the command.
        /// </summary>
        OptionInteger _opDivisions = null;
        /// <summary>
        /// Option indices returned by the AddOption calls; PopulateCommandLine reassigns them every
        /// time it rebuilds the option list.
        /// </summary>
        int _opBridgeModesId;
        int _opDivisionsId;
        int _opAlignId;
        /// <summary>
        /// Set to -1 when the Flip Curve option is not shown, so that no returned option index can
        /// match it.
        /// </summary>
        int _opFlipCurveId;
        /// <summary>
        /// List index cast straight to BridgeMode, so the order of the localized pairs must follow
        /// the enum values.
        /// </summary>
        int _opBridgeModeValue;
        LocalizeStringPair _opBridgeModes;
        #endregion

        #region Public interface
        public ClayBridge()
        {
            _instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static ClayBridge Instance
        {
            get
            {
                return _instance;
            }
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => LocalizationGlobal.Localization.Common._ClayBridge;

        public override string LocalName => LocalizationGlobal.Localization.Localize._ClayBridge;

        public override bool MandatoryEdit => true;
        public override bool ShowPanel => true;
        #endregion
        public static void Hotkey()
        {
            // Starts the command by its English name through a script, which is how the hotkey
            // launches it.
            App.RunScriptHelper.Run("_!_" + LocalizationGlobal.Localization.Common._ClayBridge, true, "");
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_EDITION_BRIDGE;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return LocalizationGlobal.Localization.Localize.cBridge;
        }

        #region Command line
        /// <summary>
        /// Rebuilds every option from scratch because the option set depends on the current bridge
        /// mode. It runs again after each custom message so the options follow changes made in the
        /// panel.
        /// </summary>
        protected override void PopulateCommandLine()
        {
            bool useCustomMessage = string.IsNullOrEmpty((string)_commandLine.CustomMessage());
            _commandLine.ClearCommandOptions();

            _opDivisionsId = _commandLine.AddOptionInteger(LocalizationGlobal.Localization.Localize.sSegments, ref _opDivisions);

            // Before a view model exists the mode defaults to Linear, so Flip Curve stays hidden.
            var mode = _viewModel == null ? BridgeMode.Linear : _viewModel.BridgeMode;
            //list
            _opBridgeModesId = _commandLine.AddOptionList(_opBridgeModes, LocalizedEnumCache.GetLocalizedPairs(typeof(BridgeMode)), _opBridgeModeValue);

            // Flip Curve is offered only in ByCurve mode.
            if (mode == BridgeMode.ByCurve)
                _opFlipCurveId = _commandLine.AddOption(new LocalizeStringPair("Flip Curve", ToCommandLineName(LocalizationGlobal.Localization.Localize.sFlip_Curve)));
            else _opFlipCurveId = -1;
            _opAlignId = _commandLine.AddOption(ToCommandLineName(LocalizationGlobal.Localization.Localize.sAlign));
        }
        #endregion

        #region Run command
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // A failure in the base command is reported as Cancel, whatever result it actually
            // returned.
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Cancel;
            // Only Object and Edge selection modes are supported here; any other mode is switched
            // to Object, and the selection is cleared first because it belongs to the old mode.
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Object &&
                SelectionCallback.Instance.SelectionMode != SelectionMode.Edge)
            {
                doc.Objects.UnselectAll();

                SelectionCallback.Instance.SelectionMode = SelectionMode.Object;
            }

            ClayObjectBase[] objects;
            List<List<int>> faces;
            FlagSet divData;


            // Uses the existing selection if it already passes CheckObjects; otherwise it prompts
            // once for a new pick and checks again. A second failure cancels the command.
            if (!CheckObjects(out objects, out faces, out divData))
            {
                string uMessage;
                if (SelectionCallback.Instance.SelectionMode == SelectionMode.Edge)
                    uMessage = LocalizationGlobal.Localization.Localize.sSelect_edges_and_press_Enter;
                else if (SelectionCallback.Instance.SelectionMode == SelectionMode.Object)
                    uMessage = LocalizationGlobal.Localization.Localize.sSelect_faces_to_bridge_and_press_enter;
                else
                { Dispose(); return Result.Cancel; }

                if (!DocumentTools.PickObjects(uMessage, SelectionCallback.Instance.SelectionMode, out _, 0, 0))
                { Dispose(); return Result.Cancel; }
                if (!CheckObjects(out objects, out faces, out divData))
                { Dispose(); return Result.Cancel; }
            }

            // Order matters: InitOptions creates the option objects that PopulateCommandLine
            // passes by reference, and the view model must exist before PopulateCommandLine reads
            // its BridgeMode.
            InitOptions();
            InitCommandLine(HotkeyTitle(Guid.Empty));
            _viewModel = new BridgeViewModel(doc);

            PopulateCommandLine();


            // The panel is shown only in interactive runs; scripted runs rely on the command line
            // alone.
            if (mode == RunMode.Interactive)
                ClayControlWpf.ShowHmi(new BridgeView(_viewModel), HotkeyTitle(Guid.Empty), ImageResources.ICO_CLAYOO_EDITION_BRIDGE);

            // Divisions is assigned before the handler is attached, so this first assignment does
            // not post a custom message.
            _viewModel.Divisions = _opDivisions.CurrentValue;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;

            try
            {
                // An ArgumentException from LoadObjects means the groups cannot be bridged, and
                // the command cancels.
                _viewModel.LoadObjects(objects, faces, divData);
            }
            catch (ArgumentException)
            {
                Dispose();
                return Result.Cancel;
            }
            int o2 = doc.Objects.UnselectAll();

            // The source objects stay hidden during the preview and are shown again after the
            // loop, whichever way the loop ends.
            DocumentTools.ShowOrHideObjects(doc, objects, false);
            GetResult res = GetResult.NoResult;

            // Cancel aborts the command; Nothing (Enter) accepts the bridge and leads to the
            // commit below.
            while (res != GetResult.Cancel && res != GetResult.Nothing)
            {

                res = _commandLine.Get();
                
                if (res == GetResult.Option)
                {
                    // Set before the view model is touched so that the resulting PropertyChanged
                    // is not echoed back as a custom message.
                    _changedFromPanel = true;
                    CommandLineOption v = _commandLine.Option();
                    if (v.Index == _opAlignId)
                    {
                        AlignCurve();
                    }
                    else if (v.Index == _opDivisionsId)
                    {
                        _viewModel.Divisions = _opDivisions.CurrentValue;
                    }
                    else if (v.Index == _opBridgeModesId)
                    {
                        // Reads the chosen list index and stores it so that the next
                        // PopulateCommandLine shows the same choice.
                        _opBridgeModeValue = _commandLine.Option().CurrentListOptionIndex;

                        _viewModel.BridgeMode = (BridgeMode)_opBridgeModeValue;
                    }
                    else if (v.Index == _opFlipCurveId)
                    {
                        _viewModel.ReverseCurve();
                    }
                }
                else if (res == GetResult.CustomMessage)
                {

                    // Custom messages are mostly property names posted by
                    // ViewModel_PropertyChanged. Align and Linear are handled here, and anything
                    // else goes to ProcessCustomMessage, whose result may also end the loop.
                    string msg = (string)_commandLine.CustomMessage();
                    if (msg == LocalizationGlobal.Localization.Common.sAlign)
                    {
                        AlignCurve();
                    }
                    else if (msg == "Linear")
                    {
                        _viewModel.BridgeMode = BridgeMode.Linear;
                    }
                    else
                    {
                        res = ProcessCustomMessage();
                    }
                    // Rebuilds the options so that Flip Curve appears or disappears when the mode
                    // was changed from the panel.
                    PopulateCommandLine();
                }
                doc.Views.Redraw();

            }

            DocumentTools.ShowOrHideObjects(doc, objects, true);

            _commandLine = null;

            // Commits only when the user accepted and the view model holds a result.
            if (res == GetResult.Nothing && _viewModel.ClayObjects != null)
            {
                // If orientation reports an error, the unoriented result is kept and still
                // committed.
                var computed = ClayMeshing.ClayCutter.OrientClay(_viewModel.ClayObjects[0].GetClay());
                if (!computed.HasError)
                {
                    _viewModel.ClayObjects[0] = ClayMeshBuilder.CreateClayObject(computed.Clays[0], _viewModel.ClayObjects[0].ViewMode, _viewModel.ClayObjects[0].SmoothLevel, _viewModel.ClayObjects[0].GetSymmetryInfo());

                }
                // The result replaces the first input in place; a second input object is deleted,
                // so only one object remains.
                bool replaced = doc.Objects.Replace(new ObjRef(objects[0].Id), _viewModel.ClayObjects[0]);
                if (objects.Length == 2)
                    doc.Objects.Delete(new ObjRef(objects[1].Id), true);
            }
            Dispose();
            
            // GetCommandResult maps the final get result to the command result.
            return GetCommandResult(res);
        }

        #region Select
        bool CheckBySurface(ClayObjectBase[] objects, out List<List<int>> groups, out FlagSet closeData)
        {        
            // FlagTwo always starts true and FlagOne false. FlagOne ends up true only when both
            // loops are Closed and all their indices are naked edges. FlagThree is set when both
            // loops share a state other than Closed.
            closeData = new FlagSet() { FlagTwo = true, FlagOne = false };
            var firstObject = objects[0];
            
            //get the two boundaries
            var secondObject = objects.Length == 2 ? objects[1] : firstObject;
            // Splits the selection of the first object into connected groups; the first group must
            // have a boundary loop to go on.
            groups = ClayMeshing.RegionTopology.FindConnectedFaceGroups(firstObject.PrimitiveClay, firstObject.GetSelectionData().Item1);

            var r = ClayMeshing.RegionTopology.ComputeBoundaryLoops(firstObject.PrimitiveClay, groups[0]);



            if (r.HasError || r.InnerIndices.Count == 0)
            {
                RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sSelection_must_be_loop);
                return false;
            }
            if (objects.Length == 2)
            {
                // With two objects, the second object's groups are appended. The list is padded
                // with an empty group when needed so that groups[1] can be indexed below.
                groups.AddRange(ClayMeshing.RegionTopology.FindConnectedFaceGroups(secondObject.PrimitiveClay, secondObject.GetSelectionData().Item1));
                if (groups.Count < 2)
                {
                    groups.Add(new List<int>());

                }
            }
            else
            {
                // A single object must supply at least two separate groups.
                if (groups.Count == 1)
                {
                    return false;
                }
            }
            r = ClayMeshing.RegionTopology.ComputeBoundaryLoops(secondObject.PrimitiveClay, groups[1]);
            if (r.HasError || r.InnerIndices.Count == 0)
            {
                RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sSelection_must_be_loop);
                return false;
            }

            // Both groups must have the same boundary state, or the selection is rejected.
            ClayMeshing.RegionTopology.BoundaryState check1 = ClayMeshing.RegionTopology.ClassifyFaceLoop(firstObject.PrimitiveClay, groups[0], true);
            ClayMeshing.RegionTopology.BoundaryState check2 = ClayMeshing.RegionTopology.ClassifyFaceLoop(secondObject.PrimitiveClay, groups[1], true);

            if (check1 == check2)
            {
                // For Closed loops, each index in both groups must appear among the boundary-edge
                // indices of its object. For example, group {3,7,9} passes against boundary
                // {3,7,8,9}, but adding 5 fails.
                if (check1 == ClayMeshing.RegionTopology.BoundaryState.Closed)
                {
                    closeData.FlagOne = true;
                    var allEdges = ClayMeshing.BitArrayHelpers.SelectWhere(firstObject.PrimitiveClay, ClayMeshing.BitArrayHelpers.IsBoundaryEdge).Indices;

                    foreach (var e in groups[0])
                    {
                        if (!allEdges.Contains(e))
                        {
                            closeData.FlagOne = false;
                            break;
                        }

                    }
                    if (!closeData.FlagOne)
                    {
                        RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sEdges_must_be_all_naked);
                        return false;
                    }
                    allEdges = ClayMeshing.BitArrayHelpers.SelectWhere(secondObject.PrimitiveClay, ClayMeshing.BitArrayHelpers.IsBoundaryEdge).Indices;
                    foreach (var e in groups[1])
                    {
                        if (!allEdges.Contains(e))
                        {
                            closeData.FlagOne = false;
                            break;
                        }

                    }
                    if (!closeData.FlagOne)
                    {
                        RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sEdges_must_be_all_naked);
                        return false;
                    }
                    
     

                }
                else
                {
                    // Both loops share the same state other than Closed, which is recorded in
                    // FlagThree.
                    closeData.FlagThree = true;
                }
            }
            else
            {
                RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sSelect_2_grous_same_number);

                return false;
            }

            return true;
        }

        bool CheckByEdge(ClayObjectBase[] objects, out List<List<int>> groups)
        {
            var obj = objects[0];


            // groups stays null when this method fails early; CheckObjects returns before using it
            // in that case.
            groups = null;
            // Splits the selected edges of the first object into loops, held in InnerIndices.
            var groupResult = ClayMeshing.RegionTopology.ComputeBoundaryLoops(obj.PrimitiveClay, obj.GetSelectionData().Item1);
            if (groupResult.HasError)
            {
                return false;
            }
            groups = groupResult.InnerIndices;
            // A single object must yield exactly two loops. With two objects this check is
            // skipped, because the second object's loops are appended below.
            if (groups.Count != 2)
            {
                if (objects.Length == 1)
                {
                    return false;
                }
            }
            // Replaces groups[0] with the first loop that ComputeBoundaryLoops returns for that
            // group.
            var result = ClayMeshing.RegionTopology.ComputeBoundaryLoops(obj.PrimitiveClay, groups[0]);
            if (result.HasError)
            {
                return false;
            }
            groups[0] = result.InnerIndices[0];
            if (objects.Length == 2)
            {
                // Appends the second object's loops and reduces groups[1] to its first loop in the
                // same way as groups[0].
                var groupResult2 = ClayMeshing.RegionTopology.ComputeBoundaryLoops(objects[1].PrimitiveClay, objects[1].GetSelectionData().Item1);
                if (groupResult2.HasError) { return false; }
                groups.AddRange(groupResult2.InnerIndices);
                result = ClayMeshing.RegionTopology.ComputeBoundaryLoops(objects[1].PrimitiveClay, groups[1]);
                if (result.HasError || result.InnerIndices.Count == 0)
                {
                    RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sSelection_must_be_loop);
                    return false;
                }
                groups[1] = result.InnerIndices[0];
                groupResult.OuterIndices.AddRange(groupResult2.OuterIndices);
            }
            else
            {
                // Single object: groups[1] is reduced to its first loop, just like groups[0].
                result = ClayMeshing.RegionTopology.ComputeBoundaryLoops(obj.PrimitiveClay, groups[1]);
                if (result.HasError || result.InnerIndices.Count == 0)
                {
                    RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sSelection_must_be_loop);
                    return false;
                }
                groups[1] = result.InnerIndices[0];
            }
            return true;
        }

        bool CheckObjects(out ClayObjectBase[] objects, out List<List<int>> groups, out FlagSet closeData)
        {
            objects = null;
            groups = null;
            // closeData keeps its default value on the CheckByEdge path, since only CheckBySurface
            // fills it.
            closeData = default(FlagSet);
            var selected = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            int count = selected.Count;
            // Only one or two selected clay objects are accepted.
            if (count == 0 || count > 2)
                return false;
            objects = selected.ToArray();

            // Object mode checks selected edges through CheckByEdge; any other mode goes through
            // CheckBySurface.
            if (SelectionCallback.Instance.SelectionMode == SelectionMode.Object)
            {
                if (!CheckByEdge(objects, out groups))
                    return false;
            }
            else
            {
                if (!CheckBySurface(objects, out groups, out closeData))
                    return false;
            }
            // Both paths must end with exactly two groups of equal count; for example, loops of 8
            // and 6 edges are rejected.
            if (groups.Count != 2)
            {
                RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sSelect_2_groups);//You must select two naked groups of edges
                return false;
            }
            if (groups[0].Count != groups[1].Count)
            {
                RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sSelection_same_edge_number);//The selected groups must contain the same number of edges 
                return false;
            }


            return true;

        }

        #endregion
        void AlignCurve()
        {
            // GetBridgePoints returns the points of each loop in order; the step from point 0 to
            // point 1 gives the direction arrow drawn for that loop.
            var pointPairs = _viewModel.GetBridgePoints();
            var direction = pointPairs.Item1[1] - pointPairs.Item1[0];

            direction.Unitize();

            // Saves the user's osnap settings and forces Point snapping so that picks land exactly
            // on bridge points, because AlignPoint matches points by exact equality. The saved
            // settings are restored at the end.
            bool enabled = Rhino.ApplicationSettings.ModelAidSettings.Osnap;
            var SnapModes = Rhino.ApplicationSettings.ModelAidSettings.OsnapModes;

            using (GetPoint gp = new GetPoint())
            {
                gp.ClearSnapPoints();
                var p1 = gp.AddSnapPoints(pointPairs.Item1.ToArray());
                var p2 = gp.AddSnapPoints(pointPairs.Item2.ToArray());

                Rhino.ApplicationSettings.ModelAidSettings.Osnap = true;
                Rhino.ApplicationSettings.ModelAidSettings.OsnapModes = Rhino.ApplicationSettings.OsnapModes.Point;
                gp.AcceptNothing(true);

                // Draws the current start of each loop, its direction arrow and the line linking
                // the two starts, so the user can see how the loops will pair.
                gp.DynamicDraw += delegate (object sender, GetPointDrawEventArgs e)
                {
                    e.Display.DrawPoint(pointPairs.Item1[0], Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor);
                    e.Display.DrawDirectionArrow(pointPairs.Item1[0], direction, Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor);
                    e.Display.DrawLine(pointPairs.Item1[0], pointPairs.Item2[0], Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor, 1);
                    var zEnd = pointPairs.Item2[1] - pointPairs.Item2[0];
                    zEnd.Unitize();
                    e.Display.DrawDirectionArrow(pointPairs.Item2[0], zEnd, Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor);

                    foreach (var cp in pointPairs.Item1)
                    {
                        e.Display.DrawPoint(cp, Rhino.ApplicationSettings.AppearanceSettings.TrackingColor);
                    }
                    foreach (var cp in pointPairs.Item2)
                    {
                        e.Display.DrawPoint(cp, Rhino.ApplicationSettings.AppearanceSettings.TrackingColor);
                    }


                };
                GetResult grRes = GetResult.NoResult;
                // Loops until Cancel or Enter. After each pick the points, direction and snap
                // points are refreshed, because the loop order has changed.
                while (grRes != GetResult.Cancel && grRes != GetResult.Nothing)
                {
                    grRes = gp.Get();
                    if (grRes == GetResult.Point)
                    {
                        var pickedPoint = gp.Point();

                        AlignPoint(pointPairs, pickedPoint);
                        pointPairs = _viewModel.GetBridgePoints();
                        direction = pointPairs.Item1[1] - pointPairs.Item1[0];
                        direction.Unitize();
                        gp.ClearSnapPoints();
                        p1 = gp.AddSnapPoints(pointPairs.Item1.ToArray());
                        p2 = gp.AddSnapPoints(pointPairs.Item2.ToArray());
                    }
                }
            }
            Rhino.ApplicationSettings.ModelAidSettings.Osnap=enabled;
            Rhino.ApplicationSettings.ModelAidSettings.OsnapModes= SnapModes;
            
        }

        void AlignPoint(Tuple<List<Rhino.Geometry.Point3d>,List< Rhino.Geometry.Point3d>> coordinates, Rhino.Geometry.Point3d pickedPoint)
        {
            // Looks up the picked point by exact equality in the first list. A point found in
            // neither list changes nothing.
            var pickedIndex = coordinates.Item1.IndexOf(pickedPoint);
            if (pickedIndex>-1){
                // Picking the point that is already first calls ClearBridge instead of rotating
                // the list.
                if (pickedIndex == 0)
                {
                    _viewModel.ClearBridge();
                    return;
                }

                // CircularList.SetFirst makes the picked point lead while keeping the order around
                // the loop; only the first loop's order changes.
                var list = new CircularList<Rhino.Geometry.Point3d>(coordinates.Item1);
                list.SetFirst(coordinates.Item1[pickedIndex]);
                _viewModel.SetBridgePoints(list.ToList(), coordinates.Item2);
                return;
            }
            // The second list is searched only when the point was not in the first.
            pickedIndex = coordinates.Item2.IndexOf(pickedPoint);
            if (pickedIndex > -1)
            {
                if (pickedIndex == 0)
                {
                    _viewModel.ClearBridge();
                    return;
                }
                var list = new CircularList<Rhino.Geometry.Point3d>(coordinates.Item2);
                list.SetFirst(coordinates.Item2[pickedIndex]);
                _viewModel.SetBridgePoints(coordinates.Item1,list.ToList());
            }
        }


        /// <summary>
        /// Runs only while _opDivisions is null, so the defaults apply once per instance. Divisions
        /// start at 1 with a lower limit of 1, and the mode index starts at 0.
        /// </summary>
        private void InitOptions()
        {
            if (_opDivisions == null)
            {
                _opDivisions = new OptionInteger(1, true, 1);
                _opBridgeModes=new LocalizeStringPair(LocalizationGlobal.Localization.Common.sBridgeMode, ToCommandLineName(LocalizationGlobal.Localization.Localize.sBridge_Mode));
                _opBridgeModeValue = 0;
            }
        }

        /// <summary>
        /// Mirrors panel changes into the command-line option values and posts the property name as
        /// a custom message. That wakes the Get loop in RunCommand, which then rebuilds the
        /// options.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change that started on the command line is swallowed here once, and the flag is
            // cleared for the next event.
            if (_changedFromPanel)
            {
                _changedFromPanel = false;
                return;
            }
            BridgeViewModel vm = (BridgeViewModel)sender;
            if (vm == null)
                return;
            _opDivisions.CurrentValue = vm.Divisions;
            _opBridgeModeValue = (int)_viewModel.BridgeMode;
            GetBaseClass.PostCustomMessage(e.PropertyName);

        }
        #endregion
    }
}
