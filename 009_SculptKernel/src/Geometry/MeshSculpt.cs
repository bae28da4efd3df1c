using System.Collections.Generic;
using Rhino.Geometry;
using SculptKernel.Math3d;

namespace SculptKernel.Geometry
{
    /// <summary>
    /// The mesh being sculpted: flat arrays of positions and faces (MeshData) with their topology,
    /// normals and face octree. Faces are all triangles or all quads, as the face type says.
    /// </summary>
    internal class MeshSculpt
    {
        internal Utils _utils;

        private readonly Octree _octree;

        /// <summary>
        /// Corners per face: 3 for triangles, 4 for quads, 0 until a type is set.
        /// </summary>
        private int _dim;

        internal MeshSculpt(Utils utils)
        {
            _utils = utils;
            MeshData = new MeshData(this);
            _octree = new Octree(this, utils);
        }

        internal MeshData MeshData { get; }

        internal BoundingBox BoundingBox { get; private set; } = BoundingBox.Empty;

        internal Octree GetOctree()
        {
            return _octree;
        }

        internal void SetQuadsType()
        {
            _dim = 4;
        }

        internal void SetTrianglesType()
        {
            _dim = 3;
        }

        internal bool GetQuadsType()
        {
            return _dim == 4;
        }

        internal bool GetTrianglesType()
        {
            return _dim == 3;
        }

        internal int GetDim()
        {
            return _dim;
        }

        /// <summary>
        /// Builds everything derived from the positions and faces set before: topology, per-face and
        /// per-vertex data and the octree.
        /// </summary>
        internal void Init()
        {
            MeshData.IndexData.InitTriangles();
            MeshData.VertexData.InitTopology();
            _octree.AllocateArrays();
            UpdateGeometry(null, null);
        }

        /// <summary>
        /// Refreshes the face bounds and normals, the vertex normals and the octree after positions
        /// moved. Null lists refresh everything.
        /// </summary>
        internal void UpdateGeometry(List<uint> iFaces, List<uint> iVerts)
        {
            MeshData.IndexData.UpdateFacesAabbAndNormal(iFaces);
            MeshData.VertexData.UpdateVerticesNormal(iVerts);
            _octree.UpdateOctree(iFaces);
        }

        internal void UpdateBoundingBox()
        {
            float[] vertices = MeshData.VertexData.VerticesXYZ;
            var box = BoundingBox.Empty;
            for (int i = 0; i < vertices.Length; i += 3)
            {
                box.Union(new Point3d(vertices[i], vertices[i + 1], vertices[i + 2]));
            }
            BoundingBox = box;
        }
    }
}
