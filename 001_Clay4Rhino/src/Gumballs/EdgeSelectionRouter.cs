/*
 * Chooses which command handles an edge selection. If any selected object's operation faces split
 * into a region of more than one face, it runs CreaseEdgeCommand. Otherwise it falls back to patch
 * selection, which is also the path taken for an empty dictionary.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using ClayKernel;
using Clay4Rhino.DocObjects;

namespace Gumballs
{
    internal class EdgeSelectionRouter
    {

        internal static Rhino.Commands.Result Route(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode, Dictionary<Guid, ObjectSelectionState> clayObjects, bool flattenFaces, string command)
        {
            bool multipleSelection = false;
            foreach (KeyValuePair<Guid, ObjectSelectionState> kvp in clayObjects)
            {
                List<int> operationSelection = kvp.Value.OperationSelection;
                // Only the PrimaryGroups of the split are checked; each group is a list of face
                // indices.
                List<List<int>> faceIndices = ClayMeshing.RegionTopology.SplitIntoRegions(kvp.Value.ClayObjectSelected.GetClay(), operationSelection).PrimaryGroups;

                foreach (List<int> faces in faceIndices)
                {
                    if (faces.Count > 1)
                    {
                        multipleSelection = true;
                    }
                }
            }

            if (!multipleSelection) return SelectionCommandRunner.RunSelectionCommand(doc, mode, SelectionMode.Patch, clayObjects);
            CreaseEdgeCommand c = new CreaseEdgeCommand();
            Rhino.Commands.Result result = c.ExecuteCommand(doc, mode, clayObjects, flattenFaces, command);
            c.Dispose();
            return result;
        }
    }
}
