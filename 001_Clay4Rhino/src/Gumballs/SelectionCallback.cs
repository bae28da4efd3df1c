/*
 * Handles mouse selection of clay objects in Rhino viewports, as one shared instance. A click
 * picks whole objects or vertices, faces or edges, a drag does window or crossing selection, and a
 * double-click selects a group. Setting IsActive subscribes or unsubscribes the command, document,
 * undo and display events, and also switches hotkeys and the gumball. In component modes, mouse
 * down fills pendingPicks with the hits that tie for best depth. Mouse up copies them into
 * releasedPicks, which a following double-click reads, then empties pendingPicks. Around top-level
 * plug-in commands the gumball is switched off and afterwards restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Clay4Rhino.DocObjects;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;
using SelectionMode = ClayKernel.SelectionMode;
using VisualizationMode = ClayKernel.VisualizationMode;
using WinForms = System.Windows.Forms;

namespace Gumballs
{
    internal class SelectionCallback : MouseCallback
    {
        /// <summary>
        /// A mouse-up within 2 viewport pixels of the mouse-down counts as a click, not a drag. For
        /// example, down at (10,10) and up at (11,12) are about 2.24 apart, so window selection
        /// runs.
        /// </summary>
        private const double DragThreshold = 2d;
        /// <summary>
        /// Component hits whose depth is within 0.01 of the best depth count as ties and are all
        /// kept in pendingPicks.
        /// </summary>
        private const double DepthTolerance = 0.01;

        /// <summary>
        /// Created on first read of Instance and then reused.
        /// </summary>
        private static SelectionCallback instance;

        /// <summary>
        /// May be null; UpdateHotkeys and OnEndCommand then skip all hotkey switching.
        /// </summary>
        internal HotKeys.HotKeysManager Hotkeys;
        internal SelectionState2 PickSettings;
        /// <summary>
        /// Follows the value last passed to HookEvents; the mouse handlers check it before doing
        /// any selection work.
        /// </summary>
        internal bool IsSelectionActive;
        /// <summary>
        /// Recomputed after each selection event from the view modes of the selected clay objects;
        /// it keeps its old value when nothing is selected.
        /// </summary>
        internal VisualizationMode DominantVisualization;
        // Set by the plug-in: its licence, whether its sculpt mode is on, and the work plane state
        // it keeps with the document.
        internal IXVANOR.UI.LicenseManager Licensing;
        internal bool Sculpting;
        internal int HideWP;

        private readonly ViewportModeToolbar toolbar;
        /// <summary>
        /// Ids of clay objects that were not selected when a merge-open began; ClearState drops the
        /// set.
        /// </summary>
        private HashSet<Guid> unselectedBeforeMerge;
        /// <summary>
        /// Gumball state saved when a top-level plug-in command begins and restored when it ends;
        /// it starts as true.
        /// </summary>
        private bool gumballWasEnabled;
        /// <summary>
        /// Stays Plane.Unset unless the starting command is ClaySetViewMode and the gumball was on,
        /// in which case it holds the gumball's work plane.
        /// </summary>
        private Plane gumballPlane;
        private SelectionMode selectionMode;
        private bool symmetryBroken;
        /// <summary>
        /// Snapshot of pendingPicks taken at mouse up, with face and vertex indices already mapped;
        /// it is null until the first mouse up.
        /// </summary>
        private Dictionary<Guid, PickedComponent> releasedPicks;
        /// <summary>
        /// Replaced on each component mouse-down and emptied at every mouse up by
        /// CommitControlPicks.
        /// </summary>
        private Dictionary<Guid, PickedComponent> pendingPicks;
        /// <summary>
        /// Anchor of the drag rectangle; its X also decides between window and crossing picking.
        /// </summary>
        private System.Drawing.Point mouseDownPoint;
        /// <summary>
        /// True between the begin and end events of an undo or redo; it is only tracked while the
        /// callback is active.
        /// </summary>
        private bool inUndoRedo;

        /// <summary>
        /// Assigning IsActive = false here runs the full disable path. Removing handlers that were
        /// never added has no effect on C# events. UpdateHotkeys returns at once because the static
        /// field is still null while this constructor runs.
        /// </summary>
        private SelectionCallback()
        {
            gumballWasEnabled = true;
            toolbar = new ViewportModeToolbar();
            GumballController.GetCurrent();
            IsActive = false;
            pendingPicks = new Dictionary<Guid, PickedComponent>();
        }

        /// <summary>
        /// Lazily creates the single instance on first access.
        /// </summary>
        internal static SelectionCallback Instance
        {
            get
            {
                if (instance == null)
                    instance = new SelectionCallback();
                return instance;
            }
        }

        internal bool IsActive
        {
            get { return base.Enabled; }
            // The order is events, then hotkeys, then the gumball, so the handlers are in place
            // before the gumball is enabled or disabled with a default plane.
            set
            {
                base.Enabled = value;
                HookEvents(value);
                UpdateHotkeys(value);
                GumballController.GetCurrent().SetEnabled(value, default(Plane));
            }
        }

        /// <summary>
        /// While the pointer is over the mode toolbar, mouse down and move pass straight to the
        /// base class.
        /// </summary>
        internal bool IsPointerOverToolbar
        {
            get { return toolbar.IsOverToolbar; }
        }

        internal SelectionMode SelectionMode
        {
            get { return selectionMode; }
            set { selectionMode = value; }
        }

        internal bool SymmetryBroken
        {
            get { return symmetryBroken; }
            set { symmetryBroken = value; }
        }

        /// <summary>
        /// Forgets the picks of the document that was left.
        /// </summary>
        internal void ClearState()
        {
            pendingPicks.Clear();
            // releasedPicks is null until the first mouse up, hence the null-conditional call.
            releasedPicks?.Clear();
            unselectedBeforeMerge = null;
            symmetryBroken = false;
        }

        /// <summary>
        /// Deselection that happens while a gumball is being dragged does not refresh the gumball.
        /// </summary>
        public void OnObjectsDeselected(object sender, RhinoObjectSelectionEventArgs e)
        {
            if (!IsActive || GumballController.AnyGumballMoving())
                return;
            RefreshEditing();
        }

        public void Deactivate()
        {
            IsActive = false;
        }

        /// <summary>
        /// Returns early while the delete command is replacing objects. During undo or redo,
        /// neither notification nor refresh happens, but the dominant view mode is still
        /// recomputed.
        /// </summary>
        public void OnObjectsSelected(object sender, RhinoObjectSelectionEventArgs e)
        {
            if (Command.InCommand() && Clay4Rhino.Commands.Edition.ClayooDelete.Instance.IsReplacingObjects)
                return;
            if (IsActive && !inUndoRedo)
            {
                if (e.Selected)
                    NotifySelectedObjects(e.RhinoObjects);
                RefreshEditing();
            }
            UpdateDominantVisualization();
        }

        /// <summary>
        /// Refreshes each distinct clay object once, using a set of ids to skip repeats. For
        /// example, three input objects where two share a clay id and one is not clay give one
        /// refresh. The raised event carries every clay object currently selected in the document,
        /// not only the input, and is raised only when the input held at least one clay object.
        /// </summary>
        internal void NotifySelectedObjects(RhinoObject[] objects)
        {
            var seen = new HashSet<Guid>();
            var clayObjects = new List<ClayObjectBase>(objects.Length);
            foreach (RhinoObject rhinoObject in objects)
            {
                var clayObject = rhinoObject as ClayObjectBase;
                if (clayObject == null || seen.Contains(clayObject.Id))
                    continue;
                seen.Add(clayObject.Id);
                clayObject.RefreshSelection();
                clayObjects.Add(clayObject);
            }
            if (clayObjects.Any())
                Clay4Rhino.App.ClayEvents.RaiseClayooObjectsSelected(DocumentTools.GetSelectedObjects<ClayObjectBase>(), SelectionMode);
        }

        internal void OnAllObjectsDeselected(object sender, RhinoDeselectAllObjectsEventArgs e)
        {
            if (!IsActive)
                return;
            if (!GumballController.AnyGumballMoving())
                RefreshEditing();
        }

        /// <summary>
        /// Does nothing while the gumball is applying its own changes; otherwise it re-activates
        /// the gumball with a default plane.
        /// </summary>
        internal void RefreshEditing()
        {
            GumballController gumball = GumballController.GetCurrent();
            if (!gumball.IsApplyingChanges)
                gumball.Activate(false, default(Plane));
        }

        /// <summary>
        /// Commands whose ids match here keep the gumball state untouched in OnBeginCommand and
        /// OnEndCommand.
        /// </summary>
        private static bool IsGumballCommand(Guid commandId)
        {
            return commandId == Clay4Rhino.Commands.ClayGumballToggle.Instance.Id
                || commandId == Clay4Rhino.Commands.ClaySetGumballMode.Instance.Id
                || commandId == Clay4Rhino.Commands.ClaySetGumballOrigin.Instance.Id
                || commandId == Clay4Rhino.Commands.ClayRecordHistoryHelper.Instance.Id;
        }

        private void OnBeginCommand(object sender, CommandEventArgs e)
        {
            // Only top-level commands are handled; nested commands (stack length above 1) are
            // ignored.
            if (Command.GetCommandStack().Length > 1)
                return;
            // When the starting command matches this string-table name and clay objects are
            // selected, the plug-in's own delete command runs scripted on the active document.
            if (e.CommandEnglishName == StringTable.GetString(17588))
            {
                if (DocumentTools.GetSelectedObjects<ClayObjectBase>().Count > 0)
                    Clay4Rhino.Commands.Edition.ClayooDelete.Instance.RunFromHost(RhinoDoc.ActiveDoc, RunMode.Scripted);
            }
            else if (e.CommandPluginName == StringTable.GetString(9204) && !IsGumballCommand(e.CommandId))
            {
                // For the plug-in's other commands, the gumball state is saved and the gumball is
                // disabled for the command's duration.
                gumballWasEnabled = GumballController.GetCurrent().Enabled;
                gumballPlane = Plane.Unset;
                if (gumballWasEnabled && e.CommandId == Clay4Rhino.Commands.ClaySetViewMode.Instance.Id)
                    gumballPlane = GumballController.GetCurrent().GetWorkPlane();
                GumballController.GetCurrent().SetEnabled(false, default(Plane));
            }
        }

        private void OnEndCommand(object sender, CommandEventArgs e)
        {
            if (Command.GetCommandStack().Length > 1)
                return;
            // A stack of exactly one command is required here, so an empty stack skips the restore
            // block but still runs the checks below.
            if (e.CommandPluginName == StringTable.GetString(9204) && Command.GetCommandStack().Length == 1)
            {
                // The symmetry warning is shown once, after any plug-in command other than
                // ClaySetViewMode, and the flag is then cleared.
                if (e.CommandId != Clay4Rhino.Commands.ClaySetViewMode.Instance.Id && SymmetryBroken)
                {
                    WinForms.MessageBox.Show(
                        LocalizationGlobal.Localization.Localize.sSymmetry_has_been_broken_use_undo_to_recover,
                        LocalizationGlobal.Localization.Localize.cSymmetry,
                        WinForms.MessageBoxButtons.OK,
                        WinForms.MessageBoxIcon.Asterisk);
                    SymmetryBroken = false;
                }
                if (!IsGumballCommand(e.CommandId))
                    GumballController.GetCurrent().SetEnabled(gumballWasEnabled, gumballPlane);
                RhinoDoc.ActiveDoc.Views.Redraw();
            }

            string name = e.CommandEnglishName;
            // After any command whose English name matches one of these string-table entries, the
            // gumball is activated with a default plane.
            if (name.Equals(StringTable.GetString(13726))
                || name.Equals(StringTable.GetString(17601))
                || name.Equals(StringTable.GetString(17588))
                || name.Equals(StringTable.GetString(17610))
                || name.Equals(StringTable.GetString(17619))
                || name.Equals(StringTable.GetString(17628))
                || name.Equals(StringTable.GetString(17637))
                || name.Equals(StringTable.GetString(17650))
                || name.Equals(StringTable.GetString(17661)))
            {
                GumballController.GetCurrent().Activate(true, default(Plane));
            }

            // Hotkeys disabled temporarily by the toggle command stay off until a different
            // command ends. Capture then resumes in Clay mode when active, otherwise in Rhino
            // mode.
            if (Hotkeys != null && Hotkeys.TemporarilyDisableHotkeys
                && e.CommandId != Clay4Rhino.Commands.ClayTemporarilyDisableHotkeys.Instance.Id)
            {
                Hotkeys.EnableCapture(IsActive ? HotKeysDefinition.DefaultModes.Clay : HotKeysDefinition.DefaultModes.Rhino);
                Hotkeys.TemporarilyDisableHotkeys = false;
            }
        }

        /// <summary>
        /// Adds the basic-mesh box of each smooth-mode clay object, both to ordinary bounding-box
        /// passes and to zoom-extents passes.
        /// </summary>
        private void OnCalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e)
        {
            foreach (ClayObject clayObject in DocumentTools.GetObjects<ClayObject>(true, true))
            {
                if (clayObject.ViewMode == VisualizationMode.Smooth)
                    e.IncludeBoundingBox(clayObject.BasicMesh.GetBoundingBox(false));
            }
        }

        /// <summary>
        /// Adds or removes the same set of handlers, and sets the toolbar and IsSelectionActive to
        /// match.
        /// </summary>
        private void HookEvents(bool enable)
        {
            toolbar.Enabled = enable;
            IsSelectionActive = enable;
            if (enable)
            {
                Command.BeginCommand += OnBeginCommand;
                Command.EndCommand += OnEndCommand;
                Command.UndoRedo += OnUndoRedo;
                RhinoDoc.ReplaceRhinoObject += OnReplaceObject;
                RhinoDoc.SelectObjects += OnObjectsSelected;
                RhinoDoc.DeselectObjects += OnObjectsDeselected;
                RhinoDoc.DeselectAllObjects += OnAllObjectsDeselected;
                RhinoDoc.BeginOpenDocument += OnBeginOpenDocument;
                RhinoDoc.EndOpenDocument += OnEndOpenDocument;
                RhinoDoc.NewDocument += OnNewDocument;
                DisplayPipeline.CalculateBoundingBox += OnCalculateBoundingBox;
                DisplayPipeline.CalculateBoundingBoxZoomExtents += OnCalculateBoundingBox;
                return;
            }
            Command.BeginCommand -= OnBeginCommand;
            Command.EndCommand -= OnEndCommand;
            Command.UndoRedo -= OnUndoRedo;
            RhinoDoc.ReplaceRhinoObject -= OnReplaceObject;
            RhinoDoc.SelectObjects -= OnObjectsSelected;
            RhinoDoc.DeselectObjects -= OnObjectsDeselected;
            RhinoDoc.DeselectAllObjects -= OnAllObjectsDeselected;
            RhinoDoc.BeginOpenDocument -= OnBeginOpenDocument;
            RhinoDoc.EndOpenDocument -= OnEndOpenDocument;
            RhinoDoc.NewDocument -= OnNewDocument;
            DisplayPipeline.CalculateBoundingBox -= OnCalculateBoundingBox;
            DisplayPipeline.CalculateBoundingBoxZoomExtents -= OnCalculateBoundingBox;
        }

        /// <summary>
        /// Reads the hotkey manager through the static field rather than this. On enable, Clay
        /// capture starts only if the setting asks for hotkeys at start. On disable, Rhino capture
        /// is restored only if hooks are active.
        /// </summary>
        private void UpdateHotkeys(bool enable)
        {
            HotKeys.HotKeysManager hotkeys = instance == null ? null : instance.Hotkeys;
            if (hotkeys == null)
                return;
            if (enable)
            {
                if (Clay4Rhino.App.Settings.ClaySettings.HotkeysActiveAtStart)
                    hotkeys.EnableCapture(HotKeysDefinition.DefaultModes.Clay);
            }
            else if (hotkeys.IsHooking)
            {
                hotkeys.EnableCapture(HotKeysDefinition.DefaultModes.Rhino);
            }
        }

        private void OnEndOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            // A merge does not refresh the gumball; only a plain open does.
            if (!e.Merge)
                RefreshEditing();
        }

        private void OnNewDocument(object sender, DocumentEventArgs e)
        {
            RefreshEditing();
        }

        private void OnBeginOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            // Only merges are recorded; a plain open leaves unselectedBeforeMerge as it was.
            if (!e.Merge)
                return;
            unselectedBeforeMerge = new HashSet<Guid>();
            var settings = new ObjectEnumeratorSettings { ActiveObjects = true };
            foreach (RhinoObject rhinoObject in RhinoDoc.ActiveDoc.Objects.GetObjectList(settings))
            {
                // IsSelected(false) returning 0 means the object is not selected.
                if (rhinoObject is ClayObjectBase && rhinoObject.IsSelected(false) == 0)
                    unselectedBeforeMerge.Add(rhinoObject.Id);
            }
        }

        private void UpdateDominantVisualization()
        {
            List<ClayObjectBase> selected = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            if (selected.Count == 0)
                return;
            // Counts are indexed by the mode's integer value, so modes 0 to 2 are expected. Ties
            // go to the lowest mode because IndexOf returns the first maximum; for example,
            // {2,2,1} gives mode 0.
            var counts = new List<int> { 0, 0, 0 };
            foreach (ClayObjectBase clayObject in selected)
                counts[(int)clayObject.ViewMode]++;
            DominantVisualization = (VisualizationMode)counts.IndexOf(counts.Max());
        }

        /// <summary>
        /// On a miss, returns a placeholder pick with an invalid component index of -1, a null
        /// picker and not-selected.
        /// </summary>
        internal bool TryGetPendingPick(Guid objectId, out PickedComponent pick)
        {
            if (pendingPicks.ContainsKey(objectId))
            {
                pick = pendingPicks[objectId];
                return true;
            }
            pick = new PickedComponent(new ComponentIndex(ComponentIndexType.InvalidType, -1), null, false);
            return false;
        }

        /// <summary>
        /// Acts only on a left double-click while selection is active and the gumball is not
        /// toggling. In vertex or face mode, it selects the group around the picks stored by the
        /// preceding mouse up, then cancels default handling.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseCallbackEventArgs e)
        {
            bool gumballToggling = GumballController.GetCurrent().CanToggle();
            if (!IsSelectionActive || e.Button != WinForms.MouseButtons.Left || gumballToggling)
            {
                base.OnMouseDoubleClick(e);
                return;
            }
            if (SelectionMode == SelectionMode.Vertex || SelectionMode == SelectionMode.Face)
            {
                SelectGroupAtPick();
                RefreshEditing();
                e.Cancel = true;
                e.View.Redraw();
            }
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Records the press point for a later drag. It then picks a whole object or a component
        /// depending on the mode; other modes only reach the base handler.
        /// </summary>
        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            bool gumballToggling = GumballController.GetCurrent().CanToggle();
            bool ignore = !(IsActive && IsSelectionActive && e.Button == WinForms.MouseButtons.Left) || IsPointerOverToolbar;
            if (ignore || gumballToggling)
            {
                base.OnMouseDown(e);
                return;
            }
            mouseDownPoint = e.ViewportPoint;
            SelectionMode mode = SelectionMode;
            if (mode == SelectionMode.Object)
                PickObjectAtPoint(e);
            else if (mode == SelectionMode.Vertex || mode == SelectionMode.Face || mode == SelectionMode.Edge)
                PickComponentAtPoint(e, SelectionMode);
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Each qualifying move refreshes the hover picks and redraws the active document's views.
        /// </summary>
        protected override void OnMouseMove(MouseCallbackEventArgs e)
        {
            bool gumballToggling = GumballController.GetCurrent().CanToggle();
            bool gumballMoving = GumballController.AnyGumballMoving();
            if (!IsActive || !IsSelectionActive || IsPointerOverToolbar || gumballToggling || gumballMoving)
            {
                base.OnMouseMove(e);
                return;
            }
            UpdateHover(e);
            RhinoDoc.ActiveDoc?.Views.Redraw();
            base.OnMouseMove(e);
        }

        /// <summary>
        /// StorePicks must run before CommitControlPicks, because the latter empties pendingPicks.
        /// WindowSelect then uses mouseDownPoint from the press.
        /// </summary>
        protected override void OnMouseUp(MouseCallbackEventArgs e)
        {
            StorePicks();
            CommitControlPicks();
            WindowSelect(e);
            base.OnMouseUp(e);
        }

        /// <summary>
        /// bestDepth is never raised here, so every object hit under the cursor gets its own hover
        /// pick, and objects not hit get null.
        /// </summary>
        private void UpdateHover(MouseCallbackEventArgs e)
        {
            List<ClayObjectBase> clayObjects = DocumentTools.GetObjects<ClayObjectBase>(false, false);
            PickContext context = CreatePointPickContext(e.View, e.ViewportPoint);
            double bestDepth = double.MinValue;
            foreach (ClayObjectBase clayObject in clayObjects)
            {
                PickedComponent pick;
                double depth, distance;
                if (clayObject.PickFrustum(context, SelectionMode, out depth, out distance, out pick))
                {
                    if (depth > bestDepth)
                        clayObject.SetPickResult(pick);
                }
                else
                {
                    clayObject.SetPickResult(null);
                }
            }
        }

        /// <summary>
        /// Only point picks are used. For each one, the group is built from the first selection
        /// index of its component and then replaces the object's selected indices.
        /// </summary>
        private void SelectGroupAtPick()
        {
            foreach (KeyValuePair<Guid, PickedComponent> entry in releasedPicks)
            {
                var clayObject = RhinoDoc.ActiveDoc.Objects.Find(entry.Key) as ClayObjectBase;
                if (clayObject == null || entry.Value.Picker.PickStyle != PickStyle.PointPick)
                    continue;
                Tuple<List<int>, BitArray> selectionData = clayObject.GetSelectionDataFor(new[] { entry.Value.ComponentIndex });
                if (selectionData == null || selectionData.Item1.Count == 0)
                    continue;
                // Requires Shift alone; Shift with Ctrl held does not extend.
                bool extend = WinForms.Control.ModifierKeys == WinForms.Keys.Shift;
                List<int> indices = SelectionMode == SelectionMode.Edge
                    ? ClayMeshing.BitArrayHelpers.RemoveEdgeFromSelection(clayObject.PrimitiveClay, clayObject.GetSelectionData(), selectionData.Item1[0], extend)
                    : ClayMeshing.BitArrayHelpers.RemoveFaceFromSelection(clayObject.PrimitiveClay, clayObject.GetSelectionData(), selectionData.Item1[0], extend);
                clayObject.SetSelectedIndices(indices, true);
            }
        }

        /// <summary>
        /// Builds a shaded point pick along the frustum line through the pixel, with sub-object
        /// picking on and group picking off, and a pick transform centred on the point.
        /// </summary>
        private PickContext CreatePointPickContext(RhinoView view, System.Drawing.Point point)
        {
            Line pickLine;
            view.ActiveViewport.GetFrustumLine(point.X, point.Y, out pickLine);
            var context = new PickContext
            {
                PickLine = pickLine,
                PickStyle = PickStyle.PointPick,
                PickMode = PickMode.Shaded,
                View = view,
                SubObjectSelectionEnabled = true,
                PickGroupsEnabled = false
            };
            Transform pickTransform = context.View.ActiveViewport.GetPickTransform(point);
            context.SetPickTransform(pickTransform);
            return context;
        }

        /// <summary>
        /// Runs only when Ctrl alone is held at mouse up. SelectPickedComponent ignores Ctrl
        /// clicks, so here picks already flagged as selected are highlighted and committed.
        /// pendingPicks is emptied in every case.
        /// </summary>
        private void CommitControlPicks()
        {
            if (pendingPicks != null && pendingPicks.Count > 0 && WinForms.Control.ModifierKeys == WinForms.Keys.Control)
            {
                foreach (KeyValuePair<Guid, PickedComponent> entry in pendingPicks)
                {
                    if (!entry.Value.IsSelected)
                        continue;
                    var clayObject = RhinoDoc.ActiveDoc.Objects.Find(entry.Key) as ClayObjectBase;
                    clayObject.HighlightComponent(entry.Value.ComponentIndex);
                    clayObject.CommitChanges();
                }
                Clay4Rhino.App.ClayEvents.RaiseClayooObjectsSelected(DocumentTools.GetSelectedObjects<ClayObjectBase>(), SelectionMode);
                RefreshEditing();
                RhinoDoc.ActiveDoc.Views.Redraw();
            }
            pendingPicks.Clear();
        }

        /// <summary>
        /// Dragging right or straight down (end X ≥ start X) makes a window pick; dragging left
        /// makes a crossing pick. Width and height can be negative: down at (100,50) and up at
        /// (40,80) give width -60, height 30, and a crossing pick.
        /// </summary>
        private PickContext CreateWindowPickContext(MouseCallbackEventArgs e)
        {
            Line pickLine;
            e.View.ActiveViewport.GetFrustumLine(e.ViewportPoint.X, e.ViewportPoint.Y, out pickLine);
            var context = new PickContext { View = e.View, PickMode = PickMode.Shaded };
            context.PickStyle = e.ViewportPoint.X >= mouseDownPoint.X ? PickStyle.WindowPick : PickStyle.CrossingPick;
            context.PickGroupsEnabled = true;
            context.PickLine = pickLine;
            context.SubObjectSelectionEnabled = false;
            var rectangle = new System.Drawing.Rectangle(
                mouseDownPoint.X,
                mouseDownPoint.Y,
                e.ViewportPoint.X - mouseDownPoint.X,
                e.ViewportPoint.Y - mouseDownPoint.Y);
            context.SetPickTransform(e.View.ActiveViewport.GetPickTransform(rectangle));
            context.UpdateClippingPlanes();
            return context;
        }

        /// <summary>
        /// The hit with the largest depth wins. If that hit is not in smooth mode, picked becomes
        /// null while bestDepth still moves, so a farther smooth object behind it cannot be chosen.
        /// </summary>
        private void PickObjectAtPoint(MouseCallbackEventArgs e)
        {
            if (e.Button != WinForms.MouseButtons.Left)
                return;
            List<ClayObjectBase> clayObjects = DocumentTools.GetObjects<ClayObjectBase>(false, false);
            if (!clayObjects.Any())
                return;
            PickContext context = CreatePointPickContext(e.View, e.ViewportPoint);
            double bestDepth = double.MinValue;
            ClayObjectBase picked = null;
            foreach (ClayObjectBase clayObject in clayObjects)
            {
                double depth;
                if (TryPickObject(context, clayObject, out depth) && depth > bestDepth)
                {
                    picked = clayObject.ViewMode != VisualizationMode.Smooth ? null : clayObject;
                    bestDepth = depth;
                }
            }
            if (picked != null)
            {
                // Toggles selection: an unselected object (IsSelected returns 0) is selected, and
                // a selected one is deselected.
                picked.Select(picked.IsSelected(false) == 0);
                picked.Highlight(false);
                e.Cancel = true;
                RefreshEditing();
                RhinoDoc.ActiveDoc.Views.Redraw();
            }
        }

        /// <summary>
        /// Smooth objects are pre-filtered by the active mesh's box and then use PickFrustum.
        /// Others are pre-filtered by the mesh geometry's box and then use a wireframe mesh pick.
        /// depth stays NaN on a miss, and a NaN depth never compares greater.
        /// </summary>
        private bool TryPickObject(PickContext context, ClayObjectBase clayObject, out double depth)
        {
            depth = double.NaN;
            PickedComponent pick;
            double distance;
            bool completelyInside;
            if (clayObject.ViewMode == VisualizationMode.Smooth)
            {
                if (context.PickFrustumTest(clayObject.ActiveMesh.GetBoundingBox(false), out completelyInside))
                    return clayObject.PickFrustum(context, SelectionMode, out depth, out distance, out pick);
                return false;
            }
            if (context.PickFrustumTest(clayObject.MeshGeometry.GetBoundingBox(false), out completelyInside))
            {
                Point3d hitPoint;
                PickContext.MeshHitFlag hitFlag;
                int hitIndex;
                return context.PickFrustumTest(clayObject.MeshGeometry, PickContext.MeshPickStyle.WireframePicking, out hitPoint, out depth, out distance, out hitFlag, out hitIndex);
            }
            return false;
        }

        /// <summary>
        /// Each pending pick that passes the box test and changes the selection cancels default
        /// handling, refreshes the gumball and redraws.
        /// </summary>
        private void SelectPendingPicks(MouseCallbackEventArgs e, PickContext context)
        {
            foreach (KeyValuePair<Guid, PickedComponent> entry in pendingPicks)
            {
                var clayObject = RhinoDoc.ActiveDoc.Objects.Find(entry.Key) as ClayObjectBase;
                bool completelyInside;
                if (clayObject.ViewMode == VisualizationMode.Smooth
                    && !context.PickFrustumTest(clayObject.MeshGeometry.GetBoundingBox(false), out completelyInside)
                    && SelectPickedComponent(clayObject, entry.Value))
                {
                    e.Cancel = true;
                    RefreshEditing();
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
            }
        }

        /// <summary>
        /// Returns false under Ctrl, so those picks are left to CommitControlPicks. An
        /// already-selected pick changes nothing. Without Shift, other sub-objects are cleared
        /// first. Face and vertex indices are mapped to the smooth mesh; edges are used as they
        /// are. Returns true only when some index was newly selected.
        /// </summary>
        private bool SelectPickedComponent(ClayObjectBase clayObject, PickedComponent pick)
        {
            if (WinForms.Control.ModifierKeys == WinForms.Keys.Control)
                return false;
            bool changed = false;
            if (!pick.IsSelected)
            {
                if (WinForms.Control.ModifierKeys != WinForms.Keys.Shift)
                    clayObject.UnselectAllSubObjects();
                ComponentIndex[] indices = { pick.ComponentIndex };
                if (SelectionMode == SelectionMode.Face)
                    indices = clayObject.MapToSmoothFaces(indices);
                else if (SelectionMode == SelectionMode.Vertex)
                    indices = clayObject.MapToSmoothVertices(indices);
                foreach (ComponentIndex index in indices)
                {
                    if (!clayObject.IsSubObjectSelected(index))
                    {
                        clayObject.SelectSubObject(index, true, true);
                        changed = true;
                    }
                }
                if (changed)
                {
                    clayObject.Highlight(false);
                    clayObject.CommitChanges();
                }
            }
            return changed;
        }

        /// <summary>
        /// Only a left-button drag longer than DragThreshold does window selection.
        /// </summary>
        private void WindowSelect(MouseCallbackEventArgs e)
        {
            if (e.Button != WinForms.MouseButtons.Left)
                return;
            var start = new Point2d(mouseDownPoint.X, mouseDownPoint.Y);
            var end = new Point2d(e.ViewportPoint.X, e.ViewportPoint.Y);
            if (start.DistanceTo(end) > DragThreshold)
            {
                List<ClayObjectBase> clayObjects = DocumentTools.GetObjects<ClayObjectBase>(false, false);
                if (!clayObjects.Any())
                    return;
                if (WindowSelect(CreateWindowPickContext(e), clayObjects))
                {
                    RefreshEditing();
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
            }
        }

        /// <summary>
        /// In object mode, an object is selected when any face object is hit. In component modes,
        /// each picked sub-object is selected, and the result is true even if nothing was hit. Only
        /// smooth-mode objects that pass both box tests are examined, and each one is highlighted.
        /// </summary>
        private bool WindowSelect(PickContext context, List<ClayObjectBase> clayObjects)
        {
            bool selected = false;
            foreach (ClayObjectBase clayObject in clayObjects)
            {
                if (clayObject.ViewMode != VisualizationMode.Smooth)
                    continue;
                bool completelyInside;
                if (!context.PickFrustumTest(clayObject.ActiveMesh.GetBoundingBox(false), out completelyInside))
                    continue;
                if (context.PickFrustumTest(clayObject.MeshGeometry.GetBoundingBox(false), out completelyInside))
                    continue;
                if (SelectionMode == SelectionMode.Object)
                {
                    bool faceHit;
                    if (clayObject.PickFaceObjects(context, out faceHit).Any())
                    {
                        selected = true;
                        clayObject.Select(true);
                    }
                }
                else
                {
                    selected = true;
                    bool componentHit;
                    foreach (ObjRef objRef in clayObject.PickObjects(context, out componentHit))
                        clayObject.SelectSubObject(objRef.GeometryComponentIndex, true, true);
                }
                clayObject.Highlight(false);
            }
            return selected;
        }

        /// <summary>
        /// Rebuilds releasedPicks from pendingPicks. In face or vertex mode, each index is replaced
        /// by the first index of its smooth mapping; the picker and selected flag are copied.
        /// </summary>
        private void StorePicks()
        {
            releasedPicks = new Dictionary<Guid, PickedComponent>(pendingPicks.Count);
            foreach (KeyValuePair<Guid, PickedComponent> entry in pendingPicks)
            {
                var clayObject = RhinoDoc.ActiveDoc.Objects.Find(entry.Key) as ClayObjectBase;
                ComponentIndex index = entry.Value.ComponentIndex;
                if (SelectionMode == SelectionMode.Face)
                    index = clayObject.MapToSmoothFaces(new[] { entry.Value.ComponentIndex })[0];
                else if (SelectionMode == SelectionMode.Vertex)
                    index = clayObject.MapToSmoothVertices(new[] { entry.Value.ComponentIndex })[0];
                releasedPicks.Add(entry.Key, new PickedComponent(index, entry.Value.Picker, entry.Value.IsSelected));
            }
        }

        private void PickComponentAtPoint(MouseCallbackEventArgs e, SelectionMode mode)
        {
            if (e.Button != WinForms.MouseButtons.Left)
                return;
            List<ClayObjectBase> clayObjects = DocumentTools.GetObjects<ClayObjectBase>(false, false);
            if (!clayObjects.Any())
                return;
            // A fresh dictionary for each press, so picks from an earlier press never mix in.
            pendingPicks = new Dictionary<Guid, PickedComponent>(clayObjects.Count);
            PickContext context = CreatePointPickContext(e.View, e.ViewportPoint);
            double bestDepth = double.MinValue;
            foreach (ClayObjectBase clayObject in clayObjects)
            {
                double depth, distance;
                PickedComponent pick;
                if (!clayObject.PickFrustum(context, mode, out depth, out distance, out pick))
                    continue;
                // Example: bestDepth starts at MinValue. A hit at 5.0 clears the dictionary and
                // sets best to 5.0. A hit at 5.005 is within 0.01, so it is added and best stays
                // 5.0. A hit at 6.0 clears the dictionary and keeps only that object.
                if (Math.Abs(depth - bestDepth) <= DepthTolerance)
                {
                    pendingPicks.Add(clayObject.Id, pick);
                }
                else if (depth > bestDepth)
                {
                    pendingPicks.Clear();
                    pendingPicks.Add(clayObject.Id, pick);
                    bestDepth = depth;
                }
            }
            SelectPendingPicks(e, context);
        }

        /// <summary>
        /// Sets the flag on begin undo or redo and clears it on end, so selection and replace
        /// handlers can skip work in between.
        /// </summary>
        public void OnUndoRedo(object sender, UndoRedoEventArgs e)
        {
            if (!IsActive)
                return;
            if (e.IsBeginUndo || e.IsBeginRedo)
                inUndoRedo = true;
            if (e.IsEndRedo || e.IsEndUndo)
                inUndoRedo = false;
        }

        /// <summary>
        /// When a clay object with an assigned clay id is replaced outside undo, redo and
        /// ClaySetViewMode, the object linked by its ClayGuid is shown and deleted. If deletion
        /// fails, history object locking is turned off for one retry and then turned back on. The
        /// new object's link is cleared and a message is written.
        /// </summary>
        public void OnReplaceObject(object sender, RhinoReplaceObjectEventArgs e)
        {
            if (!IsActive)
                return;
            var oldObject = e.OldRhinoObject as ClayObjectBase;
            if (oldObject == null)
                return;
            var newObject = e.NewRhinoObject as ClayObjectBase;
            if (oldObject.HasClayId && oldObject.IsIdAssigned && newObject != null && !inUndoRedo
                && !Clay4Rhino.Commands.ClaySetViewMode.Instance.RuningCommand)
            {
                RhinoDoc.ActiveDoc.Objects.Show(oldObject.ClayGuid, true);
                if (!RhinoDoc.ActiveDoc.Objects.Delete(oldObject.ClayGuid, true))
                {
                    Rhino.ApplicationSettings.HistorySettings.ObjectLockingEnabled = false;
                    RhinoDoc.ActiveDoc.Objects.Delete(oldObject.ClayGuid, true);
                    Rhino.ApplicationSettings.HistorySettings.ObjectLockingEnabled = true;
                }
                newObject.ClayGuid = Guid.Empty;
                newObject.IsIdAssigned = false;
                RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sBreaking_history);
            }
        }
    }
}
