using System.Collections.Generic;
using System.Linq;
using ClayKernel.Geometry;

namespace ClayMeshing
{
    internal static partial class ClayCutter
    {
        /// <summary>
        /// Divides the faces between the given vertices: each vertex is joined to the next one in
        /// the list when the two share a face and no edge joins them already. Gives the error of
        /// SplitClayByCuts when no such pair exists.
        /// </summary>
        internal static ClayResult CutBetweenVertices(Clay clay, List<int> vertexIndices)
        {
            var cuts = new List<BreakPoint>();
            for (int i = 0; i + 1 < vertexIndices.Count; i++)
            {
                int first = vertexIndices[i];
                int second = vertexIndices[i + 1];
                if (first == second || SharesEdge(clay, first, second) || !SharesFace(clay, first, second))
                    continue;
                cuts.Add(new BreakPoint
                {
                    Clay = clay,
                    IsVertex1 = true,
                    IsVertex2 = true,
                    VertexIndex1 = first,
                    VertexIndex2 = second,
                    PBreak1 = clay.Vertices[first].Location,
                    PBreak2 = clay.Vertices[second].Location
                });
            }
            return SplitClayByCuts(clay, cuts);
        }

        private static bool SharesEdge(Clay clay, int first, int second)
        {
            foreach (int edge in clay.Vertices[first].Edges)
            {
                if (clay.Edges[edge].I == second || clay.Edges[edge].J == second)
                    return true;
            }
            return false;
        }

        private static bool SharesFace(Clay clay, int first, int second)
        {
            return clay.CollectUniqueVertexFaces(first).Any(face => clay.Faces[face].Vertices.Contains(second));
        }
    }
}
