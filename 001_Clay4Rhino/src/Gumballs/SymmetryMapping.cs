using System.Collections;
using System.Collections.Generic;
using ClayKernel;
using ClayKernel.Symmetry;

namespace Gumballs
{
    /// <summary>
    /// Which vertices of a symmetric clay lie on its mirror planes, in all and per axis, so that
    /// moved vertices can be put back on the planes they belong to.
    /// </summary>
    internal class SymmetryMapping
    {
        /// <summary>
        /// Set for every vertex that lies on at least one mirror plane.
        /// </summary>
        internal BitArray InitializeInversedPoints;

        /// <summary>
        /// Per axis, the vertices on that axis's plane; null when the symmetry has no such axis.
        /// </summary>
        internal BitArray InitializeXInversedPoints, InitializeYInversedPoints, InitializeZInversedPoints;

        /// <summary>
        /// The arrays are as long as the larger of the two vertex counts, so both primitive and
        /// symmetric vertex indices can be looked up.
        /// </summary>
        internal SymmetryMapping(int primitiveVertexCount, int symmetricVertexCount, SymmetryInfoV2 symmetry)
        {
            int count = System.Math.Max(primitiveVertexCount, symmetricVertexCount);
            InitializeInversedPoints = new BitArray(count);
            InitializeXInversedPoints = Collect(SymmetryAxis.X, count, symmetry);
            InitializeYInversedPoints = Collect(SymmetryAxis.Y, count, symmetry);
            InitializeZInversedPoints = Collect(SymmetryAxis.Z, count, symmetry);
        }

        private BitArray Collect(SymmetryAxis axis, int count, SymmetryInfoV2 symmetry)
        {
            if (!symmetry.Axis.HasFlag(axis) || symmetry.SymmetryEdgeVertices == null)
                return null;
            List<int> onPlane;
            if (!symmetry.SymmetryEdgeVertices.TryGetValue(axis, out onPlane))
                return null;
            var bits = new BitArray(count);
            foreach (int vertex in onPlane)
            {
                if (vertex < 0 || vertex >= count)
                    continue;
                bits[vertex] = true;
                InitializeInversedPoints[vertex] = true;
            }
            return bits;
        }
    }
}
