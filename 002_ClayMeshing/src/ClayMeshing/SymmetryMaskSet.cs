/*
 * Turns a symmetry's stored index lists into bit masks of vertCount bits: one from the vertex
 * symmetry boundary, plus one per axis built from that axis's vertex map entries.
 */
using System.Collections;
using System.Collections.Generic;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using Rhino.Geometry;

namespace ClayMeshing
{
    internal class SymmetryMaskSet
    {
        /// <summary>
        /// Axis masks stay null when the boundary list is empty or when the axis has no map entry.
        /// </summary>
        internal BitArray VertexMask, XMask, YMask,ZMask;
        /// <param name="vertCount">顶点数量</param>
        /// <param name="edgeCount">边数量</param>
        public SymmetryMaskSet(int vertCount, int edgeCount, SymmetryInfoV2 symmetry)
        {
            this.VertexMask = BitArrayHelpers.ToBitArray(symmetry.VertexSymmetryBoundary, vertCount);
            if (symmetry.VertexSymmetryBoundary.Count != 0)
            {
                this.XMask = this.BuildAxisMask(symmetry, SymmetryAxis.X, vertCount, edgeCount);
                this.YMask = this.BuildAxisMask(symmetry, SymmetryAxis.Y, vertCount, edgeCount);
                this.ZMask = this.BuildAxisMask(symmetry, SymmetryAxis.Z, vertCount, edgeCount);
            }
        }

        /// <summary>
        ///  使用一个数组表示镜像面。设置该数组的值为1，其余为0
        /// </summary>
        private BitArray BuildAxisMask(SymmetryInfoV2 symmetry, SymmetryAxis symmetryAxis, int vertCount, int edgeCount )
        {

            // An axis missing from the map gives a null mask, not an empty one.
            if (!symmetry.SymmetryEdgeVertices.ContainsKey(symmetryAxis))
            {
                return null;
            }
            List<int> edgeVertices = symmetry.SymmetryEdgeVertices[symmetryAxis];
            // Non-empty lists are expanded through the symmetry selector helpers before
            // conversion; empty lists skip the expansion.
            if (edgeVertices.Count > 0)
            {
                edgeVertices = new List<int>(SymmetrySelector.FlattenSymmetryLogicalIndicies(SymmetrySelector.BuildVertexSymmetryMap(edgeVertices, edgeCount, symmetry)));
            }
            return BitArrayHelpers.ToBitArray(edgeVertices, vertCount);
        }
    }
}
