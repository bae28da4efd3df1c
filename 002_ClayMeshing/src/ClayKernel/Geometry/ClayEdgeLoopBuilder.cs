using System.Collections.Generic;
using ClayMeshing;

namespace ClayKernel
{
    /// <summary>
    /// Loops around a selection of a clay.
    /// </summary>
    internal static class ClayEdgeLoopBuilder
    {
        /// <summary>
        /// The border of a vertex selection: the faces whose corners are all selected, then the
        /// edges with one of those faces on a side, ordered into loops. OuterIndices holds each
        /// loop's vertices and InnerIndices its edges; both are empty when nothing borders.
        /// </summary>
        internal static IndexGroupSet GetVertexNeighborVertices(Geometry.Clay clay, List<int> vertexIndices)
        {
            var empty = new IndexGroupSet { OuterIndices = new List<List<int>>(), InnerIndices = new List<List<int>>() };
            List<int> faces = BitArrayHelpers.ExpandToMode(clay, SelectionMode.Face, vertexIndices).Indices;
            if (faces.Count == 0)
                return empty;

            List<int> edges = BitArrayHelpers.GetEdgesOfFaces(clay, faces).Indices;
            List<int> border = BitArrayHelpers.GetBoundaryEdges(clay, BitArrayHelpers.ToBitArray(faces, clay.Faces.Length), edges).Indices;
            if (border.Count == 0)
                return empty;

            IndexGroupSet loops = RegionTopology.ComputeBoundaryLoops(clay, border);
            if (loops.HasError)
            {
                empty.ErrorMessage = loops.ErrorMessage;
                return empty;
            }
            return loops;
        }
    }
}
