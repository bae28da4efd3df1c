/*
 * Defines a Rhino command that switches clay selection to edge mode and, for each clay object,
 * replaces its selection with the result of SelectWhereConnected using IsNotMarked as the
 * per-element test. It has the same structure as the naked-edge command and differs only in that
 * predicate. It uses the selected clay objects, or all objects from GetObjects(true, true) when
 * none are selected, and it disposes itself after processing.
 */
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using ClayKernel.Geometry;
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
    [System.Runtime.InteropServices.Guid("F124B2EF-6736-4a94-A59A-E7E63188601A")]
    [HotKeysDefinition.HotKeysDefinition("E0AF04D3-DB0A-4BCF-AEEB-A9FAC7D76C3F", DefaultModes.Default, UiCategory.Selection, 4, typeof(ClaySelectUncrease), "Hotkey", "HotkeyIcon", "HotkeyTitle")]
    public sealed class ClaySelectUncrease : ClayBaseCommand<ClayBaseViewModel>
    {
        // class members
        static ClaySelectUncrease _instance;
        // constructor
        public ClaySelectUncrease()
        {
            _instance = this;
        }
        public static ClaySelectUncrease Instance
        {
            get { return _instance; }
        }
        // read only
        public override string EnglishName
        {
            get { return Localization.Common._ClaySelectUncrease; }
        }
        public override string LocalName
        {
            get { return Localization.Localize._ClaySelectUncrease; }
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
            // Builds a command-line script from the English name, so the hotkey works the same way
            // regardless of the user's language setting.
            RunScriptHelper.Run("_-ClayCommand " + Localization.Common._ClaySelectUncrease, true);
        }        

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSelectUncrease;
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_SELECT_UNCREASE_EDGES;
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

            SelectionCallback.Instance.SelectionMode = ClayKernel.SelectionMode.Edge;
            var objs = DocumentTools.GetSelectedObjects<ClayObjectBase>();

            // An empty selection is not an error here: the fallback list is used instead, and if
            // that list is also empty the loop runs zero times and the command still returns
            // Success.
            if (objs.Count == 0)
            {
                objs = DocumentTools.GetObjects<ClayObjectBase>(true, true);
            }

            foreach (ClayObjectBase obj in objs)
            {
                var element_subEl_id = obj.GetSelectionData();
                // The predicate is passed as an explicit Func<Clay, int, bool>, the same shape
                // IsBoundaryEdge has in the naked-edge command, so swapping the test only means
                // changing this argument.
                var ret = ClayMeshing.BitArrayHelpers.SelectWhereConnected(obj.PrimitiveClay, new Func<Clay, int, bool>(ClayMeshing.BitArrayHelpers.IsNotMarked), element_subEl_id.Item1);
                obj.SetSelectedIndices(ret.Indices, false);
            }

            Dispose();

            return Result.Success;
        }

    }
}
