/*
 * Moves selections between Rhino's active document and SelectionSetData records. CaptureSelection
 * writes the currently selected objects and their sub-element indices into a set. ApplySelection
 * restores a set by switching the global selection mode, clearing the document selection and
 * reselecting each stored object. Collection is the single list of sets shared by all callers.
 */
using Rhino;
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.Linq;
using System.Collections;
using ClayKernel;
using Clay4Rhino.DocObjects;

namespace Gumballs
{
    static class SelectionService
    {
        internal static SelectionCollection Collection = new SelectionCollection();

        internal static bool ApplySelection(
            SelectionSetData selectionSet)
        {
            var result = false;
            // The mode is set before the loop because the mask sizes below are chosen from the
            // mode read back from SelectionCallback.
            SelectionCallback.Instance.SelectionMode =
                selectionSet.Mode;
            var count = RhinoDoc.ActiveDoc.Objects.UnselectAll();
            foreach (var selObjPair in selectionSet.Indices)
            {
                // Objects no longer in the document come back as null and are skipped.
                var rhinoObject = RhinoDoc.ActiveDoc.Objects.Find(selObjPair.Key);
                if ((rhinoObject as ClayObjectBase) != null)
                {
                    var element = rhinoObject as ClayObjectBase;
                    BitArray mask = null;
                    var selectionMode = SelectionCallback.Instance.SelectionMode;
                    // result is set to true again for each clay object, so a failure on an earlier
                    // object does not carry over to later ones.
                    result = true;
                    switch (selectionMode)
                    {
                        case SelectionMode.Object:
                            mask = new BitArray(1);
                            break;
                        case SelectionMode.Face:
                            mask = new BitArray(
                                element.PrimitiveClay.Faces.Length);
                            break;
                        case SelectionMode.Edge:
                            mask = new BitArray(
                                element.PrimitiveClay.Edges.Length);
                            break;
                        case SelectionMode.Vertex:
                            mask = new BitArray(
                                element.PrimitiveClay.Vertices.Length);
                            break;
                    }

                    var selectedIndices = new List<int>();
                    if (mask != null)
                    {
                        foreach (var value in selObjPair.Value)
                        {
                            if (selectionMode != SelectionMode.Object)
                            {
                                // Example: in Face mode on an object with 6 faces, indices {2, 7}
                                // give a mask of length 6. Index 7 is out of range, so result
                                // becomes false and that object's indices are not applied.
                                if (value < mask.Length)
                                    mask[value] = true;
                                else
                                    result = false;
                                selectedIndices.Add(value);
                            }
                            else
                                selectedIndices.Add(value);
                        }
                    }

                    // A mode outside the four cases leaves the mask null, so an empty index list
                    // is applied.
                    if (result)
                        element.SetSelectedIndices(selectedIndices, true);
                }
                else if (rhinoObject != null)
                    result |= RhinoDoc.ActiveDoc.Objects.Select(new ObjRef(selObjPair.Key));
            }

            GumballController.GetCurrent().Activate(true, default(Plane));
            RhinoDoc.ActiveDoc.Views.Redraw();
            return result;
        }

        internal static bool CaptureSelection(SelectionSetData selectionSet)
        {
            var result = false;
            foreach (var rhinoObject in RhinoDoc.ActiveDoc.Objects)
            {
                if (rhinoObject.IsSelected(true) != 0)
                {
                    // Old contents are cleared only when the first selected object is found, so
                    // with nothing selected the set is left unchanged and false is returned.
                    if (!result)
                        selectionSet.Indices.Clear();
                    var id = rhinoObject.Id;
                    // Non-clay objects are stored with an empty index list.
                    var subList = new List<int>();
                    if (rhinoObject is ClayObjectBase)
                        subList = (rhinoObject as ClayObjectBase)?.GetSelectionData()
                                                                 .Item1;
                    selectionSet.Indices.Add(id, subList);
                    result = true;
                }
            }

            return result;
        }
    }
}
