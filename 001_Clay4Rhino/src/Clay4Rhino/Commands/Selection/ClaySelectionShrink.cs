/*
 * Defines a Rhino command, bound by default to the minus key, that calls SelectRing for each
 * selected clay object in the current selection mode and applies the indices with
 * SetSelectedIndices(…, true). It runs only in an active selection session and leaves the mode
 * unchanged. Unlike the grow command, an object whose call errors or yields no indices is skipped
 * and the loop continues, so the command returns Success even when no object changed.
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
    [Guid("4AE15669-57E4-461D-8AE1-EE4A202A034F")]
    [HotKeysDefinition.HotKeysDefinition("865BDBDD-000C-44F2-BBDD-0EE0B987EEE9", DefaultModes.Default, UiCategory.Selection, 9, typeof(ClaySelectionShrink), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.OemMinus)]
    public sealed class ClaySelectionShrink : ClayBaseCommand<ClayBaseViewModel>
    {
        #region class members
        /// <summary>
        /// Holds the most recently constructed instance; Instance returns null until the
        /// constructor has run.
        /// </summary>
        static ClaySelectionShrink _instance;
        #endregion
        #region constructor
        public ClaySelectionShrink()
        {
            _instance = this;
        }
        public static ClaySelectionShrink Instance
        {
            get { return _instance; }
        }
        #endregion
        #region read only
        public override string EnglishName
        {
            get { return Localization.Common._ClaySelectionShrink; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClaySelectionShrink; }
        }
        public override bool MandatoryEdit
        {
            get
            {
                return true;
            }
        }
        #endregion

        public static void Hotkey()
        {
            RunScriptHelper.Run("_-ClayCommand " + Localization.Common._ClaySelectionShrink, true);
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSelectionShrink;
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_SHRINK_SELECTION;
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

            foreach (var obj in DocumentTools.GetSelectedObjects<ClayObjectBase>())
            {
                var element_subEl_id = obj.GetSelectionData();
                var ret = ClayMeshing.BitArrayHelpers.SelectRing(obj.PrimitiveClay, SelectionCallback.Instance.SelectionMode, element_subEl_id.Item1);
                // HasError is tested first, so Indices is never read after a failed call.
                // Requiring a non-empty result means an empty ring never clears an object's
                // existing selection: if SelectRing returns zero indices for an object, that
                // object keeps what it had.
                if (!ret.HasError && ret.Indices.Count > 0)
                {
                    obj.SetSelectedIndices(ret.Indices, true);
                }
            }  

            Dispose();

            return Result.Success;
        }

    }
}
