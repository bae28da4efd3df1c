/*
 * Moves the vertices in the brush along the world-space direction of the mouse motion. Mouse
 * positions are projected onto the viewport's near frustum plane. ApplyOperation measures the
 * screen distance moved and runs UpdateDragDir and Drag in a loop. UpdateDragDir keeps the last
 * projected point in _previousPoint; Init resets it so each new stroke starts from the previous
 * mouse position. With symmetry enabled, the direction is mirrored across the world YZ plane.
 */
using System;
using System.Drawing;
using Point = System.Drawing.Point;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.UI;
using SculptKernel.Geometry;
using SculptKernel.Math3d;
using SculptKernel.States;

namespace SculptKernel.tools
{
    class DragOperation : SculptOperation
    {
        private readonly bool _symmetry;

        /// <summary>
        /// The world-space offset applied to a vertex at full falloff. It is recomputed on every
        /// UpdateDragDir call.
        /// </summary>
        private Vector3f _dragDir;
        /// <summary>
        /// The last projected mouse point. Unset means the next update seeds it from the previous
        /// mouse position.
        /// </summary>
        private Point3d _previousPoint;

        /// <summary>
        /// Screen distance accumulated over all calls on this instance.
        /// </summary>
        private float _sumDisplacement;
        
        internal DragOperation(MeshSculpt input, StateGeometry state, bool sym = false) : base(input, state)
        {
            _dragDir = new Vector3f(0f, 0f, 0f);
            _previousPoint = Point3d.Unset;
            _symmetry = sym;
        }

        override internal void Init(Picking picking, MouseCallbackEventArgs e)
        {
            _previousPoint = Point3d.Unset;
        }
        
        protected override void ApplyOperation(float intensity, double radius, Point3d intersectionPoint, Point pointClicked, Point previusPoint)
        {
            int mouseX = pointClicked.X;
            int mouseY = pointClicked.Y;

            int lastMouseX = previusPoint.X;
            int lastMouseY = previusPoint.Y;
            
            int xDist = mouseX - lastMouseX;
            int yDist = mouseY - lastMouseY;

            // Distance in pixels between the current and the previous mouse position.
            float len = (float)Math.Sqrt(xDist * xDist + yDist * yDist);
            this._sumDisplacement += len;

            double distPerIter = 0.15 * (float)Math.Sqrt(radius);
            // Splits the motion into equal sub-steps. For example, a radius value of 4 gives
            // distPerIter 0.3; with len 3, floor(10) is 10 and disp is 0.3. When len is 0, disp is
            // NaN and the loop body runs once.
            float disp = (float)(len / Math.Floor(len / distPerIter));
            distPerIter = 0.0f;

            if (this._sumDisplacement > distPerIter || this._sumDisplacement == 0.0f)
            {
                for (float i = 0; i <= len; i += disp)
                {
                    this.UpdateDragDir(mouseX, mouseY, previusPoint);
                    this.Drag(intensity, radius, intersectionPoint);
                }
            }
        }
        
        /// <summary>
        /// Offsets each vertex by _dragDir times the falloff weight times the intensity. It reads
        /// and writes the live positions, not the proxy.
        /// </summary>
        private void Drag(float intensity, double radius, Point3d origin)
        {
            var verticesArray = _mesh.MeshData.VertexData.VerticesXYZ;

            radius = (float)Math.Sqrt(radius);

            var x = origin[0];
            var y = origin[1];
            var z = origin[2];

            for (int i = 0, count = _iVerts.Count; i < count; i++)
            {
                int offset = (int)_iVerts[i] * 3;
                float vertexX = verticesArray[offset];
                float vertexY = verticesArray[offset + 1];
                float vertexZ = verticesArray[offset + 2];

                var xDiff = vertexX - x;
                var yDiff = vertexY - y;
                var zDiff = vertexZ - z;

                // Distance from the drag origin, normalised by the square root of the radius
                // value.
                float dist = (float)(Math.Sqrt(xDiff * xDiff + yDiff * yDiff + zDiff * zDiff) / radius);
                float falloff = dist * dist;
                falloff = ((3f * falloff * falloff) - (4f * falloff * dist) + 1f) * intensity;
                verticesArray[offset] = vertexX + this._dragDir.X * falloff;
                verticesArray[offset + 1] = vertexY + this._dragDir.Y * falloff;
                verticesArray[offset + 2] = vertexZ + this._dragDir.Z * falloff;
            }
        }

        private void UpdateDragDir(float mouseX, float mouseY, Point previusPoint)
        {
            // Turns the mouse pixel into a world line through the active viewport. Intersecting it
            // with the near plane then gives a world point for that pixel.
            Line line = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.MainViewport.ClientToWorld(new Rhino.Geometry.Point2d(mouseX, mouseY));
            Plane plane;
            if (Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.MainViewport.GetFrustumNearPlane(out plane))
            {
                double lineParameter;

                // On the first update of a stroke, the previous mouse pixel is projected the same
                // way, so the first direction spans one mouse move.
                if (this._previousPoint == Point3d.Unset)
                {
                    var line2 = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.MainViewport.ClientToWorld(previusPoint);
                    double previousLineParameter;
                    if (Rhino.Geometry.Intersect.Intersection.LinePlane(line2, plane, out previousLineParameter))
                    {
                        this._previousPoint = line2.PointAt(previousLineParameter);
                    }
                }
                if (Rhino.Geometry.Intersect.Intersection.LinePlane(line, plane, out lineParameter))
                {
                    var previousPoint = this._previousPoint;
                    var currentPoint = line.PointAt(lineParameter);
                    // The world displacement between consecutive projected mouse points becomes
                    // the drag direction.
                    var direction = currentPoint - previousPoint;
                    _dragDir = new Vector3f(Convert.ToSingle(direction.X), Convert.ToSingle(direction.Y), Convert.ToSingle(direction.Z));
                    this._previousPoint = currentPoint;
                    if (_symmetry)
                    {
                        // Mirroring across world YZ negates the X component.
                        this._dragDir.Transform(Transform.Mirror(Plane.WorldYZ));
                    }
                }
            }
        }
    }
}
