/*
 * Rhino command that extracts isocurves from clay objects and adds them to the active document as
 * curves. RunCommand disables the gumball, switches selection to edges, and takes the preselected
 * clay objects or prompts for edges. It then hands the selection to Solve, and on both the success
 * and the cancel paths it restores the earlier selection mode and disposes the command. Solve
 * builds an IsocurvePicker for each selected object. Hotkey starts the command through a script.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.UI;
// ReSharper disable UnusedMember.Global

namespace Clay4Rhino.Commands.Creation.ExtractIsocurve
{
    [Guid("3f455bf3-bb7e-440a-b942-cfe9f9945655")]
    [HotKeysDefinition.HotKeysDefinition("0A86E088-1724-4627-B835-477F6BCA1384", DefaultModes.Edit, UiCategory.Create, 8, typeof(ClayIsocurves), nameof(Hotkey), "HotkeyIcon", "HotkeyTitle")]
    public sealed class ClayIsocurves : ClayBaseCommand<ClayBaseViewModel>
    {

        /// <summary>
        /// Each construction replaces Instance, so it refers to the most recently created command.
        /// </summary>
        public ClayIsocurves()
        {
            Instance = this;
        }

        public static ClayIsocurves Instance { get; private set; }

        public override string EnglishName
        {
            get { return Localization.Common._ClayExtractIsocurve; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClayExtractIsocurve; }
        }


        public static void Hotkey()
        {
            // The leading underscore asks Rhino for the English command name, so the hotkey works
            // in any interface language.
            RunScriptHelper.Run("'_" + Localization.Common._ClayExtractIsocurve, true);
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cExtractIsocurve;
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_CREATE_ISOCURVES;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
            {
                return Result.Failure;
            }
            GumballController.GetCurrent().SetEnabled(false, default(Plane));

            SelectionMode originalMode = SelectionCallback.Instance.SelectionMode;
            // The mode is switched only when needed, and the same check guards each restore below,
            // so the user's original mode comes back.
            if (originalMode != SelectionMode.Edge)
            {
                ClaySetSelectionMode.Instance.ApplySelectionMode(SelectionMode.Edge);
            }
            Dictionary<Guid, ObjectSelectionState> selectedObjects;
            List<ClayObjectBase> selectedClayObjects = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            if (selectedClayObjects.Count == 0)
            {
                // With nothing preselected the user picks edges. Cancelling restores the mode,
                // disposes the command and reports Nothing rather than Failure.
                bool isGet = DocumentTools.PickObjects(Localization.Localize.sSelect_edges_and_press_Enter, SelectionMode.Edge,
                                                       out selectedObjects, 0, 0);
                if (!isGet)
                {
                    if (originalMode != SelectionMode.Edge)
                    {
                        ClaySetSelectionMode.Instance.ApplySelectionMode(originalMode);
                    }
                    Dispose();
                    return Result.Nothing;
                }
            }
            else
            {
                selectedObjects = ObjectSelectionState.CreateSelectionStates(selectedClayObjects);
            }

            // An empty selection ends the command with Failure before Solve runs.
            if (selectedObjects.Count == 0)
            {
                return Result.Failure;
            }

            Result result = Solve(selectedObjects, mode);
            if (originalMode != SelectionMode.Edge)
            {
                ClaySetSelectionMode.Instance.ApplySelectionMode(originalMode);
            }
            Dispose();
            return result;
        }

        private Result Solve(Dictionary<Guid, ObjectSelectionState> selectedObjects, RunMode mode)
        {
            foreach (KeyValuePair<Guid, ObjectSelectionState> item in selectedObjects)
            {
                ClayObjectBase selectedFacet = item.Value.ClayObjectSelected;
                // Basic view mode picks from the primitive clay, and any other mode uses the
                // smoothed clay.
                Clay selectedClay = selectedFacet.ViewMode == VisualizationMode.Basic ?
                                        selectedFacet.PrimitiveClay : selectedFacet.SmoothClay;

                IsocurvePicker extractIsocurveData =
                    new IsocurvePicker(selectedFacet, selectedClay, selectedFacet.ViewMode, mode,
                                       item.Value.DocumentSelection);
                // A curve is added only when picking succeeds and yields a curve. The method
                // returns Success even if no curve was added.
                if (extractIsocurveData.PickIsocurve())
                {
                    if (extractIsocurveData.Isocurve != null)
                    {
                        Guid guid=RhinoDoc.ActiveDoc.Objects.AddCurve(extractIsocurveData.Isocurve);
                    }
                }
            }
            return Result.Success;
        }
    }

}
