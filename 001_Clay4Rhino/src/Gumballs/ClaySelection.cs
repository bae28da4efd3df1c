/*
 * Bundles a clay with a selection held as a tuple of an index list and a bit array.
 */
namespace Gumballs
{
    internal class ClaySelection
    {
        internal ClayKernel.Geometry.Clay Clay;
        internal System.Tuple<System.Collections.Generic.List<int>, System.Collections.BitArray> Selection;

        internal ClaySelection(ClayKernel.Geometry.Clay clay, System.Tuple<System.Collections.Generic.List<int>, System.Collections.BitArray> selection)
        {
            Clay = clay;
            // Stores the given tuple reference, so later changes to its list or bit array are seen
            // through this object.
            Selection = selection;
        }
    }
}
