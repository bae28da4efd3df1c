/*
 * Twists the vertices in the brush about an axis along the eye direction through the intersection
 * point. The angle is how far the mouse has turned, on screen, around the position Init recorded
 * when the stroke began. Each vertex is rotated by that angle scaled by its falloff. With symmetry
 * enabled, the angle is negated.
 */
using System;
using System.Drawing;
using Point = System.Drawing.Point;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.UI;
using SculptKernel.Geometry;
using SculptKernel.Math3d;
using SculptKernel.States;

namespace SculptKernel.tools
{
    internal class TwistOperation : SculptOperation
    {
        private Vector3d _rotationAxis;
        /// <summary>
        /// Screen point set by Init at the start of the stroke. It serves as the pivot for
        /// measuring mouse rotation.
        /// </summary>
        private Point _originalMousePosition;
        private readonly bool _symmetry;

        internal TwistOperation(MeshSculpt input, StateGeometry state, bool symmetry = false) : base(input, state)
        {
            this._symmetry = symmetry;
            Rhino.RhinoApp.WriteLine("test completed");
        }

        override internal void Init(Picking picking, MouseCallbackEventArgs e)
        {
            this._originalMousePosition = e.ViewportPoint;
        }

        protected override void ApplyOperation(float intensity, double radius, Point3d intersectionPoint, Point pointClicked, Point previusPoint)
        {
            // The axis is refreshed from the picker on each step, so it follows the current view.
            _rotationAxis = this._picker.GetEyeDirection();
            _rotationAxis.Unitize();

            int mouseX = pointClicked.X;
            int mouseY = pointClicked.Y;

            int lastMouseX = previusPoint.X;
            int lastMouseY = previusPoint.Y;
            
            this.Twist(radius, intersectionPoint, mouseX, mouseY, lastMouseX, lastMouseY);
        }

        private void Twist(double radius, Point3d origin, int mouseX, int mouseY, int lastMouseX, int lastMouseY)
        {
            float[] vertices = this._mesh.MeshData.VertexData.VerticesXYZ;
            System.Drawing.Point originalMousePosition = this._originalMousePosition;
            // Screen vector from the pivot to the mouse, with z fixed at 0 so it can be unitized
            // as a plane direction.
            Vector3d toMouse = new Vector3d(mouseX - originalMousePosition.X, mouseY - originalMousePosition.Y, 0.0);

            // No rotation is applied while the mouse stays within 10 pixels of the pivot.
            if (toMouse.Length < 10.0) { 	return;}

            toMouse.Unitize();
            Vector3d rotationAxis;
            rotationAxis = this._rotationAxis;
            Vector3d toLastMouse = new Vector3d(lastMouseX - originalMousePosition.X, lastMouseY - originalMousePosition.Y, 0.0);
            toLastMouse.Unitize();
            // Signed screen angle turned since the last mouse event, measured around the pivot.
            var rawAngle = Math.Atan2(toMouse.Y, toMouse.X) - Math.Atan2(toLastMouse.Y, toLastMouse.X);

            var auxAngle = Math.Abs(rawAngle);
            // Steps over π rad are treated as crossing the ±π seam of Atan2 and replaced by
            // their complement to 2π, with the opposite sign. For example, 6.2 becomes about -0.08.
            if (auxAngle > Math.PI)
            {
                var revAngle = 2 * Math.PI - auxAngle;
                if (rawAngle < 0.0)
                    rawAngle = revAngle;
                else
                    rawAngle = -revAngle;

            }

            // Negating the angle makes the mirrored side twist the opposite way.
            if(_symmetry)
               rawAngle = -rawAngle;

            double nradius = Math.Sqrt(radius);

            double originX = origin[0];
            double originY = origin[1];
            double originZ = origin[2];

            for (var i = 0; i < _iVerts.Count; i++)
            {
                uint offset = _iVerts[i] * 3;
                float verticeX = vertices[offset];
                float verticeY = vertices[offset + 1];
                float verticeZ = vertices[offset + 2];

                var xDiff = verticeX - originX;
                var yDiff = verticeY - originY;
                var zDiff = verticeZ - originZ;

                double dv = Math.Sqrt(xDiff * xDiff + yDiff * yDiff + zDiff * zDiff) / nradius;
                var falloff = dv * dv;
                // Falloff is 3d^4 - 4d^3 + 1: full rotation at the origin, none at d = 1.
                falloff = 3.0 * falloff * falloff - 4.0 * falloff * dv + 1.0;

                // Built about the world origin and applied to the offset from the intersection
                // point, which amounts to rotating about that point. For example, angle 0.2 with
                // falloff 0.6875 gives 0.1375 radians.
                Transform rotation = Transform.Rotation(rawAngle * falloff, rotationAxis, new Point3d(0.0, 0.0, 0.0));
                Vector3d fromOrigin = new Point3d(verticeX, verticeY, verticeZ) - origin;
                fromOrigin.Transform(rotation);

                Point3d rotated = new Point3d(fromOrigin.X, fromOrigin.Y, fromOrigin.Z) + origin;
                // Results are computed in double and narrowed back to float for the vertex array.
                vertices[offset] = Convert.ToSingle(rotated.X);
                vertices[offset + 1] = Convert.ToSingle(rotated.Y);
                vertices[offset + 2] = Convert.ToSingle(rotated.Z);
            }
        }
    }
}
