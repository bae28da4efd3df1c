/*
 * Creates a crease. Each vertex in the brush is pulled toward the intersection point and pushed
 * along the area's average normal, and both effects fade with distance. Distances are measured
 * from the proxy positions taken at the start of the stroke step, while the offsets are added to
 * the live positions.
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
    internal class CreaseOperation : SculptOperation
    {
        /// <summary>
        /// Scales the pressure-based intensity down before it is used for both the pull and the
        /// normal push.
        /// </summary>
        private const double INTENSITY_MODIFIER = 0.07;

        internal CreaseOperation(MeshSculpt input, StateGeometry state) : base(input, state) { }

        override internal void Init(Picking picking, MouseCallbackEventArgs e)
        {}

        protected override void ApplyOperation(float intensity, double radius, Point3d intersectionPoint, Point pointClicked, Point previusPoint)
        {
            var normal = AreaNormal(_iVerts);

            var mesh = _mesh;
            var verticesArray = mesh.MeshData.VertexData.VerticesXYZ;
            var proxyVertices = mesh.MeshData.VertexData.GetVerticesProxy();

            radius = Math.Sqrt(radius);

            var x = intersectionPoint[0];
            var y = intersectionPoint[1];
            var z = intersectionPoint[2];

            var normalX = normal[0];
            var normalY = normal[1];
            var normalZ = normal[2];

            double modifiedIntensity = intensity * INTENSITY_MODIFIER;
            // For example, intensity 0.75 and a radius value of 4 (square root 2) give a modified
            // intensity of 0.0525 and a normal strength of 0.0525.
            double normalStrength = modifiedIntensity * radius / 2.0;
            
            if (_negative)
            {
                normalStrength = -normalStrength;
            }

            //Process affected points
            for (int i = 0, count = _iVerts.Count; i < count; i++)
            {
                int index = (int)(_iVerts[i] * 3);
                var xDiff = x - proxyVertices[index];
                var yDiff = y - proxyVertices[index + 1];
                var zDiff = z - proxyVertices[index + 2];

                double dv = Math.Sqrt(xDiff * xDiff + yDiff * yDiff + zDiff * zDiff) / radius;
                // Vertices at or beyond the brush radius are left untouched.
                if (dv >= 1.0) { continue; }

                var falloff = dv * dv;
                // Falloff is 3d^4 - 4d^3 + 1. It is 1 at the centre and 0 at the edge; at d = 0.5
                // it is 0.6875.
                falloff = (3.0 * falloff * falloff) - (4.0 * falloff * dv) + 1.0;

                // Raising the falloff to the fifth power keeps the normal push near the centre; at
                // d = 0.5 it becomes about 0.154 of full strength.
                var normalOffset = Math.Pow(falloff, 5) * normalStrength;
                falloff *= modifiedIntensity;

                // xDiff points from the vertex to the intersection point, so adding it moves the
                // vertex toward the centre.
                verticesArray[index] += (float)(xDiff * falloff + normalX * normalOffset);
                verticesArray[index + 1] += (float)(yDiff * falloff + normalY * normalOffset);
                verticesArray[index + 2] += (float)(zDiff * falloff + normalZ * normalOffset);
            }
        }
    }
}
