/*
 * Implements a Rhino gumball that moves a plane's origin by dragging along its X, Y or Z axis,
 * along an optional normal arrow, or within one of its coordinate planes, and reports moves
 * through begin, change and end events. While no drag is active, NotDragging tests the mouse ray
 * against the handle lines to choose which handle to highlight. HandleMouseDown records the click
 * offset or the distance along the picked handle, and Drag turns each later mouse ray into a
 * target point that MoveTo applies. The current plane and _referencePlane together define
 * GetTransform, and the reference is reset after each change event, so a change handler reading
 * GetTransform gets the step since the last reported move. A double-click dialog lets an exact
 * distance be typed instead.
 */
using Clay4Rhino.Gumballs;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.UI;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Gumballs
{
    #region Movement class
    class PlaneGumball : PlanarArrowGumball
    {
        /// <summary>
        /// Tip of the normal arrow, recomputed by Compute before each overlay draw.
        /// </summary>
        Point3d _dotPoint; // Translation point for the Dot

        // Displacement distance scalar
        double _displacement;

        // Plane to store the gumball reference
        private Plane _referencePlane;

        // Vector to store the distance from the point where the user clicked on the gumball and the origin of the gumball plane.

        Vector3d _clickOffset = Vector3d.Unset;
        public PlaneGumball(Plane plane)
            : base(plane)
        {
            // The reference starts equal to the construction plane, so GetTransform gives the
            // identity until the gumball moves.
            _referencePlane = plane;
            // While ArrowDirection is Unset the overlay skips the normal arrow; SetNormal gives it
            // a unit direction later.
            ArrowDirection = Vector3d.Unset;
            BuildArrowMesh();
        }

        /// <summary>
        /// The offset vector reported for this gumball is the normal direction itself, which stays
        /// Unset until SetNormal runs.
        /// </summary>
        internal override Vector3d GetOffsetVector()
        {
            return ArrowDirection;
        }

        protected override bool Compute(RhinoViewport viewport)
        {
            // Calculate DOT for gumball

            _dotPoint = _plane.Origin;

            // Arrow length is kept per viewport id, so the dot can sit at a different model
            // distance in each view; for example, a length of 2 and a direction of (0,0,1) put it
            // two units above the origin.
            _dotPoint.Transform(Transform.Translation(ArrowDirection * _arrowLength[viewport.Id]));

            return true;
        }

        public override bool IsDragging
        {
            get
            {
                // A drag along the normal arrow is tracked only in this class, so it is added to
                // the base class's dragging check.
                if (_isDraggingNormal)
                    return true;
                return base.IsDragging;
            }
        }

        protected override void NotDragging(RhinoViewport activeViewport)
        {
            // obtain the line from the frustum

            if (!IsRayClearOfPlanes(activeViewport, _frustrumLine.From, _frustrumLine.UnitTangent))
                return;

            // The early return above leaves the previous hover flags untouched, whereas the paths
            // below clear them first.
            LineCurve x;
            LineCurve y;
            LineCurve z;
            LineCurve origin;

            // Calculate gumball components collision
            if (!TryBuildAxisLines(activeViewport, out x,
            out y, out z, out origin))
                return;

            var x2 = x.Line.MinimumDistanceTo(_frustrumLine);
            var y2 = y.Line.MinimumDistanceTo(_frustrumLine);
            var z2 = z.Line.MinimumDistanceTo(_frustrumLine);
            var origin2 = origin.Line.MinimumDistanceTo(_frustrumLine);

            // The nearest of the four candidate lines wins however far away it is; the sensitivity
            // test below decides whether it is highlighted. Because the flags are cleared first, a
            // missing sensitivity entry or a distance beyond it leaves nothing highlighted.
            var nearest = PickNearestCandidate(x2, y2, z2, origin2, out double minDistance);

            // reset bools
            _isOnX = _isOnY = _isOnZ = _isOnOrigin = _isOnXy = _isOnYz = _isOnZx = false;

            if (!_sensibilityDistance.ContainsKey(activeViewport.Id))
                return;

            if (minDistance <= _sensibilityDistance[activeViewport.Id])
            {
                _redraw = true;
                // set highlighted the component and activate the dragging
                switch (nearest)
                {
                    case PlanarArrowGumball.AxisCandidate.FirstCandidate:
                        _isOnX = true;
                        break;
                    case PlanarArrowGumball.AxisCandidate.SecondCandidate:
                        _isOnY = true;
                        break;
                    // The fourth candidate sets the origin flag, which the overlay shows by
                    // drawing the normal arrow in the hover colour.
                    case PlanarArrowGumball.AxisCandidate.FourthCandidate:

                        _isOnOrigin = true;
                        break;
                    case PlanarArrowGumball.AxisCandidate.ThirdCandidate:
                        _isOnZ = true;
                        break;
                }
            }
        }

        internal override void SetOrigin(Point3d origin, bool keepReference = true)
        {
            base.SetOrigin(origin, keepReference);

            // With keepReference false the reference becomes a copy of the moved plane, so
            // GetTransform then compares the plane with itself and gives the identity.
            if (!keepReference)
                _referencePlane = new Plane(_plane);
        }

        protected override void Drag(RhinoViewport activeViewport)
        {
            Point3d target;
            if (_isDraggingPlane)
            {
                double t;
                if (_isDraggingXy)
                {
                    // Plane drags intersect the mouse ray with the dragged plane; when there is no
                    // intersection, this mouse move is skipped.
                    if (!Intersection.LinePlane(_frustrumLine, _planeXy, out t))
                        return;
                }
                else if (_isDraggingYz)
                {
                    if (!Intersection.LinePlane(_frustrumLine, _planeYz, out t))
                        return;
                }
                else
                {
                    if (!_isDraggingZx)
                        return;

                    if (!Intersection.LinePlane(_frustrumLine, _planeZx, out t))
                        return;
                }

                target = _frustrumLine.PointAt(t);
                // Subtracting the click offset keeps the grabbed spot under the cursor instead of
                // snapping the origin to it.
                target.Transform(Transform.Translation(-_clickOffset));
            }
            else
            {
                Vector3d axis;
                if (_isDraggingX)
                    axis = _plane.XAxis;
                else if (_isDraggingY)
                    axis = _plane.YAxis;
                else if (_isDraggingZ)
                    axis = _plane.ZAxis;
                else if (_isDraggingNormal)
                    axis = ArrowDirection;
                else return;

                var start = _plane.Origin;
                var end = _plane.Origin;
                Point3d frustumPoint;
                // the line spans the frustum's diagonal on each side of the origin,
                // almost as to say infinite
                var frustumBox = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetFrustumBoundingBox();
                // Spanning the frustum diagonal on both sides of the origin lets the closest point
                // to the mouse ray land anywhere in view.
                var diagonal = frustumBox.Diagonal.Length;

                start.Transform(Transform.Translation(-axis * diagonal));
                end.Transform(Transform.Translation(axis * diagonal));

                // target receives the point on the axis line nearest the mouse ray and is then
                // pulled back by the displacement recorded at mouse down; for example, grabbing
                // the X arrow 3 units from the origin and moving the cursor to x=10 places the
                // origin at x=7.
                var found = new LineCurve(start, end).ClosestPoints(new LineCurve(_frustrumLine),
                    out target,
                    out frustumPoint);

                // no need to add the click offset since we're not moving along the plane but along one single axis.
                target.Transform(Transform.Translation(axis * -_displacement));
            }

            // _vector is measured from the reference origin, so it holds the movement not yet
            // reported by a change event.
            _vector = target - _referencePlane.Origin;

            // Without Control the move goes through MoveTo and its events. With Control the
            // reference is set to the plane before the move and the origin is set directly, with
            // no begin or change event raised here.
            if (!ControlPressed)
            {
                MoveTo(target);
                return;
            }

            // Plane is a value type, so this snapshots the current plane rather than aliasing it.
            _referencePlane = _plane;
            SetOrigin(target);
        }

        internal override void HandleMouseDown(object sender, MouseCallbackEventArgs e)
        {
            if (!OnGumball)
                return;

            if (e.Button != MouseButtons.Left)
                return;

            // Cleared before BeginDragging so that a plane drag is only flagged for the current
            // press.
            _isDraggingPlane = false;

            Curve draggedCurve;
            Point3d clickedPoint;

            AxisGumball.DragMode dragMode;

            // BeginDragging also fills _clickOffset, which Drag subtracts during plane drags.
            dragMode = BeginDragging(e,
                out draggedCurve, out _clickOffset, out clickedPoint);

            // Ray for calculating using vector3d Y * displacement factor
            Line line2;
            System.Drawing.Point viewportPoint = e.ViewportPoint;
            e.View.ActiveViewport.GetFrustumLine((double)viewportPoint.X, (double)viewportPoint.Y,
                out line2);

            if (!_isDraggingPlane)
            {
                Point3d curvePoint;
                Point3d linePoint;
                bool hasClosest = draggedCurve.ClosestPoints(new LineCurve(line2), out curvePoint,
                    out linePoint);
                // For axis and normal drags, the distance from the origin to the grabbed spot on
                // the handle is stored in _displacement so that Drag can keep that spot under the
                // cursor.
                _displacement = _plane.Origin.DistanceTo(curvePoint);
            }
            else
                _referencePlane = _plane;

            // Makes MoveTo raise the begin-move event once, on the first drag step of this press.
            _isFirstMovement = true;
        }

        public override Transform GetTransform()
        {
            // MoveTo resets the reference only after raising a change, so a handler calling this
            // during that event gets just the step since the previous event.
            return Transform.PlaneToPlane(_referencePlane, _plane);
        }

        protected override void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e)
        {
            base.DisplayPipeline_DrawOverlay(sender, e);

            Compute(e.Viewport);

            DrawScaledGumball(ref e);

            // Hovering the origin handle draws the normal arrow in the hover colour; otherwise the
            // arrow is drawn only when it has nonzero length.
            if (ArrowDirection != Vector3d.Unset)
            {
                if (_isOnOrigin)
                {
                    e.Display.DrawLine(new Line(_plane.Origin, _dotPoint), _colours.ColorOver, 3);
                    e.Display.DrawArrow(new Line(_plane.Origin, _dotPoint), _colours.ColorOver, 20, 1);
                }
                else if (_plane.Origin != _dotPoint)
                {
                    var normalLine = new Line(_plane.Origin, _dotPoint);
                    if (normalLine != Line.Unset)
                    {
                        e.Display.DrawLine(normalLine, _colours.ColorNormal, 3);
                        e.Display.DrawArrow(normalLine, _colours.ColorNormal, 20, 1);
                    }
                }
            }

            // Axis endpoints are stored per viewport id like the arrow lengths, so each view draws
            // its own scaled axes.
            var xLine = new Line(_plane.Origin, _pointX[e.Viewport.Id]);
            var yLine = new Line(_plane.Origin, _pointY[e.Viewport.Id]);
            var zLine = new Line(_plane.Origin, _pointZ[e.Viewport.Id]);

            e.Display.DrawLine(xLine, _isOnX ? _colours.ColorOver : _colours.ColorX, 3);
            e.Display.DrawArrow(xLine, _isOnX ? _colours.ColorOver : _colours.ColorX, 20, 1);

            e.Display.DrawLine(yLine, _isOnY ? _colours.ColorOver : _colours.ColorY, 3);
            e.Display.DrawArrow(yLine, _isOnY ? _colours.ColorOver : _colours.ColorY, 20, 1);

            e.Display.DrawLine(zLine, _isOnZ ? _colours.ColorOver : _colours.ColorZ, 3);
            e.Display.DrawArrow(zLine, _isOnZ ? _colours.ColorOver : _colours.ColorZ, 20, 1);
        }

        protected override void GumballDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cancelled dialogs and values within model tolerance of zero are ignored, and no
            // events fire for them.
            if (_gumballDlg.DialogResult != DialogResult.OK ||
                Math.Abs(_gumballDlg.Num) <= RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                return;

            // First we throw the begin move event.
            ThrowOnBeginMove(this, null);

            // and then we move it and throw the change event.
            var pt = new Point3d(_plane.Origin);

            // Only the first dialog flag that is set applies; for example, Num 5 with the Z flag
            // moves the origin 5 units along the plane's Z axis.
            if (_dialogOnX)
                pt.Transform(Transform.Translation(_plane.XAxis * _gumballDlg.Num));
            else if (_dialogOnY)
                pt.Transform(Transform.Translation(_plane.YAxis * _gumballDlg.Num));
            else if (_dialogOnZ)
                pt.Transform(Transform.Translation(_plane.ZAxis * _gumballDlg.Num));
            else if (_dialogOnNormal)
                pt.Transform(Transform.Translation(ArrowDirection * _gumballDlg.Num));

            // With no flag set, the begin and end events still fire, but the plane is not moved
            // and no change event is raised.
            if (_dialogOnX || _dialogOnNormal || _dialogOnY || _dialogOnZ)
            {
                _plane.Origin = new Point3d(pt);

                ThrowOnChange(this, null);

                // Update the reference plane for the rotation.
                _referencePlane = _plane;
            }


            ThrowOnEndMove(this, null);
        }

        /// <summary>
        /// Moves an object.
        /// </summary>
        /// <param name="point">Target point</param>
        private void MoveTo(Point3d point)
        {
            #region Moves the object

            // The begin-move event fires once per mouse press, on its first step.
            if (_isFirstMovement)
            {
                ThrowOnBeginMove(this, null);
                _isFirstMovement = false;
            }

            // Moving Plane
            SetOrigin(point);

            // Moving object(s)
            var referenceOrigin = _referencePlane.Origin;

            // Steps within model tolerance raise no event and leave the reference in place, so
            // they add up: with a tolerance of 0.01, three steps of 0.004 raise one change at
            // 0.012 that carries the whole movement.
            if (referenceOrigin.DistanceTo(_plane.Origin) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                // Only Alt on its own selects the extrude event; Alt combined with another
                // modifier raises a plain change.
                if (Control.ModifierKeys == Keys.Alt)
                    ThrowOnChangeExtrude(this, null);
                else
                    ThrowOnChange(this, null);

                _referencePlane = _plane;

            }
            #endregion
        }

        public void SetNormal(Vector3d normal)
        {
            ArrowDirection = normal;

            // Unitizing keeps the dot at exactly the arrow length from the origin.
            if (!ArrowDirection.IsUnitVector)
                ArrowDirection.Unitize();
        }

        internal override void OnMouseDoubleClick(object sender, MouseCallbackEventArgs e)
        {
            // Any open dialog is closed before a new one replaces it.
            if (_gumballDlg != null)
                _gumballDlg.Close();

            _gumballDlg = new Clay4Rhino.Gumballs.TypeNumberDlg(1, 1000, true);

            base.OnMouseDoubleClick(sender, e);
        }

        public override bool SetPlane(Plane plane)
        {
            // The reference is reset to the incoming plane, so GetTransform measures from it
            // rather than from the previous position.
            _referencePlane = plane;

            return base.SetPlane(plane);
        }
    }

    #endregion
}
