/*
 * Base for operations that run on one or more clays, each with an optional list of face indices.
 * Subclasses run through Execute or ExecuteWith and store their result, which callers read through
 * Output.
 */
using System.Collections.Generic;
using ClayKernel.Geometry;

namespace ClayMeshing
{
    internal abstract class ClayOperation
    {
        protected ClayResult Result;
        protected List<int>[] FaceGroups;
        protected Clay[] Clays;

        internal abstract bool Execute();

        internal abstract bool ExecuteWith(params object[] args);

        internal ClayOperation(Clay[] clays, List<int>[] faceGroups = null)
        {
            Clays = clays;
            FaceGroups = faceGroups;
        }

        internal ClayOperation(Clay clay, List<int> faceGroup = null)
        {
            Clays = new Clay[] { clay };
            // The single-clay form always builds a one-entry FaceGroups array, even when its entry
            // is null. The array form leaves FaceGroups itself null when no groups are given.
            FaceGroups = new List<int>[] { faceGroup };
        }

        protected ClayOperation()
        {
        }

        internal ClayResult Output
        {
            get { return Result; }
        }
    }
}
