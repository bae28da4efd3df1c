/*
 * Pulls each vertex in the brush toward the intersection point by a fraction of its offset from
 * it. The fraction shrinks with distance. It uses the base class's default intensity multiplier
 * and does not read _negative.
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
    internal class PinchOperation : SculptOperation
    {
        internal PinchOperation(MeshSculpt input, StateGeometry state) : base(input, state) { }

        override internal void Init(Picking picking, MouseCallbackEventArgs e)
        {}

        protected override void ApplyOperation(float intensity, double radius, Point3d intersectionPoint, Point pointClicked, Point previusPoint)
        {
            var vertices = _mesh.MeshData.VertexData.VerticesXYZ;

            radius = Math.Sqrt(radius);

            var x = intersectionPoint[0];
            var y = intersectionPoint[1];
            var z = intersectionPoint[2];

            // For example, pressure 1 gives intensity 0.75 and a scaled intensity of 0.0375, so a
            // vertex at the centre moves 3.75% of the way per step.
            var scaledIntensity = intensity * 0.05;

            //Process affected points
            for (int i = 0, count = _iVerts.Count; i < count; i++)
            {
                uint ptr = _iVerts[i] * 3;

                float CurrentPositionX = vertices[ptr];
                float CurrentPositionY = vertices[ptr + 1];
                float CurrentPositionZ = vertices[ptr + 2];

                // The difference points from the vertex toward the intersection point, so adding a
                // positive share contracts the area.
                var xDiff = x - CurrentPositionX;
                var yDiff = y - CurrentPositionY;
                var zDiff = z - CurrentPositionZ;

                double dv = Math.Sqrt(xDiff * xDiff + yDiff * yDiff + zDiff * zDiff) / radius;

                var falloff = dv * dv;
                // Falloff is 3d^4 - 4d^3 + 1: 1 at d = 0 and 0 at d = 1.
                falloff = (3.0 * falloff * falloff) - (4.0 * falloff * dv) + 1.0;

                falloff *= scaledIntensity;

                vertices[ptr] = (float)(CurrentPositionX + xDiff * falloff);
                vertices[ptr + 1] = (float)(CurrentPositionY + yDiff * falloff);
                vertices[ptr + 2] = (float)(CurrentPositionZ + zDiff * falloff);
            }
        }
    }
}
