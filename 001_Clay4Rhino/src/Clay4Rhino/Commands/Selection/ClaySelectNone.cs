/*
 * Defines a Rhino command that clears sub-element selection on clay objects by calling
 * SetSelectedIndices(null, true) on each object returned by GetObjects(true, true). It does
 * nothing unless the base command succeeds and a selection session is active, and it disposes
 * itself before returning. Unlike the edge commands, it leaves the selection mode unchanged and
 * never asks which objects are selected.
 */
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using System;
using System.Runtime.InteropServices;

namespace Clay4Rhino.Commands.Selection
{
    [System.Runtime.InteropServices.Guid("8AD48944-2CE4-4309-BF72-6D7A12E0B30B")]
    [HotKeysDefinition.HotKeysDefinition("F95A6630-085A-476C-A425-6BB01969F5DE", DefaultModes.Default, UiCategory.Selection, 1, typeof(ClaySelectNone), "Hotkey", "HotkeyIcon", "HotkeyTitle")]
    public sealed class ClaySelectNone : ClayBaseCommand<ClayBaseViewModel>
    {
        // class members
        static ClaySelectNone _instance;
        // constructor
        public ClaySelectNone()
        {
            _instance = this;
        }
        public static ClaySelectNone Instance
        {
            get { return _instance; }
        }
        // read only
        public override string EnglishName
        {
            get { return Localization.Common._ClaySelectNone; }
        }
        public override string LocalName
        {
            get { return Localization.Localize._ClaySelectNone; }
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
            // The underscore prefix makes Rhino read the command name as English, so the English
            // name is used here rather than the localized one, whatever the user's language.
            RunScriptHelper.Run("_-ClayCommand " + Localization.Common._ClaySelectNone, true);
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_SELECT_NONE;
        }


        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSelectNone;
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

            // Uses the same GetObjects(true, true) list that the edge commands fall back to when
            // nothing is selected; with an empty list, the loop runs zero times and the command
            // still returns Success.
            foreach (var obj in DocumentTools.GetObjects<ClayObjectBase>(true, true))
            {
                obj.SetSelectedIndices(null, true);
            }

            Dispose();

            return Result.Success;
        }
    }
}
