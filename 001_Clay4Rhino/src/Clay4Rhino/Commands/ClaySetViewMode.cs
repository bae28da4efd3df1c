/*
 * Switches how clay objects are displayed between visualization modes such as Basic, Smooth and
 * Cage. RunCommand offers either an explicit mode list or a toggle option, then
 * SetVisualizationMode records the dominant mode on SelectionCallback and rebuilds the selected
 * clay objects, or the ones from GetObjects when nothing is selected. After the rebuild it
 * refreshes editing, redraws and raises ViewModeChanged. ToggleSmoothModeCage flips the
 * SmoothModeCage setting and, outside Basic, runs a script for the other of Smooth and Cage. Undo
 * events store the previous dominant mode and cage flag, and undo2 swaps them back in while
 * registering the current ones for redo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Gumballs;
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using ClayKernel;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Clay4Rhino.Commands
{
    [HotKeysDefinition.HotKeysDefinition("5278CF31-EB8D-4D56-854A-2357B1B2F879", DefaultModes.ClayOrEdit, UiCategory.View, 12, typeof(ClaySetViewMode), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.Tab, Keys.None)]
    [System.Runtime.InteropServices.Guid("314bc9cf-f7c8-4621-9147-c5b50646a1fc")]
    [CommandStyle(Style.Hidden | Style.Transparent)]
    public sealed class ClaySetViewMode : ClayBaseCommand<ClayBaseViewModel>
    {
        public bool RuningCommand;
        private static ClaySetViewMode _instance;

        public ClaySetViewMode()
        {
            _instance = this;
        }

        /// <summary>
        /// Raised with null sender and null args at the end of every SetVisualizationMode call.
        /// </summary>
        internal event EventHandler ViewModeChanged;

        ///<summary>The only instance of the ClaySetViewMode command.</summary>
        public static ClaySetViewMode Instance { get { return _instance; } }
        public override string EnglishName { get { return Localization.Common._ClaySetViewMode; } }
        public override bool MandatoryEdit { get { return true; } }
        public override bool ShowPanel { get { return false; } }

        /// <summary>
        /// The same string-table script is passed both as the script and as the third argument.
        /// </summary>
        public static void Hotkey() => Clay4Rhino.App.RunScriptHelper.Run(StringTable.GetString(9517), true, StringTable.GetString(9517));

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid) => ImageResources.ICO_DISPLAYMODE_BASIC;

        public static string HotkeyTitle(Guid guid) => Localization.Localize.cSetViewMode;

        internal static void ToggleSmoothModeCage()
        {
            // The flag is flipped even in Basic mode, where it only decides which mode the toggle
            // option in RunCommand picks next.
            ClaySettings.SmoothModeCage = !ClaySettings.SmoothModeCage;

            if (SelectionCallback.Instance.DominantVisualization != VisualizationMode.Basic)
            {
                // Smooth turns into Cage, and any other non-Basic mode turns into Smooth.
                VisualizationMode visualizationMode = SelectionCallback.Instance.DominantVisualization == VisualizationMode.Smooth ? VisualizationMode.Cage : VisualizationMode.Smooth;

                // The chosen enum value is inserted into the string-table template via
                // string.Format.
                Clay4Rhino.App.RunScriptHelper.Run(string.Format(StringTable.GetString(9562), visualizationMode), true, string.Format(StringTable.GetString(9562), visualizationMode));
                return;
            }
        }

        private void ApplyVisualizationMode(VisualizationMode mode, List<ClayObjectBase> clayObjects, RhinoDoc doc)
        {
            foreach (ClayObjectBase clayObject in clayObjects)
            {
                // Selection is read before duplicating so the duplicate can get the same indices
                // back; only Item1 is reapplied, the BitArray is not used.
                Tuple<List<int>, System.Collections.BitArray> dataLayers = clayObject.GetSelectionData();

                // Order matters: view mode is set, meshes are rebuilt for it, and only then are
                // the saved indices selected on the new meshes.
                ClayObjectBase showedMesh = ClayMeshBuilder.DuplicateClayObject(clayObject, true);
                showedMesh.SetViewMode(mode);
                showedMesh.RebuildMeshes(true);
                showedMesh.SetSelectedIndices(dataLayers.Item1, true);

                // Replacing by the old Id keeps object identity; highlight is then cleared on the
                // new object.
                bool clayOBjectReplaced = doc.Objects.Replace(new ObjRef(clayObject.Id), showedMesh);
                showedMesh.Highlight(false);
            }
        }
        internal void SetVisualizationMode(VisualizationMode mode, RhinoDoc doc)
        {
            // The dominant mode is recorded even when there are no clay objects to rebuild.
            SelectionCallback.Instance.DominantVisualization = mode;

            List<ClayObjectBase> targets = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            // With no selected clay objects, the change applies to the objects GetObjects returns
            // instead.
            List<ClayObjectBase> fixedClayObjects = targets.Count > 0 ? targets : DocumentTools.GetObjects<ClayObjectBase>(false, false);
            ApplyVisualizationMode(mode, fixedClayObjects, doc);

            SelectionCallback.Instance.RefreshEditing();
            RhinoDoc.ActiveDoc.Views.Redraw();
            ViewModeChanged?.Invoke(null, null);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            GetOption go = new GetOption();
            // The mode list starts on Basic.
            int modeOptionIndex = go.AddOptionEnumList<VisualizationMode>(StringTable.GetString(9625), VisualizationMode.Basic);
            int smoothOptionIndex = go.AddOption(StringTable.GetString(9642));

            // Cancel or any other result returns Nothing with no change and no undo event.
            if (go.Get() == GetResult.Option)
            {
                // Both values are captured before SetVisualizationMode so the undo tag holds the
                // pre-command state.
                VisualizationMode vsModeBackup = SelectionCallback.Instance.DominantVisualization;
                bool v = ClaySettings.SmoothModeCage;
                VisualizationMode modeTarget;
                if (go.OptionIndex() == modeOptionIndex)
                {
                    modeTarget = go.GetSelectedEnumValue<VisualizationMode>();
                }
                else
                {
                    // Toggle: from Basic it goes to Smooth when SmoothModeCage is true, else to
                    // Cage; from Smooth or Cage it goes back to Basic.
                    modeTarget = SelectionCallback.Instance.DominantVisualization == VisualizationMode.Basic ? ClaySettings.SmoothModeCage ? VisualizationMode.Smooth : VisualizationMode.Cage : VisualizationMode.Basic;
                }
                SetVisualizationMode(modeTarget, doc);

                bool ae = doc.AddCustomUndoEvent(StringTable.GetString(9651), undo2, new Tuple<VisualizationMode, bool>(vsModeBackup, v));
                return Result.Success;
            }
            return Result.Nothing;
        }

        private void undo2(object sender, CustomUndoEventArgs e)
        {
            // The tag is read with "as", so a tag of any other type is ignored without changing
            // anything.
            Tuple<VisualizationMode, bool> info = e.Tag as Tuple<VisualizationMode, bool>;
            if (info != null)
            {
                // Current state is saved and registered first, so the undo can later be redone
                // with these values.
                Tuple<VisualizationMode, bool> sd = new Tuple<VisualizationMode, bool>(SelectionCallback.Instance.DominantVisualization, ClaySettings.SmoothModeCage);
                bool aei = e.Document.AddCustomUndoEvent(StringTable.GetString(9682), undo2, sd);

                // Only the stored mode and flag are restored here; objects are not rebuilt in this
                // handler.
                SelectionCallback.Instance.DominantVisualization = info.Item1;
                ClaySettings.SmoothModeCage = info.Item2;
            }
        }
    }
}
