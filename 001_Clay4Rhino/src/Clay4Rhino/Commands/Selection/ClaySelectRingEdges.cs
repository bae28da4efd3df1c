/*
 * Defines a Rhino command that replaces each selected clay object's sub-element selection with the
 * region returned by ExtractEdgeRegion. It refuses to run outside an active selection session or
 * outside edge selection mode, and reports Result.Nothing when no clay object is selected.
 * Messages are printed only in interactive runs, so scripted calls stay silent. Each object is
 * processed on its own, and an object whose extraction reports an error keeps its previous
 * selection.
 */
using Clay4Rhino.App;
using ClayKernel.Geometry;
using Clay4Rhino.DocObjects;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using System;

namespace Clay4Rhino.Commands.Selection
{
    [System.Runtime.InteropServices.Guid("E384613F-EFAB-4ae4-9A4B-9C6CA544A397")]
    [HotKeysDefinition.HotKeysDefinition("E53A397B-CF76-4C90-931A-5CF41DF7266A", DefaultModes.Default, UiCategory.Selection, 12, typeof(ClaySelectRingEdges), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.R, System.Windows.Forms.Keys.Control)]
    public sealed class ClaySelectRingEdges : ClayBaseCommand<ClayBaseViewModel>
    {
        #region class members
        static ClaySelectRingEdges _instance;
        #endregion
        #region constructor
        public ClaySelectRingEdges()
        {
            _instance = this;
        }
        public static ClaySelectRingEdges Instance
        {
            get { return _instance; }
        }
        #endregion
        #region read only
        public override bool MandatoryEdit
        {
            get
            {
                return true;
            }
        }
        public override string EnglishName
        {
            get { return Localization.Common._ClaySelectRingEdges; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClaySelectRingEdges; }
        }
        #endregion


        public static void Hotkey()
        {
            RunScriptHelper.Run("_-ClayCommand " + Localization.Common._ClaySelectRingEdges, true);
        }      

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSelectRingEdges;
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {                        
            return ImageResources.ICO_CLAYOO_SELECTION_SELECT_RING_EDGES;
        }
        
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
            {
                return Result.Failure;
            }
            if (!SelectionCallback.Instance.IsSelectionActive)
            {
                Dispose();
                return Result.Failure;
            }         
            
            // Unlike the naked-edge and uncrease commands, this one does not switch the mode
            // itself; it fails and leaves the user's current mode as it is.
            if (SelectionCallback.Instance.SelectionMode != ClayKernel.SelectionMode.Edge)
            {
                if(mode == RunMode.Interactive)
                    RhinoApp.WriteLine(Localization.Localize.sThis_command_works_with_Edge_selection_mode);
                Dispose();
                return Result.Failure;
            }

            // Returns Result.Nothing rather than Failure, which marks an empty selection as no
            // work instead of an error.
            if (DocumentTools.GetSelectedObjects<ClayObject>().Count == 0)
            {
                if (mode == RunMode.Interactive)
                    RhinoApp.WriteLine(Localization.Localize.sSelect_at_least_one_edge);
                Dispose();
                return Result.Nothing;
            }

            foreach (var obj in DocumentTools.GetSelectedObjects<ClayObjectBase>())
            {
                var element_subEl_id = obj.GetSelectionData();
                var ret = ClayMeshing.BitArrayHelpers.ExtractEdgeRegion(obj.PrimitiveClay, element_subEl_id.Item1);
                // Errors are handled per object, so one failing extraction does not stop the
                // remaining objects from being updated.
                if(!ret.HasError)
                    obj.SetSelectedIndices(ret.Indices, false);
            }

            Dispose();

            return Result.Success;
        }        
    }
}
