/*
 * Adds three planar drag handles, one in each of the XY, YZ and ZX planes of the gumball plane,
 * plus a normal arrow, on top of the base 3D gumball. During drawing, DrawScaledGumball rebuilds
 * one handle mesh per plane for the current viewport, sized in pixels, and stores the mesh and
 * handle centre by viewport id. IsRayClearOfPlanes then tests a pick ray against those stored
 * meshes and sets the planar hover flags. BeginDragging reads the hover flags to choose a drag
 * mode and its constraint. A viewport must be drawn before it is picked or dragged in, because
 * handle meshes, sub-planes and arrow lengths come from drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.UI;
using Color = System.Drawing.Color;

namespace Gumballs
{
    abstract class PlanarArrowGumball : Clay4Rhino.Gumballs.Gumball3D
    {
        protected Vector3d ArrowDirection;
        protected Mesh ArrowMesh;
        /// <summary>
        /// Keyed by viewport id; a null entry means the plane is seen nearly edge-on in that
        /// viewport and no handle was drawn there.
        /// </summary>
        protected Dictionary<Guid, Mesh> XyPlaneMeshes;
        protected Dictionary<Guid, Mesh> YzPlaneMeshes;
        protected Dictionary<Guid, Mesh> ZxPlaneMeshes;
        /// <summary>
        /// Handle centres per viewport, Point3d.Unset while the handle is hidden.
        /// </summary>
        protected Dictionary<Guid, Point3d> XyPlaneOrigins;
        protected Dictionary<Guid, Point3d> YzPlaneOrigins;
        protected Dictionary<Guid, Point3d> ZxPlaneOrigins;
        /// <summary>
        /// Bounds of the hiding band in radians: 80° to 100° between plane normal and view
        /// direction.
        /// </summary>
        private readonly double _rangeLower;
        private readonly double _rangeUpper;
        private const double HandleSizePixels = 12.5;
        private const double HandleThicknessPixels = 2d;

        protected PlanarArrowGumball(Plane plane) : base(plane)
        {
            XyPlaneMeshes = new Dictionary<Guid, Mesh>();
            YzPlaneMeshes = new Dictionary<Guid, Mesh>();
            ZxPlaneMeshes = new Dictionary<Guid, Mesh>();
            XyPlaneOrigins = new Dictionary<Guid, Point3d>();
            YzPlaneOrigins = new Dictionary<Guid, Point3d>();
            ZxPlaneOrigins = new Dictionary<Guid, Point3d>();

            _rangeLower = RhinoMath.ToRadians(80);
            _rangeUpper = RhinoMath.ToRadians(100);
        }

        internal bool IsRayClearOfPlanes(RhinoViewport viewport, Point3d origin, Vector3d direction)
        {
            // The hover flags are cleared first so a plane that is now hidden or missed cannot
            // stay highlighted from an earlier pick.
            var ray = new Ray3d(origin, direction);
            _isOnXy = _isOnYz = _isOnZx = false;
            if (XyPlaneMeshes.ContainsKey(viewport.Id))
                if (XyPlaneMeshes[viewport.Id] != null)
                {
                    // MeshRay returns a negative parameter when the ray misses, so only a
                    // non-negative value counts as a hit.
                    var hitDistance = Intersection.MeshRay(XyPlaneMeshes[viewport.Id], ray);
                    _isOnXy = hitDistance >= 0;
                }
            if (YzPlaneMeshes.ContainsKey(viewport.Id))
                if (YzPlaneMeshes[viewport.Id] != null)
                {
                    var hitDistance = Intersection.MeshRay(YzPlaneMeshes[viewport.Id], ray);
                    _isOnYz = hitDistance >= 0;
                }
            if (ZxPlaneMeshes.ContainsKey(viewport.Id))
                if (ZxPlaneMeshes[viewport.Id] != null)
                {
                    var hitDistance = Intersection.MeshRay(ZxPlaneMeshes[viewport.Id], ray);
                    _isOnZx = hitDistance >= 0;
                }
            return _isOnXy == false && _isOnYz == false && _isOnZx == false;
        }
        /// <summary>
        /// Returns the smallest of four distances; ties go to the earlier argument, e.g. x=3, y=3,
        /// z=5, zero=4 gives FirstCandidate with d=3. If any argument is NaN every comparison
        /// fails, so the result is None with d=-1.
        /// </summary>
        protected AxisCandidate PickNearestCandidate(double x, double y, double z, double zero, out double d)
        {
            if (x <= y && x <= z && x <= zero)
            {
                d = x;
                return AxisCandidate.FirstCandidate;
            }
            if (y <= x && y <= z && y <= zero)
            {
                d = y;
                return AxisCandidate.SecondCandidate;
            }
            if (z <= x && z <= y && z <= zero)
            {
                d = z;
                return AxisCandidate.ThirdCandidate;
            }
            if (zero <= x && zero <= y && zero <= z)
            {
                d = zero;
                return AxisCandidate.FourthCandidate;
            }
            d = -1;
            return AxisCandidate.None;
        }

        /// <summary>
        /// Builds a closed unit cylinder (radius 1, height 1, base on world XY) as one mesh; it is
        /// the template that CalculateYZ duplicates, so it must exist before drawing.
        /// </summary>
        protected void BuildArrowMesh()
        {
            var cylinder = new Cylinder(new Circle(Plane.WorldXY, 1.0), 1.0);
            // A capped cylinder brep meshes into one mesh per face, the side and two caps, which
            // are joined into ArrowMesh.
            var mesh = Mesh.CreateFromBrep(cylinder.ToBrep(true, true));
            ArrowMesh = mesh[0];
            ArrowMesh.Append(mesh[1]);
            ArrowMesh.Append(mesh[2]);
        }
        protected void DrawScaledGumball(ref DrawEventArgs e)
        {
            double worldToScreenScale;
            // The scale is pixels per world unit at the gumball origin; without it the handle size
            // cannot be fixed in pixels.
            if (!e.Viewport.GetWorldToScreenScale(_plane.Origin, out worldToScreenScale))
                return;
            // Guards the divisions below against a zero or near-zero scale.
            if (worldToScreenScale <= RhinoMath.SqrtEpsilon)
                return;
            // Converts 12.5 pixels of radius and 2 pixels of thickness to world units; at 2.5 px
            // per unit the disc gets radius 5 and thickness 0.8.
            var scale1 = 12.5 / worldToScreenScale;
            var scale2 = 2.0 / worldToScreenScale;
            var scaleTransform = Transform.Scale(Plane.WorldXY, scale1, scale1, scale2);

            // View direction, used to find planes seen edge-on.
            var normal1 = (e.Viewport.CameraTarget - e.Viewport.CameraLocation);
            normal1.Unitize();

            // Each call also refreshes the matching sub-plane field that BeginDragging later
            // intersects with.
            ScaleXyPlane(scaleTransform, ref e, normal1);
            ScaleYzPlane(scaleTransform, ref e, normal1);
            ScaleZxPlane(scaleTransform, ref e, normal1);
        }
        private void ScaleZxPlane(Transform scaleTransform, ref DrawEventArgs e, Vector3d normal)
        {
            _planeZx = new Plane(_plane.Origin, _plane.ZAxis, _plane.XAxis);
            if (!ZxPlaneOrigins.ContainsKey(e.Viewport.Id))
                ZxPlaneOrigins.Add(e.Viewport.Id, Point3d.Unset);
            ZxPlaneOrigins[e.Viewport.Id] = CalculateYZ(_planeZx, scaleTransform, e, normal, ZxPlaneMeshes, _isOnZx);
        }
        private void ScaleYzPlane(Transform scaleTransform, ref DrawEventArgs e, Vector3d normal)
        {
            _planeYz = new Plane(_plane.Origin, _plane.YAxis, _plane.ZAxis);
            if (!YzPlaneOrigins.ContainsKey(e.Viewport.Id))
                YzPlaneOrigins.Add(e.Viewport.Id, Point3d.Unset);
            YzPlaneOrigins[e.Viewport.Id] = CalculateYZ(_planeYz, scaleTransform, e, normal, YzPlaneMeshes, _isOnYz);
        }
        private void ScaleXyPlane(Transform scaleTransform, ref DrawEventArgs e, Vector3d normal)
        {
            _planeXy = new Plane(_plane.Origin, _plane.XAxis, _plane.YAxis);
            if (!XyPlaneOrigins.ContainsKey(e.Viewport.Id))
                XyPlaneOrigins.Add(e.Viewport.Id, Point3d.Unset);
            XyPlaneOrigins[e.Viewport.Id] = CalculateYZ(_planeXy, scaleTransform, e, normal, XyPlaneMeshes, _isOnXy);
        }
        private Point3d CalculateYZ(Plane pln, Transform scaleTransform, DrawEventArgs e, Vector3d normal, Dictionary<Guid, Mesh> planeMesh, bool isOn)
        {
            // VectorAngle gives 0 to π; an angle inside the 80°–100° band means the plane's normal
            // is almost perpendicular to the view, so the plane is seen edge-on and its handle is
            // hidden.
            var angle = Vector3d.VectorAngle(pln.Normal, normal);
            if (!planeMesh.ContainsKey(e.Viewport.Id))
                planeMesh.Add(e.Viewport.Id, null);
            if (angle > _rangeLower && angle < _rangeUpper)
            {
                // Clearing the mesh makes IsRayClearOfPlanes skip this plane in this viewport.
                planeMesh[e.Viewport.Id] = null;
                return Point3d.Unset;
            }
            var newPlaneOrigin = pln.Origin;
            // Moves the centre half the arrow length along both in-plane axes, into the middle of
            // the plane's quadrant; an arrow length of 10 puts it at (5, 5) in plane coordinates.
            newPlaneOrigin.Transform(Transform.Translation((pln.YAxis + pln.XAxis) * _arrowLength[e.Viewport.Id] / 2));
            planeMesh[e.Viewport.Id] = ArrowMesh.DuplicateMesh();
            // Transforms apply right to left: scale the unit disc to pixel size, orient it from
            // world XY into the plane, then move it to the quadrant centre.
            planeMesh[e.Viewport.Id].Transform(Transform.Translation(newPlaneOrigin - pln.Origin) *
                                               Transform.PlaneToPlane(Plane.WorldXY, pln) * scaleTransform);
            // Hovered handles draw with the highlight material.
            e.Display.DrawMeshShaded(planeMesh[e.Viewport.Id], isOn ? _materialOver : _material);
            return newPlaneOrigin;
        }

        protected bool TryBuildAxisLines(RhinoViewport viewport, out LineCurve xLineCurve, out LineCurve yLineCurve,
            out LineCurve zLineCurve, out LineCurve normalLineCurve)
        {
            var tipX = _plane.Origin;
            var tipY = _plane.Origin;
            var tipZ = _plane.Origin;
            var tipNormal = _plane.Origin;

            LineCurve nullCurve = null;
            normalLineCurve = null;
            xLineCurve = yLineCurve = zLineCurve = nullCurve;
            // The arrow length per viewport is set by drawing; before that all four curves stay
            // null and no drag can start.
            if (_arrowLength.ContainsKey(viewport.Id) == false)
                return false;

            tipX.Transform(Transform.Translation(_plane.XAxis * _arrowLength[viewport.Id]));
            tipY.Transform(Transform.Translation(_plane.YAxis * _arrowLength[viewport.Id]));
            tipZ.Transform(Transform.Translation(_plane.ZAxis * _arrowLength[viewport.Id]));
            // The normal arrow follows ArrowDirection, not the plane's Z axis.
            tipNormal.Transform(Transform.Translation(ArrowDirection * _arrowLength[viewport.Id]));

            xLineCurve = new LineCurve(_plane.Origin, tipX);
            yLineCurve = new LineCurve(_plane.Origin, tipY);
            zLineCurve = new LineCurve(_plane.Origin, tipZ);
            normalLineCurve = new LineCurve(_plane.Origin, tipNormal);

            return true;
        }

        /// <summary>
        /// Builds a line through the point that reaches half the active viewport frustum's
        /// bounding-box diagonal each way, times the length of normal, since normal is not unitized
        /// here; this keeps the constraint long enough to cover the view.
        /// </summary>
        private Curve GetConstraintCurve(Point3d currentPoint, Vector3d normal)
        {
            var bbox = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetFrustumBoundingBox();
            var size = bbox.Diagonal.Length / 2.0;
            var p0 = new Point3d(currentPoint);
            p0.Transform(Transform.Translation(normal * size));
            var p1 = new Point3d(currentPoint);
            p1.Transform(Transform.Translation(-normal * size));
            return new LineCurve(p0, p1);
        }

        protected AxisGumball.DragMode BeginDragging(MouseCallbackEventArgs e, out Curve curve, out Vector3d planeMove, out Point3d currentMovePoint)
        {
            var resultDragMode = AxisGumball.DragMode.None;
            curve = null;
            planeMove = new Vector3d();
            currentMovePoint = Point3d.Unset;

            var mousePoint = e.ViewportPoint;
            Line frustum;
            // The frustum line runs through the mouse position from the near to the far clipping
            // plane; it is used for the planar modes.
            e.View.ActiveViewport.GetFrustumLine(mousePoint.X, mousePoint.Y, out frustum);
            LineCurve xLineCurve, yLineCurve, zLineCurve, normalLineCurve;
            if (!TryBuildAxisLines(e.View.ActiveViewport, out xLineCurve, out yLineCurve, out zLineCurve, out normalLineCurve))
                return AxisGumball.DragMode.None;
            // Hover flags are checked in fixed priority: axes, then planes, then origin, so an
            // overlap between an axis and a plane handle starts an axis drag.
            if (_isOnX)
            {
                resultDragMode = AxisGumball.DragMode.X;
                // Axis drags are constrained to a long line through the origin along the axis.
                curve = GetConstraintCurve(_plane.Origin, xLineCurve.Line.Direction);
                _isDraggingX = true;
            }
            else if (_isOnY)
            {
                resultDragMode = AxisGumball.DragMode.Y;
                curve = GetConstraintCurve(_plane.Origin, yLineCurve.Line.Direction);
                _isDraggingY = true;
            }
            else if (_isOnZ)
            {
                resultDragMode = AxisGumball.DragMode.Z;
                curve = GetConstraintCurve(_plane.Origin, zLineCurve.Line.Direction);
                _isDraggingZ = true;
            }
            else if (_isOnXy)
            {
                double a;
                // The mouse ray is intersected with the sub-plane to get the grab point; its
                // offset from the origin is projected onto the plane so later moves stay in the
                // plane.
                Intersection.LinePlane(frustum, _planeXy, out a);
                currentMovePoint = frustum.PointAt(a);
                planeMove = currentMovePoint - _plane.Origin;
                planeMove.Transform(Transform.PlanarProjection(_planeXy));
                _isDraggingPlane = true;
                _isDraggingXy = true;
                resultDragMode = AxisGumball.DragMode.XY;
            }
            else if (_isOnYz)
            {
                double a;
                Intersection.LinePlane(frustum, _planeYz, out a);
                currentMovePoint = frustum.PointAt(a);
                planeMove = currentMovePoint - _plane.Origin;
                planeMove.Transform(Transform.PlanarProjection(_planeYz));
                _isDraggingPlane = true;
                _isDraggingYz = true;
                resultDragMode = AxisGumball.DragMode.YZ;
            }
            else if (_isOnZx)
            {
                double a;
                Intersection.LinePlane(frustum, _planeZx, out a);
                currentMovePoint = frustum.PointAt(a);
                planeMove = currentMovePoint - _plane.Origin;
                planeMove.Transform(Transform.PlanarProjection(_planeZx));
                _isDraggingPlane = true;
                _isDraggingZx = true;
                resultDragMode = AxisGumball.DragMode.ZX;
            }
            else if (_isOnOrigin)
            {
                // The normal drag uses the finite normal arrow line itself as its constraint.
                _isDraggingNormal = true;
                curve = normalLineCurve;
                resultDragMode = AxisGumball.DragMode.Normal;
            }
            // The mouse event is cancelled once the axis lines exist, even when no handle is
            // hovered and the mode is None.
            e.Cancel = true;
            return resultDragMode;
        }

        public override bool IsOn
        {
            get
            {
                // True if any of the seven hover flags (three axes, origin, three planes) is set;
                // assignments through the setter are ignored.
                if (_isOnX == false && _isOnY == false && _isOnZ == false && _isOnOrigin == false && _isOnXy == false && _isOnYz == false && _isOnZx == false)
                    return false;
                return true;
            }
            protected set
            {
            }
        }

        public override bool IsDragging
        {
            get
            {
                // Only the normal and axis drag flags are checked here; in every other case the
                // base value decides.
                if (_isDraggingNormal == false && _isDraggingX == false && _isDraggingY == false && _isDraggingZ == false)
                    return base.IsDragging;
                return true;
            }
            protected set
            {
            }
        }
        protected override bool OnGumball
        {
            get
            {
                // Counts the origin and axis hovers in addition to the base check; planar hovers
                // are not counted here.
                if (!base.OnGumball && _isOnOrigin == false && _isOnX == false && _isOnY == false && _isOnZ == false)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Results of PickNearestCandidate, in the order of its x, y, z and zero arguments; None
        /// marks that no argument won.
        /// </summary>
        protected enum AxisCandidate
        {
            None = -1,
            FirstCandidate = 1,
            SecondCandidate = 2,
            ThirdCandidate = 3,
            FourthCandidate = 4
        }

    }
}
