/*
 * A gumball for a plane that draws three axis arrows and moves the plane origin along an axis or
 * across one of the base class's drag planes, following the cursor's pick ray. _basePlaneDrag
 * holds a reference plane, so GetTransform and GetAxisDistance report the movement made since that
 * reference was last reset. HandleMouseDown records what was grabbed and how far the grab point
 * lies from the origin. Drag projects each new cursor ray onto the chosen axis or plane and passes
 * the point to OnBeginMoveChangeExtrude, which moves the origin and raises change events.
 * NotDragging sets the hover flags that DisplayPipeline_DrawOverlay uses to colour the axes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Clay4Rhino.Gumballs;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

namespace Gumballs
{
    internal class PlaneGumball2 : PlanarArrowGumball
    {
        #region members

        /// <summary>
        /// Tip of the arrow, which Compute rebuilds from the plane origin and the arrow length
        /// stored for the viewport.
        /// </summary>
        private Point3d _point;
        /// <summary>
        /// Distance from the origin to the grab point on the axis curve, measured at mouse down;
        /// Drag shifts the projected point back by this amount along the axis so the origin does
        /// not jump to the cursor.
        /// </summary>
        private double _dragPlaneDistance;
        /// <summary>
        /// Reference plane for GetTransform. It is reset on commit, on SetPlane, on silent
        /// SetOrigin and after each applied move step.
        /// </summary>
        private Plane _basePlaneDrag;
        /// <summary>
        /// Offset filled by BeginDragging at mouse down and subtracted from the plane hit point in
        /// Drag; it is Unset until then.
        /// </summary>
        private Vector3d _base = Vector3d.Unset;

        #endregion

        #region public

        /// <summary>
        /// Constructor
        /// </summary>
        public PlaneGumball2(Plane plane) : base(plane)
        {
            // Reference equals the start plane, so GetTransform starts as identity.
            _basePlaneDrag = plane;
            ArrowDirection = plane.Normal;
            BuildArrowMesh();
        }

        /// <summary>
        /// If mouse is up and moved, compute the current points to show in the display pipeline in a dictionary for every RhinoView 
        /// </summary>
        protected override bool Compute(RhinoViewport viewport)
        {
            //Recompute Points
            _point = _plane.Origin;
            // For example, origin (0,0,0), direction (0,0,1) and a viewport arrow length of 5 give
            // (0,0,5).
            _point.Transform(Transform.Translation(ArrowDirection * _arrowLength[viewport.Id]));
            return true;
        }

        /// <summary>
        /// Indicate if the gumball is in dragging mode (the left mouse button is down)
        /// </summary>
        public override bool IsDragging
        {
            get
            {
                // A drag on the normal arrow counts as dragging even when the base class reports
                // none.
                if (_isDraggingNormal)
                    return true;
                return base.IsDragging;
            }
        }

        /// <summary>
        /// Hover detection: measures how far the cursor's pick ray is from each axis line, takes
        /// the nearest, and marks it as hovered if it lies within this viewport's sensitivity
        /// distance.
        /// </summary>
        protected override void NotDragging(RhinoViewport activeViewport)
        {
            //declare vars
            double distLineX, distLineY, distLineZ, distLineOrigin, distMin;
            LineCurve lineX, lineY, lineZ, lineOrigin;

            //intersecting frustrum
            if (!IsRayClearOfPlanes(activeViewport, _frustrumLine.From, _frustrumLine.UnitTangent))
                return;

            //get our 4 first line triad
            if (!TryBuildAxisLines(activeViewport, out lineX, out lineY, out lineZ, out lineOrigin))
                return;

            //calculating distance between cursor and each axes
            distLineX = lineX.Line.MinimumDistanceTo(_frustrumLine);
            // Each distance is measured between an axis line and the pick ray (_frustrumLine).
            distLineY = lineY.Line.MinimumDistanceTo(_frustrumLine);
            distLineZ = lineZ.Line.MinimumDistanceTo(_frustrumLine);
            distLineOrigin = lineOrigin.Line.MinimumDistanceTo(_frustrumLine);

            //by comparing value, let us know the min
            var minLine = PickNearestCandidate(distLineX, distLineY, distLineZ, distLineOrigin, out distMin);

            //reset our status, let us do this before the min condition
            //if we dont they will not be false
            _isOnX = _isOnY = _isOnZ = _isOnOrigin = _isOnXy = _isOnYz = _isOnZx = false;

            // With no sensitivity value for this viewport, every flag stays false.
            if (!_sensibilityDistance.ContainsKey(activeViewport.Id))
                return;

            //then determine is close enough
            if (distMin <= _sensibilityDistance[activeViewport.Id])
            {
                // A nearest origin line within reach still asks for a redraw, even though it sets
                // no flag.
                _redraw = true;
                switch (minLine)
                {
                    case AxisCandidate.FirstCandidate:
                        _isOnX = true;
                        break;
                    case AxisCandidate.SecondCandidate:
                        _isOnY = true;
                        break;
                    case AxisCandidate.ThirdCandidate:
                        _isOnZ = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the new origin from the pick ray. In plane mode it intersects the ray with the
        /// chosen drag plane. In axis mode it takes the point of a long axis line nearest the ray.
        /// </summary>
        protected override void Drag(RhinoViewport activeViewport)
        {
            //DragPlane
            Vector3d drag;

            Point3d curPoint;

            if (_isDraggingPlane)
            {
                double t;
                bool intersected;
                if (_isDraggingXy)
                    intersected = Intersection.LinePlane(_frustrumLine, _planeXy, out t);
                else if (_isDraggingYz)
                    intersected = Intersection.LinePlane(_frustrumLine, _planeYz, out t);
                else if (_isDraggingZx)
                    intersected = Intersection.LinePlane(_frustrumLine, _planeZx, out t);
                else
                    return;

                if (!intersected)
                    return;

                curPoint = _frustrumLine.PointAt(t);
                // Removing the mouse-down offset keeps the grabbed spot under the cursor rather
                // than the origin.
                curPoint.Transform(Transform.Translation(-_base));
            }
            else
            {
                if (_isDraggingX)
                    drag = _plane.XAxis;
                else if (_isDraggingY)
                    drag = _plane.YAxis;
                else if (_isDraggingZ)
                    drag = _plane.ZAxis;
                else
                    return;

                var pt0 = _plane.Origin;
                var pt1 = _plane.Origin;

                //create a dragline from the gumball origin
                Point3d pt2;
                // The extent comes from the active view of the active document, not from the
                // viewport passed in.
                var bbox = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetFrustumBoundingBox();
                var maxDim = bbox.Diagonal.Length;

                // With a frustum diagonal of 100, the line runs from origin − 100·axis to origin +
                // 100·axis, long enough to hold the point nearest the ray.
                pt0.Transform(Transform.Translation(-drag * maxDim));
                pt1.Transform(Transform.Translation(drag * maxDim));

                new LineCurve(pt0, pt1).ClosestPoints(new LineCurve(_frustrumLine), out curPoint, out pt2);
                curPoint.Transform(Transform.Translation(drag * -_dragPlaneDistance));
            }

            // Displacement from the reference origin, not from the previous drag step.
            _vector = curPoint - _basePlaneDrag.Origin;

            // Without Ctrl the move goes through the event path. With Ctrl the reference is first
            // set to the current plane, so GetTransform afterwards gives only this step's move.
            if (!ControlPressed)
                OnBeginMoveChangeExtrude(curPoint);
            else
            {
                _basePlaneDrag = _plane;
                SetOrigin(curPoint, true);
            }
        }

        internal override void HandleMouseDown(object s, Rhino.UI.MouseCallbackEventArgs e)
        {
            if (!OnGumball)
                return;
            if (e.Button != MouseButtons.Left)
                return;

            // Cleared first, so it ends true only if BeginDragging sets it.
            _isDraggingPlane = false;
            Curve cv;
            Point3d p;
            //check what we are draggin, plane or normal
            BeginDragging(e, out cv, out _base, out p);

            System.Drawing.Point pp = e.ViewportPoint;
            Line line;

            var success = e.View.ActiveViewport.GetFrustumLine(pp.X, (double)pp.Y, out line);

            if (!_isDraggingPlane)
            {
                Point3d pt0, pt1;
                // Point on the grabbed curve nearest the cursor ray; its distance from the origin
                // becomes the axis offset that Drag uses.
                cv.ToNurbsCurve().ClosestPoints(new LineCurve(line), out pt0, out pt1);
                _dragPlaneDistance = _plane.Origin.DistanceTo(pt0);
            }
            else
                _basePlaneDrag = _plane;

            // Makes the next OnBeginMoveChangeExtrude raise the begin-move event once.
            _isFirstMovement = true;
        }

        public override Transform GetTransform()
        {
            return Transform.PlaneToPlane(_basePlaneDrag, _plane);
        }

        internal override void SetOrigin(Point3d point, bool raiseEvent = true)
        {
            base.SetOrigin(point, raiseEvent);
            // A silent origin change also moves the reference, so no pending transform is left.
            if (!raiseEvent)
                _basePlaneDrag = new Plane(_plane);
        }

        /// <summary>
        /// Return the distance between from the origin of the plane to what we have moved
        /// so we know if we have to go forward (X.X>0) or backward (X.X<0) on the current normal (X).
        /// </summary>
        /// <param name="dragAxes"></param>
        /// <param name="vector"></param>
        /// <returns></returns>
        public double GetAxisDistance(AxisGumball.DragMode dragAxes, out Vector3d vector)
        {
            // Returns the full length of the displacement, signed by its dot product with the
            // chosen reference axis. For example, an X axis of (1,0,0) and a vector of (-3,4,0)
            // give a dot product of -3 and a result of -5. Any other mode keeps the sign at 1.
            vector = _plane.Origin - _basePlaneDrag.Origin;
            double sign = 1;
            switch (dragAxes)
            {
                case AxisGumball.DragMode.X:
                    sign = _basePlaneDrag.XAxis.X * vector.X + _basePlaneDrag.XAxis.Y * vector.Y + _basePlaneDrag.XAxis.Z * vector.Z;
                    break;
                case AxisGumball.DragMode.Y:
                    sign = _basePlaneDrag.YAxis.X * vector.X + _basePlaneDrag.YAxis.Y * vector.Y + _basePlaneDrag.YAxis.Z * vector.Z;
                    break;
                case AxisGumball.DragMode.Z:
                    sign = _basePlaneDrag.ZAxis.X * vector.X + _basePlaneDrag.ZAxis.Y * vector.Y + _basePlaneDrag.ZAxis.Z * vector.Z;
                    break;
            }

            if (sign > 0)
                return vector.Length;

            return -vector.Length;
        }

        public void CommitPlane()
        {
            // Accepts the current plane as the new zero-transform state.
            _basePlaneDrag = _plane;
        }
        /// <summary>
        /// offsets gumball origin by vector offset along direction axis
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="offsetLength"></param>
        /// <param name="offsetAxes"></param>
        public Transform GetAxisTransform(Vector3d vector, double offsetLength, AxisGumball.DragMode offsetAxes)
        {
            // Unit axis scaled by offsetLength; an axis of (0,2,0) with a length of 3 gives
            // (0,3,0). Other modes use vector unchanged. The reference is not updated, so repeated
            // calls add up in the returned transform.
            Vector3d offset;
            switch (offsetAxes)
            {
                case AxisGumball.DragMode.X:
                    offset = _plane.XAxis;
                    offset.Unitize();
                    offset.X = offset.X * offsetLength;
                    offset.Y = offset.Y * offsetLength;
                    offset.Z = offset.Z * offsetLength;
                    break;
                case AxisGumball.DragMode.Y:
                    offset = _plane.YAxis;
                    offset.Unitize();
                    offset.X = offset.X * offsetLength;
                    offset.Y = offset.Y * offsetLength;
                    offset.Z = offset.Z * offsetLength;
                    break;
                case AxisGumball.DragMode.Z:
                    offset = _plane.ZAxis;
                    offset.Unitize();
                    offset.X = offset.X * offsetLength;
                    offset.Y = offset.Y * offsetLength;
                    offset.Z = offset.Z * offsetLength;
                    break;
                default:
                    offset = vector;
                    break;
            }
            _plane.Transform(Transform.Translation(offset));

            return Transform.PlaneToPlane(_basePlaneDrag, _plane);
        }

        protected override void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e)
        {
            base.DisplayPipeline_DrawOverlay(sender, e);

            // Refreshes the arrow tip for this viewport before drawing.
            var compute = Compute(e.Viewport);
            DrawScaledGumball(ref e);

            // Axis endpoints come from collections indexed by viewport id.
            var xAxeLine = new Line(_plane.Origin, _pointX[e.Viewport.Id]);
            var yAxeLine = new Line(_plane.Origin, _pointY[e.Viewport.Id]);
            var zAxeLine = new Line(_plane.Origin, _pointZ[e.Viewport.Id]);

            //DRAW gumball
            e.Display.DrawLine(xAxeLine, _isOnX ? _colours.ColorOver : _colours.ColorX, 3);
            // A hovered axis is drawn in the hover colour instead of its own.
            e.Display.DrawArrow(xAxeLine, _isOnX ? _colours.ColorOver : _colours.ColorX, 20, 1);
            e.Display.DrawLine(yAxeLine, _isOnY ? _colours.ColorOver : _colours.ColorY, 3);
            e.Display.DrawArrow(yAxeLine, _isOnY ? _colours.ColorOver : _colours.ColorY, 20, 1);
            e.Display.DrawLine(zAxeLine, _isOnZ ? _colours.ColorOver : _colours.ColorZ, 3);
            e.Display.DrawArrow(zAxeLine, _isOnZ ? _colours.ColorOver : _colours.ColorZ, 20, 1);
        }

        protected override void GumballDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
                        // Nothing happens unless the dialog closed with OK and |Num| exceeds the
                        // model absolute tolerance; with a tolerance of 0.001, an entry of 0.0005
                        // is ignored.
                        if (_gumballDlg.DialogResult != DialogResult.OK ||
                                Math.Abs(_gumballDlg.Num) <= RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                                return;

                        // Begin-move is raised here and end-move always follows, even when no
                        // dialog axis flag is set.
                        ThrowOnBeginMove(this, null);

                        //calculate new origin
                        var newOrigin = new Point3d(_plane.Origin);

                        // The first flag that is set decides the direction of the move.
                        if (_dialogOnX)
                                newOrigin.Transform(Transform.Translation(_plane.XAxis * _gumballDlg.Num));
                        else if (_dialogOnY)
                                newOrigin.Transform(Transform.Translation(_plane.YAxis * _gumballDlg.Num));
                        else if (_dialogOnZ)
                                newOrigin.Transform(Transform.Translation(_plane.ZAxis * _gumballDlg.Num));
                        else if (_dialogOnNormal)
                                newOrigin.Transform(Transform.Translation(ArrowDirection * _gumballDlg.Num));

                        if (_dialogOnX || _dialogOnNormal || _dialogOnY || _dialogOnZ)
                        {
                                //set new origin
                                _plane.Origin = new Point3d(newOrigin);

                                ThrowOnChange(this, null);
                                // The reference is reset after the change event, so listeners that
                                // call GetTransform during that event see the full move.
                                _basePlaneDrag = _plane;
                        }
                        ThrowOnEndMove(this, null);
        }

        #endregion

        /// <summary>
        /// Moves the origin and reports the change, raising begin-move only on the first call after
        /// mouse down.
        /// </summary>
        private void OnBeginMoveChangeExtrude(Point3d newLocation)
        {
            if (_isFirstMovement)
            {
                ThrowOnBeginMove(this, null);
                _isFirstMovement = false;
            }

            SetOrigin(newLocation, true);
            
            var tempLocation = _basePlaneDrag.Origin;
            
            // Moves of 0.01 or less raise no event and keep the old reference, so small steps add
            // up: three steps of 0.004 stay silent until the third gives 0.012.
            if(tempLocation.DistanceTo(_plane.Origin) > 0.01)
            {
                // This is an exact comparison, so the extrude event fires only when Alt alone is
                // held.
                if (Control.ModifierKeys == Keys.Alt)
                {
                    ThrowOnChangeExtrude(this, null);
                }
                else
                {
                    ThrowOnChange(this, null);
                }
                _basePlaneDrag = _plane;
            }
        }

        public void RefreshNormal()
        {
            // Realigns the arrow with the current plane normal, for example after the plane has
            // rotated.
            ArrowDirection = _plane.Normal;
        }

        internal override void OnMouseDoubleClick(object s, Rhino.UI.MouseCallbackEventArgs e)
        {
            // Closes any earlier dialog before a new one is created for the base handler.
            if(_gumballDlg != null)
                _gumballDlg.Close();
            _gumballDlg = new TypeNumberDlg(1, 1000, true);
            base.OnMouseDoubleClick(s, e);
        }

        public override bool SetPlane(Plane plane)
        {
            // The reference becomes the given plane whatever the base call returns.
            _basePlaneDrag = plane;
            return base.SetPlane(plane);
        }
    }
}
