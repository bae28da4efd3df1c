/*
 * Defines two Rhino commands for the active viewport's construction plane. ClayooSetPlane lets the
 * user pick a new plane. ClayResetCPlane puts back the plane that viewport had before
 * ClayooSetPlane first changed it. Both record the current plane in an undo event before changing
 * it. Each undo handler re-registers itself with the plane it is about to replace, so undo and
 * redo swap planes back and forth. The original planes live in savedPlanes, keyed by viewport id,
 * and ClayResetCPlane reaches them through the static ClayooSetPlane.Instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Clay4Rhino.Commands.Selection
{
    /// <summary>
    /// This hotkey has no default key; the GUID links it to this command's named static methods.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition(
        "A1D9F37C-44B2-46F2-8C81-76EF52461DB8",
        DefaultModes.BrowsingCommands,
        UiCategory.RhinoclayooViewsCommands,
        14,
        typeof(ClayooSetPlane),
        "Hotkey",
        "HotkeyIcon",
        "HotkeyTitle",
        System.Windows.Forms.Keys.None,
        System.Windows.Forms.Keys.None)]
    [Guid("16eba366-b3e5-47d3-9e6a-f36a2d0b2ac4")]
    public sealed class ClayooSetPlane : ClayBaseCommand<ClayBaseViewModel>
    {
        #region GeneralProperties

        public ClayooSetPlane()
        {
            Instance = this;
        }

        public static ClayooSetPlane Instance { get; private set; }

        public override string EnglishName
        {
            get { return Localization.Common._ClaySetPlane; }
        }

        public override string LocalName
        {
            get
            {
                return Localization.Localize._ClaySetPlane;
            }
        }

        #endregion

        #region hotKeys

        public static void Hotkey()
        {
            RunScriptHelper.Run("-" + Localization.Common._ClaySetPlane, true,
                "");
        }

        #endregion

        #region HotKeysInfos

        /// <summary>
        /// The GUID is ignored because only one hotkey maps to this command.
        /// </summary>
        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSetPlane;
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_SET_PLANE;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Returns Failure with a message if the document holds no clay objects. Otherwise it turns
        /// off selection handling while the plane picker runs and turns it back on afterwards,
        /// whether or not a plane was picked. A cancelled pick still returns Success.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success) return Result.Failure;
            if (DocumentTools.GetObjects<ClayObjectBase>(true, true).Count == 0)
            {
                RhinoApp.WriteLine(Localization.Localize.sThe_document_must_contain_at_least_one_Clayoo_object);
                Dispose();
                return Result.Failure;
            }
            SelectionCallback.Instance.IsSelectionActive = false;

            var getPlane = new PlanePicker2(Localization.Localize.sSelect_new_CPlane);
            if (getPlane.Get())
            {
                if (getPlane.Plane != Plane.Unset)
                {
                    // The tag is the plane in place before the change, which CustomUndo restores.
                    doc.AddCustomUndoEvent(Localization.Localize.sSetPlaneUndo,
                        CustomUndo, doc.Views.ActiveView.ActiveViewport.GetConstructionPlane());
                    // Only the first change per viewport is stored, so a reset returns to the
                    // plane from before that change. Example: setting planes A, B, then C in one
                    // viewport leaves the entry holding the plane from before A.
                    if (!savedPlanes.ContainsKey(doc.Views.ActiveView.ActiveViewport.Id))
                    {
                        savedPlanes.Add(doc.Views.ActiveView.ActiveViewport.Id,
                            doc.Views.ActiveView.ActiveViewport.GetConstructionPlane());
                    }
                    var cPlane = new ConstructionPlane {Plane = getPlane.Plane};
                    doc.Views.ActiveView.ActiveViewport.SetConstructionPlane(cPlane);
                    doc.Views.Redraw();
                }
            }
            SelectionCallback.Instance.IsSelectionActive = true;
            Dispose();
            return Result.Success;
        }

        #endregion


        #region Undo

        /// <summary>
        /// Rhino records an undo event added during an undo as the redo step. The handler therefore
        /// registers the plane now in place before applying the plane from the tag, so repeated
        /// undo and redo alternate between the two.
        /// </summary>
        private void CustomUndo(object sender, CustomUndoEventArgs e)
        {
            e.Document.AddCustomUndoEvent(Localization.Localize.sSetPlaneUndo,
                CustomUndo, RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetConstructionPlane());
            RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.SetConstructionPlane((ConstructionPlane) e.Tag);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        #endregion

        /// <summary>
        /// Maps a viewport id to the construction plane it had before this command first changed
        /// it. ClayooSetPlane writes it, and ClayResetCPlane reads it.
        /// </summary>
        internal readonly Dictionary<Guid, ConstructionPlane> savedPlanes = new Dictionary<Guid, ConstructionPlane>();
    }

    [HotKeysDefinition.HotKeysDefinition(
        "1B1DDCA0-BBE6-4FA3-8807-003273800616",
        DefaultModes.BrowsingCommands,
        UiCategory.RhinoclayooViewsCommands,
        15,
        typeof(ClayResetCPlane),
        "Hotkey",
        "HotkeyIcon",
        "HotkeyTitle",
        System.Windows.Forms.Keys.None,
        System.Windows.Forms.Keys.None)]
    [Guid("8548b433-aeb8-435c-bbd8-97a34606a1b8")]
    public sealed class ClayResetCPlane : ClayBaseCommand<ClayBaseViewModel>
    {
        #region GeneralProperties

        public ClayResetCPlane()
        {
            Instance = this;
        }

        public static ClayResetCPlane Instance { get; private set; }

        public override string EnglishName
        {
            get { return Localization.Common._ClayResetPlane; }
        }

        public override string LocalName
        {
            get
            {
                return Localization.Localize._ClayResetPlane;
            }
        }

        #endregion

        #region hotKeys

        public static void Hotkey()
        {
            RunScriptHelper.Run("-" + Localization.Common._ClayResetPlane, true,
                "");
        }

        #endregion

        #region HotKeysInfos

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cResetPlane;
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_RESET_PLANE;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Registers the current plane for undo, then looks up the saved plane. A viewport with no
        /// saved entry returns Failure and keeps its plane.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success) return Result.Failure;

            doc.AddCustomUndoEvent(LocalName,
                CustomUndo, doc.Views.ActiveView.ActiveViewport.GetConstructionPlane());
            var cPlanes = ClayooSetPlane.Instance.savedPlanes;
            if (!cPlanes.ContainsKey(doc.Views.ActiveView.ActiveViewport.Id))
            {
                return Result.Failure;
            }
            // The saved entry stays in the dictionary, so repeated resets give the same plane.
            doc.Views.ActiveView.ActiveViewport.SetConstructionPlane(cPlanes[doc.Views.ActiveView.ActiveViewport.Id]);
            Dispose();
            return Result.Success;
        }

        #endregion

        #region Undo

        /// <summary>
        /// Performs the same plane swap as ClayooSetPlane.CustomUndo, labelled with this command's
        /// name.
        /// </summary>
        private void CustomUndo(object sender, CustomUndoEventArgs e)
        {
            e.Document.AddCustomUndoEvent(LocalName,
                CustomUndo, RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetConstructionPlane());
            RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.SetConstructionPlane((ConstructionPlane) e.Tag);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        #endregion
    }
}
