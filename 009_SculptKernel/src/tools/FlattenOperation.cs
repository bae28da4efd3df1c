/*
 * Moves the vertices in the brush toward a plane through the average position of those vertices,
 * with their averaged normal. ComputeOperation is protected, so Brush can pass a shifted plane to
 * it. Each vertex moves along the normal by its signed distance to the plane, scaled by falloff
 * and intensity. _negative is not read here.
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
    internal class FlattenOperation : SculptOperation
    {
        internal FlattenOperation(MeshSculpt input, StateGeometry state) : base(input, state) { }

        protected override float Intensity => 0.6f;

        override internal void Init(Picking picking, MouseCallbackEventArgs e)
        {}
        
        protected override void ApplyOperation(float intensity, double radius, Point3d intersectionPoint, Point pointClicked, Point previusPoint)
        {
            var areaCenter = AreaCenter(_iVerts);
            var areaNormal = AreaNormal(_iVerts);

            this.ComputeOperation( _mesh.MeshData.VertexData.VerticesXYZ, intensity, Math.Sqrt(radius), intersectionPoint, areaCenter, areaNormal);
        }

        /// <summary>
        /// The normal is used as a unit vector, so dirOrientation is a true distance. AreaNormal
        /// unitizes it.
        /// </summary>
        protected void ComputeOperation(float[] vertices, float intensity, double radius, Point3d intersectionPoint, Point3d aCenter, Vector3d normal)
        {
           
            var x = intersectionPoint[0];
            var y = intersectionPoint[1];
            var z = intersectionPoint[2];
         
            var areaCenterX = aCenter[0];
            var areaCenterY = aCenter[1];
            var areaCenterZ = aCenter[2];
            
            var normalX = normal[0];
            var normalY = normal[1];
            var normalZ = normal[2];

            //Process affected points
            for (int i = 0, count = _iVerts.Count; i < count; i++)
            {
                uint ptr = _iVerts[i] * 3;

                float CurrentPositionX = vertices[ptr];
                float CurrentPositionY = vertices[ptr + 1];
                float CurrentPositionZ = vertices[ptr + 2];

                // Signed distance of the vertex from the plane: positive on the normal's side,
                // negative on the other.
                double dirOrientation = (CurrentPositionX - areaCenterX) * normalX + (CurrentPositionY - areaCenterY) * normalY + (CurrentPositionZ - areaCenterZ) * normalZ;

                var xDiff = CurrentPositionX - x;
                var yDiff = CurrentPositionY - y;
                var zDiff = CurrentPositionZ - z;

                double dv = Math.Sqrt(xDiff * xDiff + yDiff * yDiff + zDiff * zDiff) / radius;
                // Only vertices strictly inside the brush radius move.
                if (dv >= 1.0) { continue; }

                var falloff = dv * dv;
                falloff = (3.0 * falloff * falloff) - (4.0 * falloff * dv) + 1.0;
                
                // For example, a vertex 0.2 above the plane at d = 0.5 (falloff 0.6875) with
                // intensity 0.45 moves about 0.062 toward the plane.
                falloff *= dirOrientation * intensity;

                // Subtracting moves the vertex toward the plane from either side, because the sign
                // of dirOrientation flips.
                vertices[ptr] = (float)(CurrentPositionX - normalX * falloff);
                vertices[ptr + 1] = (float)(CurrentPositionY - normalY * falloff);
                vertices[ptr + 2] = (float)(CurrentPositionZ - normalZ * falloff);
            }
        }
    }
}
