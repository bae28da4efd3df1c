/*
 * Pushes each vertex in the brush along its own normal: outward, or inward when _negative is set.
 * The push is largest at the centre and fades to zero at the radius. Distances are taken from the
 * proxy positions, so vertices that have already moved do not change their own falloff during the
 * step.
 */
using System;
using System.Drawing;
using Point = System.Drawing.Point;
using Rhino.Geometry;
using Rhino.UI;
using SculptKernel.Geometry;
using SculptKernel.Math3d;
using SculptKernel.States;

namespace SculptKernel.tools
{
    internal class InflateOperation : SculptOperation
    {

        internal InflateOperation(MeshSculpt input, StateGeometry state) : base(input, state) { }

        /// <summary>
        /// Full pressure maps directly to intensity, unlike the smaller defaults of the other
        /// tools.
        /// </summary>
        protected override float Intensity => 1.0f;

        override internal void Init(Picking picking, MouseCallbackEventArgs e)
        {}
        
        protected override void ApplyOperation(float intensity, double radius, Point3d intersectionPoint, Point pointClicked, Point previuisPoint)
           => this.Inflate(intensity, radius, intersectionPoint);

        private void Inflate(float intensity, double radius, Point3d origin)
        {
            var verticesArray = _mesh.MeshData.VertexData.VerticesXYZ;
            var proxyVertices = _mesh.MeshData.VertexData.GetVerticesProxy();
            var normals = _mesh.MeshData.VertexData.GetNormals();

            var nradius = Math.Sqrt(radius);

            // For example, intensity 1 and a radius value of 4 (square root 2) give a peak
            // displacement of 0.02.
            var displacement = (float)(intensity * nradius * 0.01);
            if (_negative)
            {
                displacement = -displacement;
            }

            var x = origin[0];
            var y = origin[1];
            var z = origin[2];

            for (int i = 0, count = _iVerts.Count; i < count; i++)
            {
                int index = (int)_iVerts[i] * 3;
                // Uses the proxy copy made in UpdateProxy rather than the live positions being
                // written below.
                var xDiff = proxyVertices[index] - x;
                var yDiff = proxyVertices[index + 1] - y;
                var zDiff = proxyVertices[index + 2] - z;

                float dist = (float)Math.Sqrt(xDiff * xDiff + yDiff * yDiff + zDiff * zDiff) / (float)nradius;
                if (dist >= 1f)
                {
                    continue;
                }

                float falloff = dist * dist;
                // Falloff is 3d^4 - 4d^3 + 1: 1 at the centre and 0 at the edge.
                falloff = (3f * falloff * falloff) - (4f * falloff * dist) + 1f;
                falloff = displacement * falloff;
                float normalX = normals[index];
                float normalY = normals[index + 1];
                float normalZ = normals[index + 2];

                // Dividing by the normal's length makes the displacement independent of how long
                // the stored normal is.
                falloff /= (float)Math.Sqrt(normalX * normalX + normalY * normalY + normalZ * normalZ);
                verticesArray[index] += normalX * falloff;
                verticesArray[index + 1] += normalY * falloff;
                verticesArray[index + 2] += normalZ * falloff;
            }
        }
    }
}
