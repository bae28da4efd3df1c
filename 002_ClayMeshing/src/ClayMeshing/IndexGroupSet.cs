/*
 * Result object holding outer and inner groups of integer indices, each group a list, alongside
 * ResultBase's error state.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace ClayMeshing
{
    internal class IndexGroupSet : ResultBase
    {
        internal System.Collections.Generic.List<System.Collections.Generic.List<int>> OuterIndices;

        internal System.Collections.Generic.List<System.Collections.Generic.List<int>> InnerIndices;
    }
}
