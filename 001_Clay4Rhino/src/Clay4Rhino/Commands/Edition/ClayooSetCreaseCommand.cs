/*
 * A crease command for clay objects takes the current clay selection, or asks for edges when there
 * is none, and passes it to a runner chosen by selection mode, with the gumball disabled
 * meanwhile. ApplyCrease is a separate helper: it marks listed vertices as crease vertices and
 * builds a new clay object from the geometry, leaving insertion into the document to the caller.
 */
namespace Clay4Rhino.Commands.Edition
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Rhino;

    using ClayKernel;
    using ClayKernel.Geometry;
    using DocObjects;
    using DocObjects.Custom;
    using Edition;
    using HotKeysDefinition;
    using LocalizationGlobal;
    using Rhino.Commands;
    using Rhino.Geometry;
    using Toolbar;

    using global::Gumballs;
    using Clay4Rhino.App;
    using static Clay4Rhino.App.Settings;
    using SelectionMode = ClayKernel.SelectionMode;


    [global::HotKeysDefinition.HotKeysDefinition(
        "EE35555D-6C9D-4599-A05A-DF8EADEEF257",
        DefaultModes.Standard,
        UiCategory.Clayoo4Rhino,
        17,
        typeof (ClayooSetCreaseCommand),
        nameof (Hotkey),
        nameof (HotkeyIcon),
        nameof (HotkeyTitle),
        Keys.None
        )]
    [Guid("df462fd0-0ba4-4266-94e8-cd8b0d4e9f3e")]
    public sealed class ClayooSetCreaseCommand : ClayBaseCommand<ClayBaseViewModel>
    {
        #region Fields

        /// <summary>
        /// Set by each constructor call; Instance returns the most recently constructed object.
        /// </summary>
        private static ClayooSetCreaseCommand s_instance;

        /// <summary>
        /// Reset to false at the start of each run and passed as it stands to the edge router.
        /// </summary>
        private bool _isEdgeCreaseBase = false;

        #endregion

        #region Constructors

        public ClayooSetCreaseCommand() => s_instance = this;

        #endregion

        public static ClayooSetCreaseCommand Instance => s_instance;

        public override string EnglishName => Localization.Common._ClayCrease;

        public override string LocalName => Localization.Localize._ClayCrease;

        public override bool MandatoryEdit => true;

        #region Command Hotkeys

        /// <summary>
        /// Gets the hotkey method for the definition.
        /// This method must be static for all commands that need it.
        /// </summary>
        public static void Hotkey() =>
            RunScriptHelper.Run(Common.CLAYOO_IN_RHINO + Localization.Common._ClayCrease, true);

        /// <summary>
        /// Gets the hotkey title for the definition.
        /// This method must be static for all commands that need it.
        /// </summary>
        public static string HotkeyTitle(Guid guid) => Localization.Localize.cCrease;

        /// <summary>
        /// Gets the hotkey icon for the definition.
        /// This method must be static for all commands that need it.
        /// </summary>
        public static Bitmap HotkeyIcon(Guid guid) =>
             ImageResources.ICO_CLAYOO_EDITION_CREASE;

        #endregion

        #region Methods

        /// <summary>
        /// Sets TypeInPrimitive to CreaseVertex for each index in vertsProcesseur, which must be
        /// valid vertex indices of sourceClayGeo; a repeated index just sets the same value again.
        /// It then builds an object with the global smooth level and the source object's symmetry
        /// info, and returns it without adding it to the document.
        /// </summary>
        internal static ClayObjectBase ApplyCrease(
            List<int> vertsProcesseur,
            Clay sourceClayGeo,
            ClayObjectBase sourceClayObject)
        {
            vertsProcesseur.ForEach(
            vert => { sourceClayGeo.Vertices[vert].TypeInPrimitive = ClayMeshVertexType.CreaseVertex; });

            Clay result = sourceClayGeo;
            return ClayMeshBuilder.CreateClayObject(
                    result,
                    SelectionCallback.Instance.DominantVisualization,
                    ClaySettings.SmoothLevel,
                    sourceClayObject.GetSymmetryInfo()
                    );
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            _isEdgeCreaseBase = false;

            // oldMode is put back at the end, while currentSelectionMode switches to Edge when the
            // user has to pick.
            SelectionMode oldMode = SelectionCallback.Instance.SelectionMode;
            SelectionMode currentSelectionMode = SelectionCallback.Instance.SelectionMode;

            // The gumball stays disabled during the command and is enabled again on both return
            // paths.
            GumballController.GetCurrent().SetEnabled(false, default(Plane));

            // Preselected clay objects become selection states; an empty map leads to the edge
            // pick.
            Dictionary<Guid, ObjectSelectionState> clayselect =
                ObjectSelectionState.CreateSelectionStates(DocumentTools.GetSelectedObjects<ClayObjectBase>());

            if (clayselect.Count == 0)
            {
                bool sel = DocumentTools.PickObjects(Localization.Localize.sSelect_edges_and_press_Enter, SelectionMode.Edge, out clayselect, 0, 0);
                // A failed pick returns Nothing rather than Failure, after enabling the gumball
                // again.
                if (sel == false)
                {
                    RhinoApp.WriteLine(Localization.Localize.sThe_selection_is_invalid);
                    GumballController.GetCurrent().SetEnabled(true, default(Plane));
                    Dispose();
                    return Result.Nothing;
                }
                currentSelectionMode = SelectionMode.Edge;
            }

            // Every mode other than Face goes to SelectionCommandRunner with that mode; Face goes
            // to EdgeSelectionRouter with the command's title, and HotkeyTitle ignores its guid.
            // The chosen runner's result becomes the command's result.
            Result val = currentSelectionMode != SelectionMode.Face ? SelectionCommandRunner.RunSelectionCommand(doc, mode, currentSelectionMode, clayselect) : EdgeSelectionRouter.Route(doc, mode, clayselect, _isEdgeCreaseBase, HotkeyTitle(Guid.Empty));

            GumballController.GetCurrent().SetEnabled(true, default(Plane));

            // Puts back the selection mode read at the start of the run.
            SelectionCallback.Instance.SelectionMode = oldMode;

            Dispose();
            return val;
        }

        #endregion
    }
}
