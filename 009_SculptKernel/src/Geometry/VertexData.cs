using System;
using System.Collections.Generic;
using SculptKernel.Math3d;

namespace SculptKernel.Geometry
{
    /// <summary>
    /// The vertices of a sculpt mesh: positions (x, y, z per vertex), normals, the proxy positions a
    /// stroke measures from, flags and the vertex rings. A ring is a (start, count) pair per vertex
    /// into a flat array of neighbours.
    /// </summary>
    internal class VertexData
    {
        private readonly MeshSculpt _mesh;

        private float[] _verticesProxy = new float[0];

        private float[] _normals = new float[0];

        private uint[] _stateFlags = new uint[0];

        private uint[] _tagFlags = new uint[0];

        private uint[] _onEdge = new uint[0];

        private uint[] _ringVertStartCount = new uint[0];

        private uint[] _ringVert = new uint[0];

        private uint[] _ringFaceStartCount = new uint[0];

        private uint[] _ringFace = new uint[0];

        internal VertexData(MeshSculpt mesh)
        {
            _mesh = mesh;
        }

        internal float[] VerticesXYZ { get; set; } = new float[0];

        internal int GetNumberOfVertices()
        {
            return VerticesXYZ.Length / 3;
        }

        internal float[] GetVerticesProxy()
        {
            return _verticesProxy;
        }

        /// <summary>
        /// Unit vertex normals, three per vertex; zero for a vertex no face uses.
        /// </summary>
        internal float[] GetNormals()
        {
            return _normals;
        }

        internal uint[] GetVerticesStateFlags()
        {
            return _stateFlags;
        }

        /// <summary>
        /// 1 for a vertex on a border edge (an edge of a single face), else 0.
        /// </summary>
        internal uint[] GetVerticesOnEdge()
        {
            return _onEdge;
        }

        internal uint[] GetVerticesRingVertStartCount()
        {
            return _ringVertStartCount;
        }

        /// <summary>
        /// The vertices sharing an edge with each vertex.
        /// </summary>
        internal uint[] GetVerticesRingVert()
        {
            return _ringVert;
        }

        internal uint[] GetVerticesRingFaceStartCount()
        {
            return _ringFaceStartCount;
        }

        /// <summary>
        /// The faces using each vertex.
        /// </summary>
        internal uint[] GetVerticesRingFace()
        {
            return _ringFace;
        }

        /// <summary>
        /// Builds the rings and border marks from the faces and sizes the per-vertex arrays. The
        /// proxy starts as a copy of the positions.
        /// </summary>
        internal void InitTopology()
        {
            int numVerts = GetNumberOfVertices();
            int[] faces = _mesh.MeshData.IndexData.GetFaces();
            var ringVerts = new List<uint>[numVerts];
            var ringFaces = new List<uint>[numVerts];
            for (int i = 0; i < numVerts; i++)
            {
                ringVerts[i] = new List<uint>();
                ringFaces[i] = new List<uint>();
            }
            var edgeUses = new Dictionary<long, int>();
            for (int f = 0; f < faces.Length / 4; f++)
            {
                int corners = faces[f * 4 + 3] >= 0 ? 4 : 3;
                for (int k = 0; k < corners; k++)
                {
                    int v0 = faces[f * 4 + k];
                    int v1 = faces[f * 4 + (k + 1) % corners];
                    ringFaces[v0].Add((uint)f);
                    if (!ringVerts[v0].Contains((uint)v1))
                    {
                        ringVerts[v0].Add((uint)v1);
                        ringVerts[v1].Add((uint)v0);
                    }
                    long key = ((long)Math.Min(v0, v1) << 32) | (uint)Math.Max(v0, v1);
                    edgeUses.TryGetValue(key, out int uses);
                    edgeUses[key] = uses + 1;
                }
            }

            _onEdge = new uint[numVerts];
            foreach (var edge in edgeUses)
            {
                if (edge.Value == 1)
                {
                    _onEdge[edge.Key >> 32] = 1u;
                    _onEdge[edge.Key & 0xFFFFFFFFL] = 1u;
                }
            }
            Flatten(ringVerts, out _ringVertStartCount, out _ringVert);
            Flatten(ringFaces, out _ringFaceStartCount, out _ringFace);

            _verticesProxy = (float[])VerticesXYZ.Clone();
            _normals = new float[numVerts * 3];
            _stateFlags = new uint[numVerts];
            _tagFlags = new uint[numVerts];
        }

        private static void Flatten(List<uint>[] rings, out uint[] startCount, out uint[] flat)
        {
            startCount = new uint[rings.Length * 2];
            var all = new List<uint>();
            for (int i = 0; i < rings.Length; i++)
            {
                startCount[i * 2] = (uint)all.Count;
                startCount[i * 2 + 1] = (uint)rings[i].Count;
                all.AddRange(rings[i]);
            }
            flat = all.ToArray();
        }

        /// <summary>
        /// Each normal becomes the unitized sum of its ring's face normals, which weighs the faces by
        /// area. A null list updates every vertex.
        /// </summary>
        internal void UpdateVerticesNormal(List<uint> iVerts)
        {
            float[] faceNormals = _mesh.MeshData.IndexData.GetFaceNormals();
            int count = iVerts == null ? GetNumberOfVertices() : iVerts.Count;
            for (int i = 0; i < count; i++)
            {
                uint iVert = iVerts == null ? (uint)i : iVerts[i];
                uint start = _ringFaceStartCount[iVert * 2];
                uint end = start + _ringFaceStartCount[iVert * 2 + 1];
                double x = 0.0, y = 0.0, z = 0.0;
                for (uint k = start; k < end; k++)
                {
                    uint n3 = _ringFace[k] * 3;
                    x += faceNormals[n3];
                    y += faceNormals[n3 + 1];
                    z += faceNormals[n3 + 2];
                }
                double length = Math.Sqrt(x * x + y * y + z * z);
                double scale = length > 0.0 ? 1.0 / length : 0.0;
                _normals[iVert * 3] = (float)(x * scale);
                _normals[iVert * 3 + 1] = (float)(y * scale);
                _normals[iVert * 3 + 2] = (float)(z * scale);
            }
        }

        /// <summary>
        /// The corners of the given faces, each once.
        /// </summary>
        internal List<uint> GetVerticesFromFaces(List<uint> iFaces, Utils utils)
        {
            uint tagFlag = ++utils.TAG_FLAG;
            int[] faces = _mesh.MeshData.IndexData.GetFaces();
            var iVerts = new List<uint>();
            foreach (uint iFace in iFaces)
            {
                for (int k = 0; k < 4; k++)
                {
                    int iVert = faces[iFace * 4 + k];
                    if (iVert >= 0 && _tagFlags[iVert] != tagFlag)
                    {
                        _tagFlags[iVert] = tagFlag;
                        iVerts.Add((uint)iVert);
                    }
                }
            }
            return iVerts;
        }
    }
}
