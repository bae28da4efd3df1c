/*
 * Defines a Rhino command that switches clay selection to edge mode and, for each clay object,
 * replaces its selection with the result of SelectWhereConnected using IsBoundaryEdge as the
 * per-element test. The work runs only when the base command succeeds and a selection session is
 * active. Objects come from the current selection, or from GetObjects(true, true) when nothing is
 * selected. A static hotkey method re-runs the command through a script line, and the icon and
 * title methods supply the hotkey definition's display data.
 */
using Clay4Rhino.App;
using ClayKernel.Geometry;
using Clay4Rhino.DocObjects;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using System;
using System.Runtime.InteropServices;

namespace Clay4Rhino.Commands.Selection
{
    /// <summary>
    /// The Guid attribute gives the command a fixed identity. The HotKeysDefinition attribute names
    /// the Hotkey, HotkeyIcon and HotkeyTitle methods as strings, so renaming any of those methods
    /// means updating these strings too.
    /// </summary>
    [System.Runtime.InteropServices.Guid("2829A7DA-9333-4631-AD81-DF1544D47FA4")]
    [HotKeysDefinition.HotKeysDefinition("A5ACFC21-CD89-4F54-9E63-251378E0CAB5", DefaultModes.Default, UiCategory.Selection, 5, typeof(ClaySelectNakedEges), "Hotkey", "HotkeyIcon", "HotkeyTitle")]
    public sealed class ClaySelectNakedEges : ClayBaseCommand<ClayBaseViewModel>
    {
        // class members
        static ClaySelectNakedEges _instance;
        // constructor
        public ClaySelectNakedEges()
        {
            _instance = this;
        }
        public static ClaySelectNakedEges Instance
        {
            get { return _instance; }
        }
        // read only
        public override string EnglishName
        {
            get { return Localization.Common._ClaySelectNakedEdges; }
        }
        public override string LocalName
        {
            get { return Localization.Localize._ClaySelectNakedEdges; }
        }
        public override bool MandatoryEdit
        {
            get
            {
                return true;
            }
        }

        public static void Hotkey()
        {
            RunScriptHelper.Run("_-ClayCommand " + Localization.Common._ClaySelectNakedEdges, true);
        }
        

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_SELECT_NAKED_EDGES;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSelectNakedEdges;
        }

        protected override Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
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


            // Set before the loop, so whatever mode was active beforehand, the session is left in
            // edge mode after this command.
            SelectionCallback.Instance.SelectionMode = ClayKernel.SelectionMode.Edge;
            var objs = DocumentTools.GetSelectedObjects<ClayObjectBase>();

            // With no selected clay objects, the command falls back to GetObjects(true, true)
            // instead of doing nothing.
            if (objs.Count == 0)
            {
                objs = DocumentTools.GetObjects<ClayObjectBase>(true, true);
            }

            foreach (ClayObjectBase obj in objs)
            {
                var element_subEl_id = obj.GetSelectionData();
                // Only the first item of the selection tuple is passed on, and IsBoundaryEdge is
                // handed to SelectWhereConnected as the test applied to each element.
                var ret = ClayMeshing.BitArrayHelpers.SelectWhereConnected(obj.PrimitiveClay, new Func<Clay, int, bool>(ClayMeshing.BitArrayHelpers.IsBoundaryEdge), element_subEl_id.Item1);
                obj.SetSelectedIndices(ret.Indices, false);
            }
            
            Dispose();

            return Result.Success;
        }

    }
}
