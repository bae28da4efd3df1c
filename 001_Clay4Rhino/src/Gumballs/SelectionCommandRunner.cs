/*
 * Applies a crease to the selected parts of each Clay object and replaces that object in the
 * active document with a creased copy. Selections given in any mode other than recon are first
 * converted to recon indices.
 */
using System;
using System.Collections.Generic;
using ClayKernel.Geometry;
using ClayKernel.Operations;
using Clay4Rhino.App;
using Clay4Rhino.Commands.Edition;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using SelectionMode = ClayKernel.SelectionMode;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;
namespace Gumballs
{
    /// <summary>
    /// Work on custom recon
    /// </summary>

    internal class SelectionCommandRunner
    {
        /// <summary>
        /// Applies the crease operation to the selection of each selected Clay object
        /// </summary>
        internal static Result RunSelectionCommand(RhinoDoc doc, RunMode mode, SelectionMode selectionMode, Dictionary<Guid, ObjectSelectionState> selection)
        {
            // Objects are handled one at a time, so an exception on one object stops the loop
            // after earlier objects have already been replaced.
            foreach (var pair in selection)
            {
                var newselection = pair.Value.OperationSelection; 
                // convert the selection when it is not given in recon mode
                if (selectionMode != SelectionMode.Recon)
                {
                    var conversion = ClayMeshing.BitArrayHelpers.ConvertSelection(pair.Value.ClayObjectSelected.GetClay(), selectionMode, SelectionMode.Recon, newselection, false);
                    if (conversion.HasError)
                    {
                        // A failed conversion throws instead of returning a failure Result.
                        throw new Exception("@M_BIM_S32");
                    }
                    newselection = conversion.Indices;
                    
                }

                Generate(pair.Value.ClayObjectSelected, newselection);

            }
            // Returns Success whenever no exception was raised, including for an empty dictionary.
            return Result.Success;
        }

        private static void Generate(ClayObjectBase obj, List<int> newSelection)
        {

            // The crease is applied to a copy of the clay, and the document object is then
            // replaced by the result.
            var newclay = new Clay(obj.GetClay());
            var temp = ClayooSetCreaseCommand.ApplyCrease(newSelection, newclay, obj);
            RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(obj.Id), temp);
        }

    }
}
