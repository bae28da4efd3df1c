using ClayKernel.Geometry;
using ClayMeshing;

namespace Clay4Rhino.App.Commands.Assistance
{
    /// <summary>Topology lookups on a clay that report a bad index instead of throwing.</summary>
    internal static class ClayTopologyLookups
    {
        /// <summary>The faces around the vertex, each once; an index outside the clay's vertices is an error.</summary>
        internal static SelectionState VertexFaces(this Clay clay, int vertexIndex)
        {
            if (vertexIndex < 0 || vertexIndex >= clay.Vertices.Length)
                return new SelectionState { ErrorMessage = "Vertex index out of range" };
            return new SelectionState { Indices = clay.CollectUniqueVertexFaces(vertexIndex) };
        }
    }
}
