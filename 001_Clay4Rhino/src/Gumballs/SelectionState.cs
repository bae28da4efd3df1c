/*
 * Snapshots the selection of clay objects as the global selection mode plus a map from object id
 * to selected sub-element indices, and can later write such a snapshot back. FromDocument and
 * Apply both query clay objects through DocumentTools and read or set the mode on
 * SelectionCallback. Their doc arguments are not used, and Apply redraws RhinoDoc.ActiveDoc.
 */
using ClayKernel;
using Rhino;
using System;
using System.Collections;
using System.Collections.Generic;
using Clay4Rhino.DocObjects;

namespace Gumballs
{
    class SelectionState
    {
        /// <summary>
        /// Keyed by object Id, each value holding the indices that GetSelectionData returned for
        /// that object.
        /// </summary>
        protected Dictionary<Guid, List<int>> indicesById;
        protected SelectionMode selectionMode;
        
        internal SelectionState(SelectionMode mode)
        {
            selectionMode = mode;
            indicesById = new Dictionary<Guid, List<int>>();
        }

        internal Dictionary<Guid, List<int>> Indices
        {
            get => indicesById;
            set => indicesById = value;
        }

        internal SelectionMode Mode
        {
            get => selectionMode;
            set => selectionMode = value;
        }

        internal static SelectionState FromDocument(RhinoDoc doc)
        {
            var result = new SelectionState(
                SelectionCallback.Instance.SelectionMode);
            // Dictionary.Add throws if the same Id appears twice in the enumeration.
            foreach (var selectedElement in DocumentTools.GetObjects<ClayObjectBase>(true, true))
            {
                var key = selectedElement.Id;
                var value = selectedElement?.GetSelectionData().Item1;
                result.Indices.Add(key, value);
            }

            return result;
        }

        internal static void Apply(SelectionState state, RhinoDoc doc)
        {
            // The stored mode becomes the global mode before any indices are applied.
            SelectionCallback.Instance.SelectionMode =
                state.Mode;
            foreach (var selObjPair in state.Indices)
            {
                // Every clay object is scanned for each stored id, so the cost grows with stored
                // ids times clay objects; ids that match no object are skipped.
                foreach (var element in DocumentTools.GetObjects<ClayObjectBase>(true, true))
                {
                    if (selObjPair.Key != element.Id) continue;
                    var clayObject = element;
                    if (clayObject != null)
                    {
                        BitArray mask = null;
                        // Indices at or beyond the mask length are skipped when building the
                        // mask, and in Object
                        // mode the length is 1.
                        switch (SelectionCallback.Instance.SelectionMode)
                        {
                            case SelectionMode.Object:
                                mask = new BitArray(1);
                                break;
                            case SelectionMode.Face:
                                mask =
                                    new BitArray(clayObject.PrimitiveClay
                                                           .Faces.Length);
                                break;
                            case SelectionMode.Edge:
                                mask =
                                    new BitArray(clayObject.PrimitiveClay
                                                           .Edges.Length);
                                break;
                            case SelectionMode.Vertex:
                                mask =
                                    new BitArray(clayObject.PrimitiveClay
                                                           .Vertices.Length);
                                break;
                        }

                        if (mask != null)
                            foreach (var index in selObjPair.Value)
                                if (index < mask.Length) mask[index] = true;
                        // Indices are applied as stored, whether or not they fell inside the mask,
                        // and unlike ApplySelection nothing is unselected beforehand.
                        clayObject.SetSelectedIndices(selObjPair.Value, true);
                    }
                }
            }

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// True when there are no entries or every entry's list is empty; for example {a: [], b:
        /// []} is empty while {a: [3]} is not.
        /// </summary>
        internal bool IsEmpty()
        {
            foreach (var pair in indicesById)
                if (pair.Value.Count > 0) return false;
            return true;
        }
    }
}
