/*
 * Shows a 2D profile curve's extent along its plane's X and Y axes as two draggable arrow handles
 * and lets the user resize those extents with the mouse. Compute measures the curve's bounding box
 * in its plane and stores half the width as X and the full height as Y. UpdatePoints then places
 * the handle points, arrows and dotted lines from those values. While hovering, NotDragging flags
 * which arrow is under the cursor. A left press fixes a drag line along that axis, Drag slides the
 * handle along it and rewrites X and Y, and releasing the button raises OnChange.
 */
namespace Clay4Rhino.Gumballs
{
    using System;
    using Rhino.Geometry;
    using Rhino.Display;
    public class GumballProfile2D : GumballAxisODrag
    {
        protected const double DIAMETER_TO_RADIUS = 0.5;
        protected const double EXTEND_LINE_TO_COMPARE = 50d;
        protected Point3d _pointX;
        protected Point3d _pointY;
        protected double _doubleX;
        protected double _doubleY;
        protected Curve _curveXy;
        protected bool _isOnX;
        protected bool _isOnY;
        BoundingBox _boundingBox;
        LineCurve _dragLineX;
        LineCurve _dragLineY;
        Line _arrowX;
        Line _arrowY;
        Line _dottedLineX;
        Line _dottedLineY;
        public GumballProfile2D() : base() { }
        public GumballProfile2D(Curve curve) : this()
        {
            // When only a curve is given, the plane comes from the curve itself. A null curve
            // leaves _plane as the base class set it, and Compute then returns false.
            _curveXy = curve;
            if (_curveXy != null)
                _curveXy.TryGetPlane(out _plane);
            Compute();
        }
        public GumballProfile2D(Curve curve, Plane plane) : this()
        {
            _curveXy = curve;
            _plane = plane;
            Compute();
        }
        public event EventHandler OnChange;
        public Double X
        {
            get { return _doubleX; }
            // Only the handle geometry is rebuilt here; the bounding box keeps what the last
            // Compute measured.
            set { _doubleX = value; UpdatePoints(); }
        }
        public Double Y
        {
            get { return _doubleY; }
            set { _doubleY = value; UpdatePoints(); }
        }
        protected override bool Compute()
        {
            if (_curveXy == null)
                return false;
            var profile = _curveXy.DuplicateCurve();
            // Mapping a copy into WorldXY makes the box's X and Y extents line up with the plane's
            // axes, and the caller's curve stays untouched.
            profile.Transform(Transform.PlaneToPlane(this._plane, Plane.WorldXY));
            _boundingBox = profile.GetBoundingBox(true);
            // X is half the width and Y the full height: a profile 10 wide and 4 tall gives X = 5
            // and Y = 4.
            this._doubleX = _boundingBox.Min.DistanceTo(new Point3d(_boundingBox.Max.X, _boundingBox.Min.Y, _boundingBox.Min.Z)) * 0.5;
            this._doubleY = _boundingBox.Min.DistanceTo(new Point3d(_boundingBox.Min.X, _boundingBox.Max.Y, _boundingBox.Min.Z));
            // The box goes back into the plane's frame so the display bounds enclose the curve
            // where it is drawn.
            _boundingBox.Transform(Transform.PlaneToPlane(Plane.WorldXY, this._plane));
            UpdatePoints();
            return true;
        }
        void UpdatePoints()
        {
            var xAxis = this._plane.XAxis;
            bool xUnitized = xAxis.Unitize();
            var yAxis = this._plane.YAxis;
            bool yUnitized = yAxis.Unitize();
            this._pointX = _plane.Origin;
            _pointY = _plane.Origin;
            // Each handle sits at origin + unit axis × value, so with X = 5 the X handle is 5
            // units from the origin along the plane's X axis.
            this._pointX.Transform(Transform.Translation(xAxis * _doubleX));
            this._pointY.Transform(Transform.Translation(yAxis * _doubleY));
            // Each arrow starts at its handle and points along the plane axis. The dotted lines
            // join the origin to each handle.
            _arrowY = new Line(_pointY, _plane.YAxis);
            _arrowX = new Line(_pointX, _plane.XAxis);
            _dottedLineX = new Line(_plane.Origin, _pointX);
            _dottedLineY = new Line(_plane.Origin, _pointY);
        }
        public bool SetValues(Curve curve, Plane plane)
        {
            _curveXy = curve;
            _plane = plane;
            bool computed = Compute();
            return true;
        }
        public override bool IsOn
        {
            // The hover state comes only from the two axis flags, and assignments to IsOn are
            // ignored.
            get
            {
                return (this._isOnX || this._isOnY);
            }
            protected set
            {
            }
        }
        internal override void HandleMouseUp(object sender, Rhino.UI.MouseCallbackEventArgs e)
        {
            if (this.OnChange != null)
            {
                // OnChange fires once per drag, on release, and only if a press actually started a
                // drag.
                if (this._isDraggingBool)
                {
                    this.OnChange(this, null);
                }
            }
            this._isDraggingBool = false;
        }
        internal override void HandleMouseDown(object sender, Rhino.UI.MouseCallbackEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;
            if (this._isOnX)
            {
                // The drag line runs from the origin along the axis to 50 times the current value,
                // which caps how far the handle can go. With X = 5 it is 250 units long, and with
                // a value of 0 it collapses to the origin.
                _dragLineX = new LineCurve(new Line(this._plane.Origin, this._plane.XAxis * this._doubleX * EXTEND_LINE_TO_COMPARE));
            }
            if (this._isOnY)
            {
                _dragLineY = new LineCurve(new Line(this._plane.Origin, this._plane.YAxis * this._doubleY * EXTEND_LINE_TO_COMPARE));
            }
            if (this._isOnX || this._isOnY)
            {
                // Cancelling keeps Rhino from acting on the click while a handle is being grabbed.
                e.Cancel = true;
                this._isDraggingBool = true;
            }
        }
        protected override void NotDragging(RhinoViewport activeViewport)
        {
            // The cursor's pick ray is tested against each arrow using this viewport's sensibility
            // distance, and TestIsOn updates the matching flag by reference.
            TestIsOn(this._frustrumLine.MinimumDistanceTo(this._arrowX) <= this._sensibilityDistance[activeViewport.Id], out this._redraw, ref this._isOnX);
            bool isOnY = TestIsOn(this._frustrumLine.MinimumDistanceTo(this._arrowY) <= this._sensibilityDistance[activeViewport.Id], out this._redraw, ref this._isOnY);
            // This overrides whatever TestIsOn wrote into _redraw, so every hover pass requests a
            // redraw.
            this._redraw = true;
        }
        protected override void Drag(RhinoViewport activeViewport)
        {
            Point3d pointOnCurve;
            Point3d pointOnLine;
            bool found = this._curveXy.ClosestPoints(this._frustrumLine.ToNurbsCurve(), out pointOnCurve, out pointOnLine);
            // If the pick ray yields no point on the profile curve, the handles stay where they
            // are for this event.
            if (pointOnCurve == Point3d.Unset)
                return;
            if (this._isOnX)
            {
                // The handle moves to the point on the drag line nearest the pick ray. Because the
                // line starts at the origin, the value stays between 0 and the line's length. When
                // both flags are set, X wins.
                bool foundX = this._dragLineX.ClosestPoints(this._frustrumLine.ToNurbsCurve(), out this._pointX, out pointOnLine);
                this._arrowX = new Line(this._pointX, this._plane.XAxis);
                this._dottedLineX = new Line(this._plane.Origin, this._pointX);
            }
            else if (this._isOnY)
            {
                this._dragLineY.ClosestPoints(this._frustrumLine.ToNurbsCurve(), out this._pointY, out pointOnLine);
                this._arrowY = new Line(this._pointY, this._plane.YAxis);
                this._dottedLineY = new Line(this._plane.Origin, this._pointY);
            }
            // Both values are recomputed as distances from the origin, so they are never negative.
            this._doubleX = this._plane.Origin.DistanceTo(this._pointX);
            this._doubleY = this._plane.Origin.DistanceTo(this._pointY);
            this._redraw = true;
        }
        protected override void DisplayPipeline_CalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e)
        {
            // Including the handles keeps them from being clipped when they are dragged outside
            // the curve's own box.
            var box = new BoundingBox(this._boundingBox.Min, this._boundingBox.Max);
            box.Union(this._pointX);
            box.Union(this._pointY);
            box.Union(new Point3d(this._plane.XAxis.X + 2, this._plane.XAxis.Y + 2, this._plane.XAxis.Z + 2));
            box.Union(new Point3d(this._plane.XAxis.Y + 2, this._plane.YAxis.Y + 2, this._plane.YAxis.Z + 2));
            if (this._curveXy != null)
                e.IncludeBoundingBox(box);
        }
        protected override void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e)
        {
            // The base overlay draws first, so these lines, points and arrows appear on top of it.
            base.DisplayPipeline_DrawOverlay(sender, e);
            e.Display.DrawDottedLine(this._dottedLineX, this._colours.ColorPoint);
            e.Display.DrawDottedLine(this._dottedLineY, this._colours.ColorPoint);
            e.Display.DrawPoint(this._plane.Origin, this._colours.ColorPoint);
            // A hovered arrow uses the axis colour, and the other uses the dimmer "not over"
            // colour.
            e.Display.DrawArrow(this._arrowY, this._isOnY ? this._colours.ColorY : this._colours.ColorYNotOver);
            e.Display.DrawArrow(this._arrowX, this._isOnX ? this._colours.ColorX : this._colours.ColorXNotOver);
        }
    }
}
