/*
 * Reuses Flatten's plane projection, but the target plane is shifted along the area normal.
 * Vertices are therefore pushed past the stroke area's surface, outward, or inward when _negative
 * is set, instead of being levelled onto it. The base intensity multiplier is 0.5.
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
    internal class BrushOperation : FlattenOperation
    {
        internal BrushOperation(MeshSculpt input, StateGeometry state) : base(input, state) { }
        
        protected override float Intensity => 0.5f;

        override internal void Init(Picking picking, MouseCallbackEventArgs e)
        {}

        protected override void ApplyOperation(float intensity, double radius, Point3d intersectionPoint, Point pointClicked, Point previusPoint)
        {
            // The result equals the square root of the radius value divided by 10. For example, a
            // radius value of 4 gives 0.2.
            var tenthRadius = Math.Sqrt(radius / 100d);
            var areaNormal = AreaNormal(_iVerts);
            // When the area normal comes back Unset there is no usable plane, so the stroke step
            // is skipped.
            if (areaNormal == Vector3d.Unset)
            {
                return;
            }

            var areaCenter = AreaCenter(_iVerts);
            // The sign picks which side of the surface the plane moves to.
            double planeOffset = tenthRadius * (_negative ? -1 : 1);
            this.ScaleAndAdd(ref areaCenter, areaCenter, areaNormal, planeOffset);

            var vertices = this._mesh.MeshData.VertexData.VerticesXYZ;
            this.ComputeOperation(vertices, intensity, Math.Sqrt(radius), intersectionPoint, areaCenter, areaNormal);
        }

        /// <summary>
        /// Writes the offset point into aCenter by reference. point3D is a struct copy, so passing
        /// the same point as both arguments works.
        /// </summary>
        private void ScaleAndAdd(ref Point3d aCenter, Point3d point3D, Vector3d aNormal, double scale)
        {
            aCenter[0] = point3D[0] + aNormal[0] * scale;
            aCenter[1] = point3D[1] + aNormal[1] * scale;
            aCenter[2] = point3D[2] + aNormal[2] * scale;
        }
    }
}
