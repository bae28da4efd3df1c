using System;
using System.Collections.Generic;

namespace SculptKernel.Geometry
{
    /// <summary>
    /// The edges of a sculpt mesh, each once, as pairs of vertex indices. They are gathered from the
    /// faces again whenever the face array was replaced.
    /// </summary>
    internal class EdgeData
    {
        private readonly MeshSculpt _mesh;

        private int[] _facesRead;

        private int[] _edgesByVertices = new int[0];

        internal EdgeData(MeshSculpt mesh)
        {
            _mesh = mesh;
        }

        /// <summary>
        /// Two vertex indices per edge, the smaller first, in the order the faces first meet them.
        /// </summary>
        internal int[] GetEdgesByVertices()
        {
            int[] faces = _mesh.MeshData.IndexData.GetFaces();
            if (faces == _facesRead) return _edgesByVertices;

            var seen = new HashSet<long>();
            var edges = new List<int>();
            for (int f = 0; f < faces.Length / 4; f++)
            {
                int corners = faces[f * 4 + 3] >= 0 ? 4 : 3;
                for (int k = 0; k < corners; k++)
                {
                    int v0 = faces[f * 4 + k];
                    int v1 = faces[f * 4 + (k + 1) % corners];
                    int a = Math.Min(v0, v1), b = Math.Max(v0, v1);
                    if (seen.Add(((long)a << 32) | (uint)b))
                    {
                        edges.Add(a);
                        edges.Add(b);
                    }
                }
            }
            _edgesByVertices = edges.ToArray();
            _facesRead = faces;
            return _edgesByVertices;
        }
    }
}
