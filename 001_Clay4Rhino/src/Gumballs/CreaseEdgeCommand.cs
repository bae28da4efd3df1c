/*
 * Runs an interactive crease-edge session over a set of clay objects. It hides the originals and
 * lets an EdgeDisplayViewModel preview them while the user toggles a borders-only option. On Enter
 * it writes the view model's objects back into the document in place of the originals.
 * ExecuteCommand goes ahead only if base.RunCommand succeeds, and Escape shows and reselects the
 * originals unchanged.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Clay4Rhino.Commands;
using Clay4Rhino.DocObjects;

namespace Gumballs
{
    internal class CreaseEdgeCommand : ClayBaseCommand<EdgeDisplayViewModel>
    {
        Rhino.Input.Custom.OptionToggle includeEdgesToggle;

        public CreaseEdgeCommand()
        {
        }

        internal Rhino.Commands.Result ExecuteCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode, Dictionary<Guid, ObjectSelectionState> clayObjects, bool flattenFaces, string command)
        {
            if (base.RunCommand(doc, mode) != Rhino.Commands.Result.Success)
            {
                this.Dispose();
                return Rhino.Commands.Result.Failure;
            }

            // The toggle is created before PopulateCommandLine, which registers it by reference,
            // so it has to exist before that call.
            includeEdgesToggle = new Rhino.Input.Custom.OptionToggle(false, LocalizationGlobal.Localization.Localize.sAll, ToCommandLineName(LocalizationGlobal.Localization.Localize.sOnly_Borders));
            InitCommandLine(command);
            PopulateCommandLine();
            _viewModel = new EdgeDisplayViewModel(clayObjects, flattenFaces) { FalseEvent = false };

            // Hiding the originals leaves only the view model's preview visible while the loop
            // runs.
            SetObjectVisibility(doc, clayObjects.Keys, false);

            _commandLine.AcceptNothing(true);
            bool loop = true;
            while (loop)
            {

                // perform the getting
                GetResult result = _commandLine.Get();

                if (result == GetResult.Option)
                {
                    // Any option result flips OnlyBoundaries on the view model; the toggle's own
                    // value is not read here. The redraw then shows the new preview.
                    _viewModel.OnlyBoundaries = !_viewModel.OnlyBoundaries;
                    doc.Views.Redraw();
                } 
                else if (result == GetResult.Cancel)
                {
                    SetObjectVisibility(doc, clayObjects.Keys, true);
                    this.Dispose();
                    return Rhino.Commands.Result.Cancel;
                }
                else if (result == GetResult.Nothing)
                {
                    // Enter with no input ends the loop and leads on to the commit below; a Cancel
                    // result has already returned with the originals restored.
                    loop = false;
                }
                
            }

            ChangeObjectsMode(clayObjects, _viewModel.ClayObjects);
            this.Dispose();
            return Rhino.Commands.Result.Success;
        }

        protected override void PopulateCommandLine()
        {
            _commandLine.ClearCommandOptions();
            _commandLine.AddOptionToggle(new Rhino.UI.LocalizeStringPair(StringTable.GetString(12520), LocalizationGlobal.Localization.Localize.sCreaseEdges), ref includeEdgesToggle);
        }

        /// <summary>
        /// Walks the dictionary and the list in step, so the c-th item of descendants replaces the
        /// c-th key in enumeration order. The list therefore needs at least as many items as the
        /// dictionary, in matching order. Each replacement first gets a duplicate of its original's
        /// attributes, and the hidden original is shown again before Replace.
        /// </summary>
        private void ChangeObjectsMode(Dictionary<Guid, ObjectSelectionState> clayObjects, List<ClayObjectBase> descendants)
        {
            int c = 0;
            foreach (KeyValuePair<Guid, ObjectSelectionState> kvp in clayObjects)
            {
                var objShowed = Rhino.RhinoDoc.ActiveDoc.Objects.Show(kvp.Key, true);
                descendants[c].Attributes = kvp.Value.ClayObjectSelected.Attributes.Duplicate();
                var replace = Rhino.RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(kvp.Key), descendants[c]);
                c++;
            }
        }

        /// <summary>
        /// The show path also selects each object, so a cancelled session leaves the originals
        /// visible and selected as the user picked them.
        /// </summary>
        private void SetObjectVisibility(Rhino.RhinoDoc doc, ICollection<Guid> collection, bool visibility)
        {
            foreach (Guid guid in collection)
            {
                if (visibility)
                {
                    doc.Objects.Show(guid, true);
                    doc.Objects.Select(guid, true);
                }
                else
                {
                    doc.Objects.Hide(guid, true);
                }
            }
        }
    }
}
