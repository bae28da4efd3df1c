/*
 * Holds an index list and a bit array alongside the ResultBase data.
 */
using System.Collections.Generic;
using System.Collections;

namespace ClayMeshing
{
    internal class SelectionState : ResultBase
    {
        internal List<int> Indices;//temp selection for bitmask
        internal BitArray Bits;
    }
}
