/*
 * Small data holders for add-face and isocurve work. IsocurveRequest bundles a clay with an index,
 * symmetry and object attributes. AddFaceSettings holds defaults for the add-face mode, preview,
 * snapping, auto-close and tolerance. ObjectSwapAction records a swap of document objects that can
 * be applied and reverted.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using System;
using Clay4Rhino.Commands.Creation.AddFace;
using Clay4Rhino.DocObjects;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;

namespace Gumballs
{
    internal class IsocurveRequest
    {
        internal Clay Geometry;
        internal int Index;
        internal SymmetryInfoV2 Symmetry;
        internal ObjectAttributes ObjectAttributes;

        internal IsocurveRequest(Clay geometry, int index, SymmetryInfoV2 symmetry,
                                 ObjectAttributes objectAttributes)
        {
            Geometry = geometry;
            Index = index;
            Symmetry = symmetry;
            ObjectAttributes = objectAttributes;
        }
    }

    internal class AddFaceSettings
    {
        internal AddFaceMode Mode;
        internal bool previewEnabled;
        internal bool snapEnabled;
        internal bool autoClose;
        internal double Tolerance;

        internal AddFaceSettings()
        {
            Mode = AddFaceMode.Point;
            previewEnabled = snapEnabled = true;
            autoClose = false;
            Tolerance = 0.2;
        }
    }

    /// <summary>
    /// 历史效果缓存类
    /// </summary>
    internal class ObjectSwapAction
    {
        /// <summary>
        /// Objects deleted by Apply and undeleted by Revert.
        /// </summary>
        internal List<ClayObjectBase> objectsToRemove;
        /// <summary>
        /// Objects undeleted by Apply and deleted by Revert.
        /// </summary>
        internal List<ClayObjectBase> objectsToRestore;
        internal AddFaceMode Mode;
        internal List<int> firstIndices;
        internal List<int> secondIndices;

        internal ObjectSwapAction(List<ClayObjectBase> theObjectsToRemove,
                                  List<ClayObjectBase> theObjectsToRestore, AddFaceMode addMode,
                                  List<int> theFirstIndices, List<int> theSecondIndices)
        {
            objectsToRemove = theObjectsToRemove;
            objectsToRestore = theObjectsToRestore;
            Mode = addMode;
            // The index lists are copied, so later edits to the caller's lists leave this record
            // unchanged. The object lists are kept by reference.
            firstIndices = new List<int>(theFirstIndices);
            secondIndices = new List<int>(theSecondIndices);
        }

        /// <summary>
        /// Removes the first set from the active document and brings back the second. Revert does
        /// the reverse, so the calls must alternate, starting with Apply, for the document to match
        /// each state.
        /// </summary>
        internal void Apply()
        {
            foreach (ClayObjectBase item in objectsToRemove)
            {
                // The second argument asks Rhino to delete quietly, without warning messages.
                bool b = RhinoDoc.ActiveDoc.Objects.Delete(item.Id, true);
            }

            foreach (ClayObjectBase item in objectsToRestore)
            {
                bool b = RhinoDoc.ActiveDoc.Objects.Undelete(item);
            }
            return;
        }

        internal void Revert()
        {
            foreach (ClayObjectBase item in objectsToRemove)
            {
                bool b = RhinoDoc.ActiveDoc.Objects.Undelete(item);
            }

            foreach (ClayObjectBase item in objectsToRestore)
            {
                bool b = RhinoDoc.ActiveDoc.Objects.Delete(item.Id, true);
            }
        }
    }
}
