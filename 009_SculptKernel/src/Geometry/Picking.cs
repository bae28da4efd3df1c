using System.Collections.Generic;
using Rhino.Geometry;
using SculptKernel.Graphics;
using SculptKernel.Math3d;

namespace SculptKernel.Geometry
{
    /// <summary>
    /// The brush on a mesh: the point where the cursor ray meets it, the squared brush radius, the
    /// eye direction, and the vertices picked inside the brush sphere.
    /// </summary>
    internal class Picking
    {
        private readonly MeshSculpt _mesh;

        private List<uint> _pickedVertices = new List<uint>();

        private Point3d _intersectionPoint = Point3d.Unset;

        private double _localRadius2;

        private Vector3d _eyeDirection;

        internal Picking(MeshSculpt mesh)
        {
            _mesh = mesh;
        }

        internal List<uint> GetPickedVertices()
        {
            return _pickedVertices;
        }

        internal Point3d GetIntersectionPoint()
        {
            return _intersectionPoint;
        }

        internal void SetIntersectionPoint(Point3d point)
        {
            _intersectionPoint = point;
        }

        internal double GetLocalRadius2()
        {
            return _localRadius2;
        }

        internal void SetLocalRadius2(double radius2)
        {
            _localRadius2 = radius2;
        }

        internal Vector3d GetEyeDirection()
        {
            return _eyeDirection;
        }

        internal void SetEyeDirection(Vector3d eyeDirection)
        {
            _eyeDirection = eyeDirection;
        }

        /// <summary>
        /// Where the line first meets the mesh, seen from the line's end (the viewer's side).
        /// </summary>
        internal bool Intersection(Line line, out Point3d intersectionPoint)
        {
            return _mesh.GetOctree().IntersectLine(line, out int face, out intersectionPoint);
        }

        /// <summary>
        /// Picks the vertices closer than radius to the intersection point, from the faces of the
        /// octree leaves the sphere reaches.
        /// </summary>
        internal List<uint> PickVerticesInSphere(float radius, Utils utils)
        {
            float radius2 = radius * radius;
            var leavesHit = new List<OctreeCell>();
            List<uint> iFaces = _mesh.GetOctree().IntersectSphere(_intersectionPoint, radius2, leavesHit, _mesh.MeshData.IndexData.GetNumberFaces());
            List<uint> iVerts = _mesh.MeshData.VertexData.GetVerticesFromFaces(iFaces, utils);
            float[] vertices = _mesh.MeshData.VertexData.VerticesXYZ;
            _pickedVertices = new List<uint>();
            foreach (uint iVert in iVerts)
            {
                double dx = vertices[iVert * 3] - _intersectionPoint.X;
                double dy = vertices[iVert * 3 + 1] - _intersectionPoint.Y;
                double dz = vertices[iVert * 3 + 2] - _intersectionPoint.Z;
                if (dx * dx + dy * dy + dz * dz < radius2)
                {
                    _pickedVertices.Add(iVert);
                }
            }
            return _pickedVertices;
        }
    }
}
