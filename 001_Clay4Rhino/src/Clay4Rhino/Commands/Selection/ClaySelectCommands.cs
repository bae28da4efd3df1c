/*
 * Six Rhino commands that rewrite the sub-object selection of clay objects: coplanar expansion,
 * crease edges, select all, edge loop, paint selection and invert. Most follow one path: the base
 * RunCommand must succeed, the shared SelectionCallback singleton must report an active selection,
 * then ClayObjectBase objects are gathered through DocumentTools, a new index set is computed by
 * ClayMeshing.BitArrayHelpers, and it is written back with SetSelectedIndices. Every exit after
 * the base check calls Dispose. The static Hotkey, HotkeyTitle and HotkeyIcon methods are named as
 * strings in each HotKeysDefinition attribute. The paint command instead runs an interactive point
 * pick that adds or removes the component under the cursor while the mouse is dragged.
 */
#region Using Directives

using ClayKernel.Geometry;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ClayKernel;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using ClayCommand = Clay4Rhino.Commands.Selection;
using Rhino.Input.Custom;
using System.Linq;
using SelectionMode = ClayKernel.SelectionMode;

#endregion

namespace Clay4Rhino.Commands.Selection
{
    /// <summary>
    /// Replaces each selected clay object's selection with the result of ExpandSelection, using the
    /// current selection data and the shared selection mode.
    /// </summary>
    [Guid("29a620d6-bca7-4c76-b6e6-f5078e22589f")]
    [HotKeysDefinition.HotKeysDefinition("DDB7AF7D-54B6-438E-9417-4BB0493208BC", DefaultModes.Both, UiCategory.SelectionTools, 6, typeof(ClaySelectionCoplanar), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.None, Keys.None)]
    public sealed class ClaySelectionCoplanar : ClayBaseCommand<ClayBaseViewModel>
    {
        // Public Property
        static ClaySelectionCoplanar _instance;
        /// <summary>
        /// Each construction overwrites the static field, so Instance returns the most recently
        /// created command, or null before any is created.
        /// </summary>
        public ClaySelectionCoplanar() { _instance = this; }
        public static ClaySelectionCoplanar Instance => _instance;
        //----------

        public override bool MandatoryEdit => true;

        public override string EnglishName => Localization.Common._ClaySelectCoplanar;

        public override string LocalName => Localization.Localize._ClaySelectCoplanar;

        /// <summary>
        /// Runs the command through the script runner: string-table entry 9510 is prepended to the
        /// English command name, so the script text follows EnglishName.
        /// </summary>
        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClaySelectCoplanar, true, "");
        }
        /// <summary>
        /// The guid argument is ignored; the signature matches what the hotkey attribute expects
        /// for "HotkeyTitle".
        /// </summary>
        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSelectCoplanar;

        }
        /// <summary>
        /// Bound by name through the "HotkeyIcon" string in the attribute, so renaming this method
        /// breaks that binding.
        /// </summary>
        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_COPLANAR;
        }

        /// <summary>
        /// If the base check fails, the method returns Failure without calling Dispose; every later
        /// exit disposes before returning.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            // The selection system held by SelectionCallback.Instance must be active; without it
            // the command fails rather than reporting Nothing.
            if (!SelectionCallback.Instance.IsSelectionActive)
            {
                Dispose();
                return Result.Failure;
            }

            var objs = DocumentTools.GetSelectedObjects<ClayObjectBase>();

            // With no selected clay objects the command returns Nothing, and the hint is printed
            // only for interactive runs, so scripted runs stay silent.
            if (objs.Count == 0)
            {
                if (mode == RunMode.Interactive)
                    RhinoApp.WriteLine(Localization.Localize.sSelect_at_least_one_vertex_edge_or_face);
                Dispose();
                return Result.Nothing;
            }

            foreach (var obj in objs)
            {
                var ids = obj.GetSelectionData();
                // The whole selection-data tuple is passed together with the current mode, and the
                // returned SelectionState's Indices replace the object's selection.
                ClayMeshing.SelectionState rto = ClayMeshing.BitArrayHelpers.ExpandSelection(obj.PrimitiveClay, ids, SelectionCallback.Instance.SelectionMode);
                obj.SetSelectedIndices(rto.Indices,false);
            }

            Dispose();
            return Result.Success;
        }
    }

    /// <summary>
    /// Selects crease edges, switching the shared mode to Edges first, and works on every listed
    /// clay object when none is selected.
    /// </summary>
    [Guid("f16006ec-7313-49dd-bf69-c6727498f63d")]
    [HotKeysDefinition.HotKeysDefinition("161A85D3-9A44-4133-92FB-272438B6A245", DefaultModes.Both, UiCategory.SelectionTools, 3, typeof(ClaySelectCrease), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.None, Keys.None)]
    public sealed class ClaySelectCrease : ClayBaseCommand<ClayBaseViewModel>
    {
        // Public Property
        static ClaySelectCrease _instance;
        public ClaySelectCrease() { _instance = this; }
        public ClaySelectCrease Instance => _instance;
        //----------

        public override string EnglishName => Localization.Common._ClaySelectCrease;

        public override string LocalName => Localization.Localize._ClaySelectCrease;

        public override bool MandatoryEdit => true;

        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClaySelectCrease, true, "");
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSelectCrease;
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_SELECT_CREASE_EDGES;
        }

        /// <summary>
        /// Unlike the other commands, this one never returns Nothing; an empty object list simply
        /// runs no loop and still succeeds.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            if (!SelectionCallback.Instance.IsSelectionActive)
            {
                Dispose();
                return Result.Failure;
            }

            // Setting the mode on the shared singleton persists after the command, so later
            // selection commands also see Edge mode.
            SelectionCallback.Instance.SelectionMode = SelectionMode.Edges;

            var objs = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            // When nothing is selected, the fallback takes all clay objects from GetObjects with
            // both flags true, the same call that the paint and invert commands use.
            if (objs.Count == 0)
            {
                objs = DocumentTools.GetObjects<ClayObjectBase>(true, true);
            }
            foreach (ClayObjectBase obj in objs)
            {
                var creaseMap = obj.GetSelectionData();
                // Selects the indices connected to the current selection list (Item1) where the
                // IsMarked predicate holds, and replaces the selection with them.
                ClayMeshing.SelectionState selectionEdgesResult = ClayMeshing.BitArrayHelpers.SelectWhereConnected(obj.PrimitiveClay, ClayMeshing.BitArrayHelpers.IsMarked, creaseMap.Item1);
                obj.SetSelectedIndices(selectionEdgesResult.Indices, false);
            }

            Dispose();
            return Result.Success;
        }

    }

    /// <summary>
    /// Selects every component of the current mode on each clay object returned by GetObjects with
    /// both flags false, a different object set from the other commands.
    /// </summary>
    [Guid("b27919f1-43b4-4780-864c-3ee1c15ecabc")]
    [HotKeysDefinition.HotKeysDefinition("CD3A49BD-9739-43A1-A45D-87B05C85338D", DefaultModes.Both, UiCategory.SelectionTools, 0, typeof(ClaySelectAll), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.None, Keys.None)]
    public sealed class ClaySelectAll : ClayBaseCommand<ClayBaseViewModel>
    {
        // Public Property
        static ClaySelectAll _instance;
        public ClaySelectAll() { _instance = this; }
        public static ClaySelectAll Instance => _instance;
        //----------

        public override bool MandatoryEdit => true;

        public override string EnglishName => Localization.Common._ClaySelectAll;

        public override string LocalName => Localization.Localize._ClaySelectAll;

        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClaySelectAll, true, "");
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSelectAll;
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_SELECT_ALL;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            if (!SelectionCallback.Instance.IsSelectionActive)
            {
                Dispose();
                return Result.Failure;
            }

            foreach (var obj in DocumentTools.GetObjects<ClayObjectBase>(false, false))
            {
                // SelectAll needs no prior selection; it builds the full index set from the
                // primitive and the mode alone.
                var fb = ClayMeshing.BitArrayHelpers.SelectAll(obj.PrimitiveClay, SelectionCallback.Instance.SelectionMode);
                obj.SetSelectedIndices(fb.Indices,true);
            }

            Dispose();
            return Result.Success;
        }
    }

    /// <summary>
    /// Grows the selected edges into a loop by flood fill; it only runs in Edge mode and needs at
    /// least one selected object.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition("A7DC42DA-F5B4-4C86-8B36-9F535DEA49EA", DefaultModes.Both, UiCategory.SelectionTools, 13, typeof(ClaySelectEdgeLoop), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.L, Keys.None)]
    [Guid("d4afe84e-a274-4103-9524-76419446f901")]
    public sealed class ClaySelectEdgeLoop : ClayBaseCommand<ClayBaseViewModel>
    {
        // Public Property
        static ClaySelectEdgeLoop _instance;
        public ClaySelectEdgeLoop() { _instance = this; }
        public static ClaySelectEdgeLoop Instance => _instance;
        //----------

        public override string EnglishName => Localization.Common._ClaySelectEdgeLoop;

        public override string LocalName => Localization.Localize._ClaySelectEdgeLoop;

        public override bool MandatoryEdit => true;

        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClaySelectEdgeLoop, true, "");
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSelectEdgeLoop;
        }
        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_SELECT_LOOP_EDGES;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            if (!SelectionCallback.Instance.IsSelectionActive)
            {
                Dispose();
                return Result.Failure;
            }

            // Any mode other than Edges returns Nothing and prints a hint in interactive mode
            // before any object is touched.
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Edges)
            {
                if (mode == RunMode.Interactive)
                    RhinoApp.WriteLine(Localization.Localize.sThis_command_works_with_Edge_selection_mode);
                Dispose();
                return Result.Nothing;
            }
            var objs = DocumentTools.GetSelectedObjects<ClayObjectBase>();

            if (objs.Count == 0)
            {
                if (mode == RunMode.Interactive)
                    RhinoApp.WriteLine(Localization.Localize.sSelect_at_least_one_edge);
                Dispose();
                return Result.Nothing;
            }

            foreach (var obj in objs)
            {
                var sidemap = obj.GetSelectionData();
                // FloodFillRegion starts from the selected edge indices in Item1 and returns the
                // region that replaces the selection.
                var fb = ClayMeshing.BitArrayHelpers.FloodFillRegion(obj.PrimitiveClay, sidemap.Item1);
                obj.SetSelectedIndices(fb.Indices, false);
            }

            Dispose();
            return Result.Success;
        }
    }

    /// <summary>
    /// Paint selection: while the left button is held during a point pick, each mouse move picks
    /// the component under the cursor and adds it to, or with Ctrl removes it from, that object's
    /// selection.
    /// </summary>
    [Guid("53a48a53-d091-4a9e-83b7-1d0ec11f8a2e")]
    [HotKeysDefinition.HotKeysDefinition("6BC462A7-1C8A-47DC-AD7E-DEC3453A0AAB", DefaultModes.Both, UiCategory.SelectionTools, 7, typeof(ClayPaintSelection), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.P, Keys.None)]
    public sealed class ClayPaintSelection : ClayBaseCommand<ClayBaseViewModel>
    {
        // Public Property
        static ClayPaintSelection _instance;
        public ClayPaintSelection() { _instance = this; }
        public static ClayPaintSelection Instance => _instance;
        //----------
        private List<Tuple<List<int>, BitArray>> m_selectionEdges;
        /// <summary>
        /// Reused for every mouse move; its pick line, view and pick transform are refreshed on
        /// each event.
        /// </summary>
        private PickContext m_pickContext;
        /// <summary>
        /// The objects that can be hit by the pick, filled once per run and indexed in parallel
        /// with m_selectionEdges.
        /// </summary>
        private List<ClayObjectBase> m_objects;
        /// <summary>
        /// Created anew on every run, and the mouse-move handler is attached only while Get is
        /// running.
        /// </summary>
        private GetPoint m_selectionPointGet;

        public override string EnglishName => Localization.Common._ClayPaintSelection;

        public override string LocalName => Localization.Localize._ClayPaintSelection;

        public override bool MandatoryEdit => true;

        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClayPaintSelection, true, "");
        }
        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cPaintSelection;
        }
        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_PAINT_SELECTION;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            if (!SelectionCallback.Instance.IsSelectionActive)
            {
                Dispose();
                return Result.Failure;
            }

            // Created lazily on the first run, so the count comparison after the pick never meets
            // a null list.
            if (m_selectionEdges == null)
            {
                m_selectionEdges = new List<Tuple<List<int>, BitArray>>();
            }

            m_objects = new List<ClayObjectBase>(0);
            m_objects = DocumentTools.GetObjects<ClayObjectBase>(true, true);

            m_pickContext = new PickContext();
            m_selectionPointGet = new GetPoint();

            // The gumball is disabled for the duration of the pick and re-enabled once Get
            // returns, whatever its result.
            GumballController.GetCurrent().SetEnabled(false, default(Plane));

            m_selectionPointGet.MouseMove += PointPickerMouseMove;
            // Ortho, object snap and elevator mode are turned off, so the cursor position used for
            // picking is the raw mouse position.
            m_selectionPointGet.PermitOrthoSnap(false);
            m_selectionPointGet.PermitObjectSnap(false);
            m_selectionPointGet.PermitElevatorMode(0);

            var get_rc = m_selectionPointGet.Get(true);

            m_selectionPointGet.MouseMove -= PointPickerMouseMove;

            GumballController.GetCurrent().SetEnabled(true, default(Plane));
           
            // Stored per-object selections are applied only when there is exactly one entry for
            // each object, paired by position.
            if (m_objects.Count == m_selectionEdges.Count)
            {
                for (int i = 0; i < m_objects.Count; i++)
                {
                    m_objects[i].SetSelectedIndices(m_selectionEdges[i].Item1, true);
                }
            }

            Dispose();
            return Result.Success;
        }

        private void PointPickerMouseMove(object sender, GetPointMouseEventArgs e)
        {
            // Hover moves with no button down do nothing, so selection changes happen only while
            // dragging with the left button held.
            if (e.LeftButtonDown == true)
            {
                m_pickContext.PickStyle = PickStyle.PointPick;
                m_pickContext.PickMode = PickMode.Shaded;
                // The list is replaced with an empty one on every painting move, discarding
                // entries from the previous move.
                m_selectionEdges = new List<Tuple<List<int>, BitArray>>();
                var viewport = e.Viewport;
                // Builds the pick from the frustum line through the cursor and the viewport's pick
                // transform, so PickFrustum can test objects against it.
                viewport.GetFrustumLine(e.WindowPoint.X, e.WindowPoint.Y, out var line);
                m_pickContext.PickLine = line;
                m_pickContext.View = RhinoDoc.ActiveDoc.Views.ActiveView;
                var xform = e.Viewport.GetPickTransform(e.WindowPoint);
                m_pickContext.SetPickTransform(xform);
                // Starting from double.MinValue lets the first hit win; after that the largest
                // reported depth wins, and the strict comparison keeps the earlier object on a
                // tie. With depths -5 and -2, the object at -2 is chosen.
                var depth = double.MinValue;
                var closestOb = 0;
                PickedComponent result = null;
                for (var i = 0; i < m_objects.Count; i++)
                {
                    if (m_objects[i].PickFrustum(m_pickContext, SelectionCallback.Instance.SelectionMode, out var curDepth, out _, out var r))
                    {
                        if (curDepth > depth)
                        {
                            depth = curDepth;
                            closestOb = i;
                            result = r;
                        }
                    }
                }

                // No object was hit at this cursor position, so the selection is left unchanged
                // for this move.
                if (result == null)
                    return;

                var curSelectionMap = m_objects[closestOb].GetSelectionData().Item1;
                // Looks up the selection indices for just the picked component, so they can be
                // merged into or subtracted from the current list.
                var selectedFaceIds = m_objects[closestOb].GetSelectionDataFor(new[] {result.ComponentIndex}).Item1;

                if (e.ControlKeyDown)
                {
                    // Holding Ctrl subtracts: if the current list is {2,5,7} and the picked ids
                    // are {5}, the list becomes {2,7}.
                    curSelectionMap.RemoveAll(i => selectedFaceIds.Contains(i));
                }
                else
                {
                    // In Object mode the literal index 1 is appended without a duplicate check, so
                    // repeated moves can add it more than once.
                    if (SelectionCallback.Instance.SelectionMode == SelectionMode.Object)
                        curSelectionMap.Add(1);
                    else
                    {
                        // Only missing ids are added, so the list keeps no duplicates: {2,5} plus
                        // picked {5,7} gives {2,5,7}.
                        foreach (var i in selectedFaceIds)
                        {
                            if(!curSelectionMap.Contains(i))
                                curSelectionMap.Add(i);
                        }
                    }
                }
                // The change is written back and the active view is redrawn on every qualifying
                // move, so the painted selection shows during the drag.
                m_objects[closestOb].SetSelectedIndices(curSelectionMap, true);
                RhinoDoc.ActiveDoc.Views.ActiveView.Redraw();
            }
        }
    }

    /// <summary>
    /// Inverts the selection of every clay object returned by GetObjects with both flags true,
    /// working from the Item2 part of its selection data.
    /// </summary>
    [Guid("552b5d84-a47f-4d3c-bb5e-a350b0632168")]
    [HotKeysDefinition.HotKeysDefinition("884512A6-AE92-4184-91E1-D7AB7F14CAD2", DefaultModes.Both, UiCategory.SelectionTools, 2, typeof(ClaySelectInvert), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.None, Keys.None)]
    public sealed class ClaySelectInvert : ClayBaseCommand<ClayBaseViewModel>
    {
        // Public Property
        static ClaySelectInvert _instance;
        public ClaySelectInvert() { _instance = this; }
        public static ClaySelectInvert Instance => _instance;
        //----------

        public override string EnglishName => Localization.Common._ClaySelectInvert;

        public override string LocalName => Localization.Localize._ClaySelectInvert;

        public override bool MandatoryEdit => true;

        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClaySelectInvert, true, "");
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_INVERT_SELECTION;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSelectInvert;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            if (!SelectionCallback.Instance.IsSelectionActive)
            {
                Dispose();
                return Result.Failure;
            }

            foreach (var obj in DocumentTools.GetObjects<ClayObjectBase>(true, true))
            {
                var curSelection = obj.GetSelectionData();
                // InvertSelection receives only Item2 and never the primitive, so the inverse is
                // computed from that data alone.
                var result = ClayMeshing.BitArrayHelpers.InvertSelection(curSelection.Item2);

                // An empty inverse is not applied, so an object whose inverse is empty keeps its
                // current selection instead of being cleared.
                if(result.Indices.Count > 0)
                    obj.SetSelectedIndices(result.Indices, true);
            }

            Dispose();
            return Result.Success;
        }
    }
}
