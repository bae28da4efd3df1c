/*
 * Defines a Rhino command, bound by default to the plus key, that calls SelectLoop for each
 * selected clay object in the current selection mode and applies the returned indices with
 * SetSelectedIndices(…, true). It runs only in an active selection session and does not change the
 * mode. The first object whose SelectLoop reports an error ends the command with Result.Nothing,
 * and any objects handled before it keep their new selection.
 */
using Clay4Rhino.App;
using HotKeysDefinition;
using ClayKernel.Geometry;
using Clay4Rhino.DocObjects;
using Gumballs;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using System;
using System.Runtime.InteropServices;

namespace Clay4Rhino.Commands.Selection
{
    [Guid("1DF9327F-5339-430F-B939-0D3A01F60261")]
    [HotKeysDefinition.HotKeysDefinition("BB3EF65B-B91F-4E25-BC0B-D85927313E80", DefaultModes.Default, UiCategory.Selection, 8, typeof(ClaySelectionGrow), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.Oemplus)]
    public sealed class ClaySelectionGrow : ClayBaseCommand<ClayBaseViewModel>
    {
        #region class members
        static ClaySelectionGrow _instance;
        #endregion
        #region constructor
        public ClaySelectionGrow()
        {
            _instance = this;
        }
        public static ClaySelectionGrow Instance
        {
            get { return _instance; }
        }
        #endregion
        #region read only
        public override string EnglishName
        {
            get { return Localization.Common._ClaySelectionGrow; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClaySelectionGrow; }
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
            RunScriptHelper.Run("_-ClayCommand " + Localization.Common._ClaySelectionGrow, true);
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSelectionGrow;
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_GROW_SELECTION;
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
                // Passes the session's current SelectionMode, so the same command works on
                // whichever kind of element is active.
                var ret = ClayMeshing.BitArrayHelpers.SelectLoop(obj.PrimitiveClay, SelectionCallback.Instance.SelectionMode, element_subEl_id.Item1);
                // Returns at once rather than skipping, so later objects in the list are left
                // untouched, though Dispose still runs on this path. For example, with three
                // selected objects where the second errors, only the first one is changed.
                if (ret.HasError)
                {
                    Dispose();
                    return Result.Nothing;
                }
                obj.SetSelectedIndices(ret.Indices, true);
            }

            Dispose();

            return Result.Success;
        }
    }
}
