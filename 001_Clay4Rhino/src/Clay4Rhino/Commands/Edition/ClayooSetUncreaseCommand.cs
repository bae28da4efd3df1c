using System;
using System.Collections.Generic;
using System.Drawing;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Operations;
using ClayKernel.Symmetry;
using ClayToNurbs;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Gumballs;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using RhinoWindows;
using HotKeysDefinition;
using Guid = System.Guid;
using Result = Rhino.Commands.Result;

namespace Clay4Rhino.Commands.Edition
{
    /// <summary>
    /// Represents the ClayooSetUncrease command.
    /// </summary>
    [System.Runtime.InteropServices.Guid("830f6d41-834b-4ac1-af78-62669F8AFF83")]
    [HotKeysDefinition.HotKeysDefinition("C7BC5243-E6CD-4163-BF66-253841CAB91E", DefaultModes.ModellingMode, UiCategory.Modelling, 18, typeof(ClayooSetUncreaseCommand), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
    public sealed class ClayooSetUncreaseCommand : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Gets the only instance of the ClayooSetUncreaseCommand command.
        /// </summary>
        #region Singleton
        private static ClayooSetUncreaseCommand _ClayooUncreaseCommand;
        /// <summary>
        /// Initializes a new instance of the ClayooSetUncreaseCommand class.
        /// </summary>
        public ClayooSetUncreaseCommand()
        {
            // Each construction overwrites the static field, so Instance returns the most recently
            // created command object.
            _ClayooUncreaseCommand = this;
        }

        /// <summary>
        /// The default property.
        /// </summary>
        public static ClayooSetUncreaseCommand Instance => _ClayooUncreaseCommand;
        #endregion
        #region Mandatory Methods
        /// <summary>
        /// this methods return the English name of the command for the macro recording 
        /// to be language-independent.
        /// </summary>
        public override string EnglishName => Localization.Common._ClayUncrease;

        /// <summary>
        /// this methods return the Local name of the command for the command history. 
        /// It can be the same as the English one. 
        /// </summary>
        public override string LocalName => Localization.Localize._ClayUncrease;
        #endregion

        /// <summary>
        /// Determines if this command can be used within a Command Macro.
        /// </summary>
        public override bool MandatoryEdit => true;

        public static void Hotkey()
        {
            // The leading underscore runs the command by its English name, so the hotkey works in
            // any interface language.
            RunScriptHelper.Run("_" + Localization.Common._ClayUncrease, true, "");
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cUncrease;
        }


        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_EDITION_UNCREASE;
        }

        #region Run command
        /// <summary>
        /// Callback function on run command.
        /// </summary>
        /// <param name="doc"> parameter. </param>
        /// <param name="mode"> parameter. </param>
        /// <returns> Result of the command (Cancel, Failed, ...). </returns>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;
            // The mode in use before the command starts, restored by ResetActiveMode on every exit
            // path.
            SelectionMode selectionMode = SelectionCallback.Instance.SelectionMode;
            // The current selection is cleared only when the mode changes, so picks made in
            // another mode never reach the edge list.
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Edges)
            {
                doc.Objects.UnselectAll();
                SelectionCallback.Instance.SelectionMode = SelectionMode.Edges;
            }
            // The gumball stays off while the command runs and is turned back on in
            // ResetActiveMode.
            GumballController.GetCurrent().SetEnabled(false, default(Rhino.Geometry.Plane));
            Dictionary<Guid, ObjectSelectionState> clayObjIDToOpSel = ObjectSelectionState.CreateSelectionStates(DocumentTools.GetSelectedObjects<ClayObjectBase>());
            // A preselection is used as is; the user is prompted only when nothing is preselected.
            // A cancelled or empty pick ends the command with Result.Nothing.
            if (clayObjIDToOpSel.Count == 0 &&
                !DocumentTools.PickObjects(Localization.Localize.sSelect_edges_and_press_Enter,
                    SelectionMode.Edges, out clayObjIDToOpSel, 0, 0))
            {
                ResetActiveMode(selectionMode);
                Dispose();
                return Result.Nothing;
            }
            foreach (KeyValuePair<Guid, ObjectSelectionState> keyValuePair in clayObjIDToOpSel)
            {
                ObjectSelectionState selFace = keyValuePair.Value;
                // In edge mode these are indices into clay.EdgesList.
                List<int> listSelectedFace = selFace.OperationSelection;

                Clay clay = new Clay(selFace.ClayObjectSelected.GetClay());
                SymmetryInfoV2 symInfo = selFace.ClayObjectSelected.GetSymmetryInfo();

                foreach (var faceset in listSelectedFace)
                {
                    clay.Edges[faceset].Marked = false;
                }
                // The rebuilt object takes the global dominant visualization, not the view mode of
                // the object it replaces.
                var objectBase = ClayMeshBuilder.CreateClayObject(clay, SelectionCallback.Instance.DominantVisualization, selFace.ClayObjectSelected.SmoothLevel, symInfo);
                // Duplicated attributes keep layer, colour and the other object settings on the
                // replacement.
                objectBase.Attributes = selFace.ClayObjectSelected.Attributes.Duplicate();
                bool replaceByUncreased =
                        doc.Objects.Replace(new ObjRef(keyValuePair.Key), objectBase);
            }
            ResetActiveMode(selectionMode);
            return Result.Success;
        }
        #endregion

        /// <summary>
        /// Re-enables the gumball, restores the earlier selection mode and disposes the command.
        /// </summary>
        private void ResetActiveMode(SelectionMode selectionMode)
        {
            GumballController.GetCurrent().SetEnabled(true, default(Rhino.Geometry.Plane));
            SelectionCallback.Instance.SelectionMode = selectionMode;

            Dispose();
        }
    }
}
