using System;
using System.Collections.Generic;
using SculptKernel.Math3d;

namespace SculptKernel.Geometry
{
    /// <summary>
    /// The faces of a sculpt mesh and the per-face arrays. Faces take four indices each; a triangle
    /// has -1 in the fourth.
    /// </summary>
    internal class IndexData
    {
        private readonly MeshSculpt _mesh;

        private int[] _faces = new int[0];

        /// <summary>
        /// Three indices per triangle: a triangle face gives one, a quad two, in face order.
        /// </summary>
        private int[] _triangles = new int[0];

        private float[] _faceNormals = new float[0];

        private float[] _faceCenters = new float[0];

        private float[] _faceBoxes = new float[0];

        private uint[] _faceTagFlags = new uint[0];

        internal IndexData(MeshSculpt mesh)
        {
            _mesh = mesh;
        }

        internal int[] GetFaces()
        {
            return _faces;
        }

        internal void SetFaces(int[] faces)
        {
            _faces = faces;
        }

        internal int GetNumberFaces()
        {
            return _faces.Length / 4;
        }

        internal int[] GetTriangles()
        {
            return _triangles;
        }

        /// <summary>
        /// Three per face, the length twice the face's area.
        /// </summary>
        internal float[] GetFaceNormals()
        {
            return _faceNormals;
        }

        internal float[] GetFaceCenters()
        {
            return _faceCenters;
        }

        /// <summary>
        /// Six per face: minX, minY, minZ, maxX, maxY, maxZ.
        /// </summary>
        internal float[] GetFaceBoxes()
        {
            return _faceBoxes;
        }

        /// <summary>
        /// Splits the faces into triangles and sizes the per-face arrays.
        /// </summary>
        internal void InitTriangles()
        {
            int numFaces = GetNumberFaces();
            var triangles = new List<int>(numFaces * 3);
            for (int i = 0; i < numFaces * 4; i += 4)
            {
                triangles.Add(_faces[i]);
                triangles.Add(_faces[i + 1]);
                triangles.Add(_faces[i + 2]);
                if (_faces[i + 3] >= 0)
                {
                    triangles.Add(_faces[i]);
                    triangles.Add(_faces[i + 2]);
                    triangles.Add(_faces[i + 3]);
                }
            }
            _triangles = triangles.ToArray();
            _faceNormals = new float[numFaces * 3];
            _faceCenters = new float[numFaces * 3];
            _faceBoxes = new float[numFaces * 6];
            _faceTagFlags = new uint[numFaces];
        }

        /// <summary>
        /// Recomputes box, center and normal of the given faces, or of all faces when null. A quad's
        /// normal is the cross product of its diagonals.
        /// </summary>
        internal void UpdateFacesAabbAndNormal(List<uint> iFaces)
        {
            float[] v = _mesh.MeshData.VertexData.VerticesXYZ;
            int count = iFaces == null ? GetNumberFaces() : iFaces.Count;
            for (int f = 0; f < count; f++)
            {
                int iFace = iFaces == null ? f : (int)iFaces[f];
                int n4 = iFace * 4;
                bool quad = _faces[n4 + 3] >= 0;
                int corners = quad ? 4 : 3;
                int n3 = iFace * 3;
                int n6 = iFace * 6;
                _faceBoxes[n6] = _faceBoxes[n6 + 1] = _faceBoxes[n6 + 2] = float.MaxValue;
                _faceBoxes[n6 + 3] = _faceBoxes[n6 + 4] = _faceBoxes[n6 + 5] = float.MinValue;
                for (int k = 0; k < 3; k++)
                {
                    float sum = 0f;
                    for (int corner = 0; corner < corners; corner++)
                    {
                        float value = v[_faces[n4 + corner] * 3 + k];
                        sum += value;
                        _faceBoxes[n6 + k] = Math.Min(_faceBoxes[n6 + k], value);
                        _faceBoxes[n6 + 3 + k] = Math.Max(_faceBoxes[n6 + 3 + k], value);
                    }
                    _faceCenters[n3 + k] = sum / corners;
                }

                // n = p × q, with p = b - a and q = c - a for a triangle, and the diagonals p = c - a
                // and q = d - b for a quad.
                int a = _faces[n4] * 3, b = _faces[n4 + 1] * 3, c = _faces[n4 + 2] * 3;
                int p1 = quad ? c : b, q0 = quad ? b : a, q1 = quad ? _faces[n4 + 3] * 3 : c;
                float px = v[p1] - v[a], py = v[p1 + 1] - v[a + 1], pz = v[p1 + 2] - v[a + 2];
                float qx = v[q1] - v[q0], qy = v[q1 + 1] - v[q0 + 1], qz = v[q1 + 2] - v[q0 + 2];
                _faceNormals[n3] = py * qz - pz * qy;
                _faceNormals[n3 + 1] = pz * qx - px * qz;
                _faceNormals[n3 + 2] = px * qy - py * qx;
            }
        }

        /// <summary>
        /// The faces around the given vertices, each once.
        /// </summary>
        internal List<uint> GetFacesFromVertices(List<uint> iVerts, Utils utils)
        {
            uint tagFlag = ++utils.TAG_FLAG;
            uint[] ringStartCount = _mesh.MeshData.VertexData.GetVerticesRingFaceStartCount();
            uint[] ringFaces = _mesh.MeshData.VertexData.GetVerticesRingFace();
            var iFaces = new List<uint>();
            foreach (uint iVert in iVerts)
            {
                uint start = ringStartCount[iVert * 2];
                uint end = start + ringStartCount[iVert * 2 + 1];
                for (uint k = start; k < end; k++)
                {
                    uint iFace = ringFaces[k];
                    if (_faceTagFlags[iFace] != tagFlag)
                    {
                        _faceTagFlags[iFace] = tagFlag;
                        iFaces.Add(iFace);
                    }
                }
            }
            return iFaces;
        }
    }
}
