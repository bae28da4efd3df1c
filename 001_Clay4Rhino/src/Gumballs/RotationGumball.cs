/*
 * Provides an interactive rotation gumball: three rings, one in each of the XY, ZX and YZ planes
 * of the gumball's plane, are rebuilt for each viewport and rotate the plane about the picked
 * ring's normal. Hover picking in NotDragging sets an _isOn flag, HandleMouseDown turns it into a
 * drag flag and records the grab point on the ring, and Drag measures the angle from that point to
 * the cursor's current ring point. GetTransform turns that angle into a rotation and moves the
 * drag start forward, so each transform covers only the rotation since the previous one. A typed
 * angle from the double-click dialog takes the same route through _theta.
 */
using Clay4Rhino.Gumballs;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.Collections.Generic;

namespace Gumballs
{
    class RotationGumball : Clay4Rhino.Gumballs.Gumball3D
    {
        #region Fields

        /// <summary>
        /// Ring circles keyed by viewport id; Compute rebuilds them on every overlay draw, using
        /// each viewport's own arrow length as the radius.
        /// </summary>
        Dictionary<Guid, Circle> _circleYz;
        Dictionary<Guid, Circle> _circleZx;
        Dictionary<Guid, Circle> _circleXy;

        /// <summary>
        /// Sum of every step angle measured since the last mouse down; HasPlaneChanged reports a
        /// change whenever it is nonzero.
        /// </summary>
        double _totalTheta;
        /// <summary>
        /// Rotation angle in radians that GetTransform applies; it comes from Drag,
        /// OrthogonalToViewport, StartDrag or the dialog.
        /// </summary>
        double _theta;
        /// <summary>
        /// Last snapped angle from OrthogonalToViewport, so a change event is forced only when the
        /// snap moves to another step.
        /// </summary>
        double _oldTheta;

        /// <summary>
        /// Ring point the current rotation angle is measured from; GetTransform moves it to
        /// _pointRotationStart once the rotation has been handed out.
        /// </summary>
        Point3d _dragStart;
        /// <summary>
        /// Ring point closest to the cursor at the latest drag step; the drag feedback draws a
        /// radius line to it.
        /// </summary>
        Point3d _pointRotationStart;
        /// <summary>
        /// Grab point on the ring at mouse down, or the snap reference point while Shift is held.
        /// </summary>
        Point3d _pointRotationEnd;
        #endregion

        #region Constructors

        /// <summary>
        /// All three ring dictionaries start empty and get an entry per viewport on that viewport's
        /// first Compute.
        /// </summary>
        public RotationGumball(Plane plane)
            : base(plane)
        {
            _circleYz = new Dictionary<Guid, Circle>();
            _circleZx = new Dictionary<Guid, Circle>();
            _circleXy = new Dictionary<Guid, Circle>();

            _rotationDlg = true;

            _totalTheta = 0;

        }

        #endregion

        #region Properties

        /// <summary>
        /// True while the cursor hovers any ring; the setter ignores assignments because the value
        /// is derived from the three hover flags.
        /// </summary>
        public override bool IsOn
        {
            get
            {
                return _isOnYz || _isOnXy || _isOnZx;
            }
            protected set
            {
            }
        }

        /// <summary>
        /// Also true while dragging, so the gumball keeps the mouse after the cursor leaves the
        /// ring.
        /// </summary>
        protected override bool OnGumball
        {
            get
            {
                return base.OnGumball || IsDragging;
            }
        }

        /// <summary>
        /// Exposes the latest step angle in radians, not the accumulated total.
        /// </summary>
        internal double CurrentAngle
        {
            get
            {
                return _theta;
            }
        }

        #endregion

        #region Transforms

        /// <summary>
        /// Checks the drag and dialog flags in XY, ZX, YZ order and rotates about the first match's
        /// plane normal through the origin. Moving _dragStart to the current point makes the next
        /// Drag measure from here, so repeated calls give step rotations. Each branch also clears
        /// its dialog flag, so a typed angle is applied only once.
        /// </summary>
        public override Transform GetTransform()
        {
            if (_isDraggingXy || _dialogOnX)
            {
                _dragStart = _pointRotationStart;
                _dialogOnX = false;

                return Transform.Rotation(_theta, _planeXy.Normal, _plane.Origin);

            }
            else if (_isDraggingZx || _dialogOnZ)
            {
                _dragStart = _pointRotationStart;
                _dialogOnZ = false;

                return Transform.Rotation(_theta, _planeZx.Normal, _plane.Origin);
            }
            else if (_isDraggingYz || _dialogOnY)
            {
                _dragStart = _pointRotationStart;
                _dialogOnY = false;

                return Transform.Rotation(_theta, _planeYz.Normal, _plane.Origin);

            }
            // Neither a drag nor a dialog is active, so there is no rotation to report.
            return Transform.Unset;
        }

        /// <summary>
        /// Any nonzero accumulated angle since mouse down counts as a change; an angle that drags
        /// away and back still counts because steps are summed without sign.
        /// </summary>
        internal override bool HasPlaneChanged()
        {
            return Math.Abs(_totalTheta) > 0;
        }

        #endregion

        #region Events

        /// <summary>
        /// Starts a ring drag on a left click over a hovered ring; other buttons and clicks off the
        /// gumball are ignored.
        /// </summary>
        internal override void HandleMouseDown(object sender, MouseCallbackEventArgs e)
        {
            if (!OnGumball)
                return;

            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            // Reset here so HasPlaneChanged reflects only this drag.
            _totalTheta = 0;

            Point3d pointRotationStart;
            System.Drawing.Point m = e.ViewportPoint;
            Line frustrum;
            // The pick ray through the clicked pixel, made a curve so it can be compared with the
            // ring curves.
            e.View.ActiveViewport.GetFrustumLine(m.X, m.Y, out frustrum);

            LineCurve frustrumCurve = new LineCurve(frustrum);

            // Clears every drag flag before choosing one, so a previous drag axis cannot stay
            // active.
            _isDraggingXy = _isDraggingYz = _isDraggingZx = false;

            if (_isOnXy)
            {
                //Da se presmeta mesta na udar, init drag.
                _isDraggingXy = true;

                // Only the ring-side point is kept; the returned flag and the ray-side point are
                // not used.
                bool overlap = _curveXy[e.View.ActiveViewport.Id].ClosestPoints(frustrumCurve, out _pointRotationEnd, out pointRotationStart);

            }
            else if (_isOnZx)
            {
                _isDraggingZx = true;
                bool overlap = _curveXz[e.View.ActiveViewport.Id].ClosestPoints(frustrumCurve, out _pointRotationEnd, out pointRotationStart);

            }
            else if (_isOnYz)
            {
                _isDraggingYz = true;
                bool overlap = _curveYz[e.View.ActiveViewport.Id].ClosestPoints(frustrumCurve, out _pointRotationEnd, out pointRotationStart);

            }


            // Both start points sit on the grab point, so the first Drag measures from where the
            // ring was clicked.
            if (_isOnYz || _isOnZx || _isOnXy)
            {
                _dragStart = _pointRotationEnd;
                _pointRotationStart = _pointRotationEnd;
                // Cancelling keeps Rhino from handling this click as a normal pick.
                e.Cancel = true;
            }

            // Reset so Drag raises the begin-move event once and change events restart their
            // count.
            _eventCounter = 0;
            _isFirstMovement = true;
        }

        /// <summary>
        /// Sets a drag axis and angle without the mouse, so a later GetTransform rotates about that
        /// plane's normal by theta radians; other drag flags that are already set are left alone.
        /// </summary>
        internal void StartDrag(double theta, AxisGumball.DragMode axis)
        {
            switch (axis)
            {
                case AxisGumball.DragMode.XY:
                    _isDraggingXy = true;
                    break;
                case AxisGumball.DragMode.YZ:
                    _isDraggingYz = true;
                    break;
                case AxisGumball.DragMode.ZX:
                    _isDraggingZx = true;
                    break;

                default:
                    break;
            }

            _theta = theta;
        }

        /// <summary>
        /// Replaces any open number dialog with a new one limited to 0 to 360; its value is read as
        /// degrees when it closes.
        /// </summary>
        internal override void OnMouseDoubleClick(object sender, MouseCallbackEventArgs e)
        {
            if (_gumballDlg != null)
                _gumballDlg.Close();

            // Range is 0 to 360, matching the degrees conversion in GumballDlg_FormClosed.
            _gumballDlg = new TypeNumberDlg(0, 360, true);
            base.OnMouseDoubleClick(sender, e);
        }

        /// <summary>
        /// Rebuilds the three planes, circles and picking curves for one viewport from the current
        /// plane, so every step reflects rotations already applied to _plane.
        /// </summary>
        protected override bool Compute(RhinoViewport viewport)
        {
            _planeXy = _plane;
            // Built from the X and Z axes, so its normal is X cross Z, the negative Y direction.
            _planeZx = new Plane(_plane.Origin, _plane.XAxis, _plane.ZAxis);
            _planeYz = new Plane(_plane.Origin, _plane.YAxis, _plane.ZAxis);
            // Rings share the per-viewport arrow length, so their screen size follows the arrows.
            double radius = _arrowLength[viewport.Id];

            // initilize the dictionaries
            if (!_circleYz.ContainsKey(viewport.Id))
                _circleYz.Add(viewport.Id, Circle.Unset);
            _circleYz[viewport.Id] = new Circle(_planeYz, radius);

            if (!_circleZx.ContainsKey(viewport.Id))
                _circleZx.Add(viewport.Id, Circle.Unset);
            _circleZx[viewport.Id] = new Circle(_planeZx, radius);

            if (!_circleXy.ContainsKey(viewport.Id))
                _circleXy.Add(viewport.Id, Circle.Unset);
            _circleXy[viewport.Id] = new Circle(_planeXy, radius);

            // A full turn, so each picking curve covers the whole ring.
            Interval interval = new Interval(0, TWO_PI);

            if (!_curveYz.ContainsKey(viewport.Id))
                _curveYz.Add(viewport.Id, null);
            _curveYz[viewport.Id] = new Arc(_circleYz[viewport.Id], interval).ToNurbsCurve();

            if (!_curveXz.ContainsKey(viewport.Id))
                _curveXz.Add(viewport.Id, null);
            _curveXz[viewport.Id] = new Arc(_circleZx[viewport.Id], interval).ToNurbsCurve();

            if (!_curveXy.ContainsKey(viewport.Id))
                _curveXy.Add(viewport.Id, null);
            _curveXy[viewport.Id] = new Arc(_circleXy[viewport.Id], interval).ToNurbsCurve();

            return true;
        }

        /// <summary>
        /// Draws after base drawing and refreshes geometry first, so picking and drawing use rings
        /// for the current plane.
        /// </summary>
        protected override void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e)
        {
            base.DisplayPipeline_DrawOverlay(sender, e);

            //ignore handle
            bool canCompute = Compute(e.Viewport);

            // With Control held, Drag rotates _plane directly, and the axis arrows show the plane
            // as it turns.
            if (ControlPressed)
            {
                Line lineX = new Line(_plane.Origin, _pointX[e.Viewport.Id]);
                Line lineY = new Line(_plane.Origin, _pointY[e.Viewport.Id]);
                Line lineZ = new Line(_plane.Origin, _pointZ[e.Viewport.Id]);

                e.Display.DrawLine(lineX, _colours.ColorX, 3);
                e.Display.DrawArrow(lineX, _colours.ColorX, 20, 1);

                e.Display.DrawLine(lineY, _colours.ColorY, 3);
                e.Display.DrawArrow(lineY, _colours.ColorY, 20, 1);

                e.Display.DrawLine(lineZ, _colours.ColorZ, 3);
                e.Display.DrawArrow(lineZ, _colours.ColorZ, 20, 1);
            }

            // At rest all three rings are drawn, each in its normal axis's colour; the hovered one
            // uses the hover colour.
            if (!IsDragging)
            {
                e.Display.DrawCircle(_circleXy[e.Viewport.Id], _isOnXy ? _colours.ColorOver : _colours.ColorZ, 2);
                e.Display.DrawCircle(_circleZx[e.Viewport.Id], _isOnZx ? _colours.ColorOver : _colours.ColorY, 2);
                e.Display.DrawCircle(_circleYz[e.Viewport.Id], _isOnYz ? _colours.ColorOver : _colours.ColorX, 2);
            }
            else
            {
                if (_isDraggingXy)
                {
                    // Only the active ring is drawn, thicker, with its axis arrow, plus radius
                    // lines and points at the grab point and the current point.
                    _curveXy[e.Viewport.Id] = new Arc(_circleXy[e.Viewport.Id], new Interval(0, TWO_PI)).ToNurbsCurve();

                    e.Display.DrawArrow(new Line(_plane.Origin, _pointZ[e.Viewport.Id]), _colours.ColorZ, 20, 2);
                    e.Display.DrawCircle(_circleXy[e.Viewport.Id], _colours.ColorZ, 3);
                    e.Display.DrawLine(new Line(_plane.Origin, _circleXy[e.Viewport.Id].ClosestPoint(_pointRotationEnd)), _colours.ColorZ, 1);
                    e.Display.DrawLine(new Line(_plane.Origin, _circleXy[e.Viewport.Id].ClosestPoint(_pointRotationStart)), _colours.ColorZ, 1);
                    e.Display.DrawPoint(_circleXy[e.Viewport.Id].ClosestPoint(_pointRotationEnd), _colours.ColorZ);
                    e.Display.DrawPoint(_circleXy[e.Viewport.Id].ClosestPoint(_pointRotationStart), _colours.ColorZ);

                }
                else if (_isDraggingZx)
                {
                    _curveXz[e.Viewport.Id] = new Arc(_circleZx[e.Viewport.Id], new Interval(0, TWO_PI)).ToNurbsCurve();

                    e.Display.DrawArrow(new Line(_plane.Origin, _pointY[e.Viewport.Id]), _colours.ColorY, 20, 2);
                    e.Display.DrawCircle(_circleZx[e.Viewport.Id], _colours.ColorY, 3);
                    e.Display.DrawLine(new Line(_plane.Origin, _circleZx[e.Viewport.Id].ClosestPoint(_pointRotationEnd)), _colours.ColorY, 1);
                    e.Display.DrawLine(new Line(_plane.Origin, _circleZx[e.Viewport.Id].ClosestPoint(_pointRotationStart)), _colours.ColorY, 1);
                    e.Display.DrawPoint(_circleZx[e.Viewport.Id].ClosestPoint(_pointRotationEnd), _colours.ColorY);
                    e.Display.DrawPoint(_circleZx[e.Viewport.Id].ClosestPoint(_pointRotationStart), _colours.ColorY);


                }
                else if (_isDraggingYz)
                {
                    _curveYz[e.Viewport.Id] = new Arc(_circleYz[e.Viewport.Id], new Interval(0, TWO_PI)).ToNurbsCurve();
                    e.Display.DrawArrow(new Line(_plane.Origin, _pointX[e.Viewport.Id]), _colours.ColorX, 20, 2);
                    e.Display.DrawCircle(_circleYz[e.Viewport.Id], _colours.ColorX, 3);
                    e.Display.DrawLine(new Line(_plane.Origin, _circleYz[e.Viewport.Id].ClosestPoint(_pointRotationEnd)), _colours.ColorX, 1);
                    e.Display.DrawLine(new Line(_plane.Origin, _circleYz[e.Viewport.Id].ClosestPoint(_pointRotationStart)), _colours.ColorX, 1);
                    e.Display.DrawPoint(_circleYz[e.Viewport.Id].ClosestPoint(_pointRotationEnd), _colours.ColorX);
                    e.Display.DrawPoint(_circleYz[e.Viewport.Id].ClosestPoint(_pointRotationStart), _colours.ColorX);

                }
            }
        }

        /// <summary>
        /// Hover test: the cursor's frustum line is measured against each ring, and a ring is
        /// hovered if it is within the sensitivity distance. Rings are checked as YZ, then XY, then
        /// ZX; a later ring wins only when strictly closer, so ties keep the earlier one.
        /// </summary>
        protected override void NotDragging(RhinoViewport activeViewport)
        {
            LineCurve curve = new LineCurve(_frustrumLine);
            // Start value larger than any real distance, so the first ring in range is always
            // accepted.
            double minDist = Int32.MaxValue;

            if (_curveXy == null || _curveXz == null || _curveYz == null)
                return;

            // All flags are cleared first, so at most one ring stays hovered after this call.
            _isOnYz = _isOnZx = _isOnXy = false;

            Point3d pointA;
            Point3d pointB;
            double distance;

            //YZ Plane  
            if (_curveYz.ContainsKey(activeViewport.Id))
                if (_curveYz[activeViewport.Id].ClosestPoints(curve, out pointA, out pointB))
                {
                    distance = pointA.DistanceTo(pointB);
                    if (distance <= _sensibilityDistance[activeViewport.Id])
                    {
                        _isOnYz = true;
                        minDist = distance;
                    }
                }

            //XY Plane
            if (_curveXy.ContainsKey(activeViewport.Id))
                if (_curveXy[activeViewport.Id].ClosestPoints(curve, out pointA, out pointB))
                {
                    distance = pointA.DistanceTo(pointB);
                    // Replacing a hovered YZ ring needs a strictly smaller distance.
                    if (distance <= _sensibilityDistance[activeViewport.Id] && distance < minDist)
                    {
                        _isOnYz = false;
                        minDist = distance;
                        _isOnXy = true;
                    }

                }


            //ZX Plane
            if (_curveXz.ContainsKey(activeViewport.Id))
                if (_curveXz[activeViewport.Id].ClosestPoints(curve, out pointA, out pointB))
                {
                    distance = pointA.DistanceTo(pointB);
                    if (distance <= _sensibilityDistance[activeViewport.Id] && distance < minDist)
                    {
                        // ZX is checked last, so minDist does not need updating here.
                        _isOnXy = _isOnYz = false;
                        _isOnZx = true;
                    }
                }



        }

        /// <summary>
        /// Handles one mouse-move step of a drag: measures the rotation angle on the active ring,
        /// optionally snaps it, then raises a change event every fourth step or, with Control held,
        /// rotates the plane itself.
        /// </summary>
        protected override void Drag(RhinoViewport activeViewport)
        {
            // Raises the begin-move event on the first step after mouse down only.
            if (_isFirstMovement)
            {
                ThrowOnBeginMove(this, null);
                _isFirstMovement = false;
            }

            LineCurve curveLine = new LineCurve(_frustrumLine);
            Point3d pointPlane;
            Point3d pointLine;

            // Reference direction from the origin to the last point already turned into a
            // transform.
            Vector3d oldVector = _dragStart - _plane.Origin;

            Curve curve;
            Plane plane;

            bool isDragging = GetCurveToDrag(activeViewport, out curve, out plane);

            if (isDragging)
            {
                // Projects the cursor onto the active ring by taking the ring point closest to the
                // frustum line.
                curve.ClosestPoints(curveLine, out pointPlane, out pointLine);

                _pointRotationStart = pointPlane;

                Vector3d rotationVector = _pointRotationStart - _plane.Origin;

                // The angle is measured within the ring's plane, so it depends on the ring's
                // orientation rather than only the angle between the two vectors.
                _theta = Vector3d.VectorAngle(oldVector, rotationVector, plane);

                // Sums each step angle; only HasPlaneChanged reads this sum.
                _totalTheta += _theta;
            }


            // Shift replaces the measured angle with one snapped to the ortho angle.
            if (ShiftPressed)
            {
                OrthogonalToViewport(activeViewport);
            }

            if (_isDraggingXy || _isDraggingYz || _isDraggingZx)
            {
                if (!ControlPressed)
                {
                    // The counter runs 0 to 3, so a change event fires once every four steps;
                    // OrthogonalToViewport sets it to 3 to fire at once when the snap changes.
                    if (_eventCounter == 3)
                    {
                        ThrowOnChange(this, null);
                        _eventCounter = 0;
                    }
                    else
                    {
                        _eventCounter++;
                    }
                }
                else
                {
                    // With Control held the plane is rotated here, and no change event is raised.
                    Transform trans = GetTransform();
                    _plane.Transform(trans);
                }
            }
        }


        /// <summary>
        /// Applies a typed angle once the number dialog closes with OK; any other result is
        /// ignored.
        /// </summary>
        protected override void GumballDlg_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            if (_gumballDlg.DialogResult != System.Windows.Forms.DialogResult.OK)
                return;

            ThrowOnBeginMove(this, null);


            // The dialog value is read as degrees and stored in radians.
            _theta = RhinoMath.ToRadians(_gumballDlg.Num);

            // The change event is raised only if a dialog axis flag was set; GetTransform clears
            // that flag when it uses it.
            if (_dialogOnX || _dialogOnZ || _dialogOnY)
                ThrowOnChange(this, null);

            ThrowOnEndMove(this, null);
        }
        /// <summary>
        /// Returns the active ring's curve for this viewport and its plane, in XY, ZX, YZ priority;
        /// returns false with null and Plane.Unset when no drag is active.
        /// </summary>
        private bool GetCurveToDrag(RhinoViewport activeViewport, out Curve curve, out Plane plane)
        {
            curve = null;
            plane = Plane.Unset;

            if (_isDraggingXy)
            {
                curve = _curveXy[activeViewport.Id];
                plane = _planeXy;

                return true;
            }
            else if (_isDraggingZx)
            {
                curve = _curveXz[activeViewport.Id];
                plane = _planeZx;
                return true;
            }
            else if (_isDraggingYz)
            {
                curve = _curveYz[activeViewport.Id];
                plane = _planeYz;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Snaps the rotation to a whole multiple of the model ortho angle. It measures the cursor
        /// point against a fixed reference point on the ring, rounds to the nearest step, then puts
        /// the current point at the reference rotated by that step.
        /// </summary>
        private void OrthogonalToViewport(RhinoViewport viewport)
        {
            _pointRotationEnd = new Point3d(_plane.Origin);
            Plane planeComputation;
            if (_isDraggingXy)
            {
                planeComputation = _planeXy;
                // For the XY ring the reference is one arrow length along the ZX plane's normal,
                // which lies in the XY plane.
                _pointRotationEnd.Transform(Transform.Translation(_planeZx.Normal * _arrowLength[viewport.Id]));

            }
            else if (_isDraggingZx)
            {
                planeComputation = _planeZx;
                // For the ZX and YZ rings the reference lies along the Z axis, which both planes
                // contain.
                _pointRotationEnd.Transform(Transform.Translation(_planeXy.Normal * _arrowLength[viewport.Id]));

            }
            else
            {
                planeComputation = _planeYz;
                _pointRotationEnd.Transform(Transform.Translation(_planeXy.Normal * _arrowLength[viewport.Id]));

            }

            Vector3d dragVector = _pointRotationStart - _plane.Origin;
            // Angle from the reference to the cursor point, measured in the ring's plane.
            double theta = Vector3d.VectorAngle(_pointRotationEnd - _plane.Origin, dragVector, planeComputation);

            //theta is angle
            for (; theta > TWO_PI; theta -= TWO_PI) ;

            // Rounds to the nearest step: with an ortho angle of 0.25 and theta 0.7, 0.7 / 0.25
            // truncates to 2, the remainder 0.2 is more than 0.125, so the multiplier becomes 3
            // and the result is 0.75.
            int multiplier = (int)(theta / Rhino.ApplicationSettings.ModelAidSettings.OrthoAngle);

            if (theta % Rhino.ApplicationSettings.ModelAidSettings.OrthoAngle > Rhino.ApplicationSettings.ModelAidSettings.OrthoAngle / 2)
                multiplier++;

            double percise = Rhino.ApplicationSettings.ModelAidSettings.OrthoAngle * multiplier;

            // A full turn is treated as zero.
            if (percise >= TWO_PI)
                percise = 0;


            _theta = percise;

            // An unchanged snap resets the counter so no event fires; a new snap sets it to 3 so
            // Drag raises a change event on this step.
            if (_theta == _oldTheta)
            {
                _eventCounter = 0;
            }
            else
            {
                _oldTheta = percise;
                _eventCounter = 3;
            }

            if (_theta >= TWO_PI)
                _theta = 0;


            // Measurement now starts at the reference point, so GetTransform rotates by the
            // snapped angle from that point.
            _dragStart = new Point3d(_pointRotationEnd);

            _pointRotationStart = new Point3d(_pointRotationEnd);
            // Moves the current point to the snapped position, so the drag feedback shows the
            // snapped angle.
            _pointRotationStart.Transform(Transform.Rotation(_theta, planeComputation.Normal, _plane.Origin));
        }





        #endregion
    }
}
