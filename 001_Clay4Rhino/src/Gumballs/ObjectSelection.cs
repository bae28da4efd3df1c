/*
 * Turns per-object document selections into groups of inner indices, one ObjectSelection per Clay
 * object, by computing boundary loops on each object's primitive clay.
 */
using System;
using System.Collections.Generic;
using Clay4Rhino.DocObjects;

namespace Gumballs
{
    /// <summary>
    /// Edge groups selected on one Clay object
    /// </summary>
    internal class ObjectSelection
    {
        internal ObjectSelection(Guid objectId, List<List<int>> selection)
        {
            ObjectId = objectId;
            Selection = selection;
        }

        internal Guid ObjectId { get; private set; }

        internal List<List<int>> Selection { get; private set; }

        internal static List<ObjectSelection> CreateSelections(Dictionary<Guid, ObjectSelectionState> states, out string error)
        {
            // The error stays empty on success, including for an empty dictionary, which yields an
            // empty list.
            error = string.Empty;
            var selections = new List<ObjectSelection>();
            foreach (var pair in states)
            {
                ClayObjectBase clayObject = pair.Value.ClayObjectSelected;
                var result = ClayMeshing.RegionTopology.ComputeBoundaryLoops(clayObject.PrimitiveClay, pair.Value.DocumentSelection);
                // The first failing object aborts the whole call: null is returned with that
                // object's message, and groups built so far are dropped.
                if (result.HasError)
                {
                    error = result.ErrorMessage;
                    return null;
                }
                selections.Add(new ObjectSelection(clayObject.Id, result.InnerIndices));
            }
            return selections;
        }

        internal bool HasSingleSelection()
        {
            // True only when exactly one group was selected; a null selection gives false.
            return Selection != null && Selection.Count == 1;
        }
    }
}
