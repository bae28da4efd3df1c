/*
 * Bundles a clay object, its extrude request, a transform and operation indices so they can be
 * passed around together.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using Clay4Rhino.DocObjects;

namespace Gumballs
{
    internal class SelectionOperation
    {
        internal ClayObjectBase ClayObject;
        internal ExtrudeRequest Selection;
        internal Transform ObjectTransform;
        internal List<int> OperationIndices;

        /// <summary>
        /// Stores the given references as they are; the index list is shared with the caller, not
        /// copied.
        /// </summary>
        internal SelectionOperation(ClayObjectBase clayObject, ExtrudeRequest selection, Transform objectTransform, List<int> operationIndices)
        {
            ClayObject = clayObject;
            Selection = selection;
            ObjectTransform = objectTransform;
            OperationIndices = operationIndices;
        }
    }
}
