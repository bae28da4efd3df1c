/*
 * Drives a rotation handle drawn as a circle of a given radius in a plane, and turns dragging
 * along that circle into a rotation about the plane's normal at its origin. On each draw, Compute
 * rebuilds the circle and stores it as a NURBS curve per viewport. NotDragging and HandleMouseDown
 * test the cursor's pick ray against that curve. A press records a start point on the circle, and
 * Drag measures the angle from it to the current point, raising change events every fourth move or
 * snapping to the ortho angle while Shift is held. GetTransform turns the angle into a rotation
 * and moves the start point forward, so successive calls return incremental rotations. A
 * double-click opens a numeric dialog in degrees instead.
 */
namespace Gumballs
{
    using Clay4Rhino.Gumballs;
    using System;
    using Rhino;
    using Rhino.Geometry;
    using Rhino.Display;
    using Rhino.UI;
    using System.Windows.Forms;
    using System.Drawing;
    class RotationGumball2 : Gumball3D
    {
        protected Point3d DragPoint;
        Circle _circle;
        double _snapAngle;
        double _angle;
        Arc _arc;
        Point3d _currentPoint;
        Point3d _startPoint;
        double _radius;
        public RotationGumball2(Plane plane, double radius) : base(plane)
        {
            this._radius = radius;
            this._rotationDlg = true;
            // The gumball draws in the overlay by default. SetOverlayMode can move it to the
            // post-draw-objects pass, and Dispose detaches both handlers.
            DisplayPipeline.DrawOverlay += DisplayPipeline_DrawOverlay;
        }
        public override bool IsOn
        {
            get { return this._isOnXy; }
            // Assignments are ignored; the hover state comes from _isOnXy.
            protected set
            {
            }
        }
        protected override bool OnGumball
        {
            // Counting an active drag as "on" keeps the drag alive when the cursor leaves the
            // circle.
            get { return ((base.OnGumball) || (this.IsDragging)); }
        }
        internal double Radius
        {
            get { return this._radius; }
            set { this._radius = value; }
        }
        internal Plane GumballPlane
        {
            set { this._plane = value; }
        }
        public override void Dispose()
        {
            DisplayPipeline.DrawOverlay -= DisplayPipeline_DrawOverlay;
            DisplayPipeline.PostDrawObjects -= DisplayPipeline_PostDrawObjects;
            base.Dispose();
        }
        public override Transform GetTransform()
        {
            if ((this._isDraggingXy) || (this._dialogOnX))
            {
                // Moving the reference point to the current point makes the next Drag measure only
                // the rotation since this transform. The dialog flag is cleared so a typed angle
                // applies once.
                this.DragPoint = this._currentPoint;
                this._dialogOnX = false;
                return Transform.Rotation(this._angle, this._planeXy.Normal, _plane.Origin);
            }
            else
            {
                // Unset tells the caller there is no rotation to apply.
                return Transform.Unset;
            }
        }
        internal void SetOverlayMode(bool overlay = false)
        {
            if (overlay)
            {
                // Removing before adding means the handler is subscribed exactly once however
                // often this is called, and only one of the two draw passes stays attached.
                DisplayPipeline.DrawOverlay -= DisplayPipeline_DrawOverlay;
                DisplayPipeline.DrawOverlay += DisplayPipeline_DrawOverlay;
                DisplayPipeline.PostDrawObjects -= DisplayPipeline_PostDrawObjects;
            }
            else
            {
                DisplayPipeline.DrawOverlay -= DisplayPipeline_DrawOverlay;
                DisplayPipeline.PostDrawObjects -= DisplayPipeline_PostDrawObjects;
                DisplayPipeline.PostDrawObjects += DisplayPipeline_PostDrawObjects;
            }
        }
        internal override void HandleMouseDown(object sender, MouseCallbackEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            if (this._gumballDlg != null)
                this._gumballDlg.Close();
            if (this.OnGumball)
            {
                // BeginMove is raised whenever the press lands on the gumball, even before it is
                // known to hit the circle.
                this.ThrowOnBeginMove(this, null);
                var viewportPoint = e.ViewportPoint;
                Line frustumLine;
                bool hasFrustumLine = e.View.ActiveViewport.GetFrustumLine(viewportPoint.X, viewportPoint.Y, out frustumLine);
                var frustumCurve = new LineCurve(frustumLine);
                this._isDraggingXy = false;
                if (this._isOnXy)
                {
                    this._isDraggingXy = true;
                    Point3d pointOnLine;
                    // The start point is the circle point nearest the pick ray. It seeds both the
                    // reference (DragPoint) and the current point, so the angle starts at zero.
                    bool hasClosestPoints = this._curveXy[e.View.ActiveViewport.Id].ClosestPoints(frustumCurve, out this._startPoint, out pointOnLine);
                    Point3d projectedPoint = new Point3d(this._startPoint);
                    projectedPoint.Transform(Transform.PlanarProjection(this._planeXy));
                    this.DragPoint = this._startPoint;
                    this._currentPoint = this._startPoint;
                    e.Cancel = true;
                }
                // The counter is reset so the first change event comes after four drag moves.
                this._eventCounter = 0;
            }
        }
        internal override void OnMouseDoubleClick(object sender, MouseCallbackEventArgs e)
        {
            if (this._gumballDlg != null)
                this._gumballDlg.Close();
            if (this._isOnXy)
            {
                // The dialog accepts 0 to 360 degrees, matching the conversion in
                // GumballDlg_FormClosed.
                this._gumballDlg = new TypeNumberDlg(0, 360, true);
                this.ShowDlg(e);
            }
        }
        internal double GetNormalizedAngle()
        {
            // The angle is wrapped into [-π, π] and then negated. For example, 4 rad becomes 4 −
            // 2π ≈ −2.28, and 2.28 is returned.
            if (this._angle > Math.PI)
                while (this._angle > Math.PI)
                    this._angle -= TWO_PI;
            if (this._angle < -Math.PI)
                while (this._angle < -Math.PI)
                    this._angle += TWO_PI;
            return -this._angle;
        }
        protected override void DisplayPipeline_PostDrawObjects(object sender, DrawEventArgs e)
        {
            DrawGumball(sender, e);
        }
        protected override void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e)
        {
            DrawGumball(sender, e);
        }
        protected override bool Compute(RhinoViewport activeViewport)
        {
            // The rotation plane always follows the gumball plane, so setting GumballPlane or
            // Radius shows up on the next draw.
            this._planeXy = this._plane;
            this._circle = new Circle(this._planeXy, this._radius);
            Interval interval = new Interval(0.0, TWO_PI);
            this._arc = new Arc(this._circle, interval);
            // Each viewport gets its own entry, and the curve is replaced on every call.
            if (!this._curveXy.ContainsKey(activeViewport.Id))
            {
                _curveXy.Add(activeViewport.Id, null);
            }
            this._curveXy[activeViewport.Id] = this._arc.ToNurbsCurve();
            return true;
        }
        protected override void NotDragging(RhinoViewport activeViewport)
        {
            var frustumCurve = new LineCurve(_frustrumLine);
            double maxDistance = Int32.MaxValue;
            if (this._curveXy == null)
            {
                return;
            }
            this._isOnXy = false;
            Point3d pointOnCurve, pointOnLine;
            if (this._curveXy[activeViewport.Id].ClosestPoints(frustumCurve, out pointOnCurve, out pointOnLine))
            {
                double distance = pointOnCurve.DistanceTo(pointOnLine);
                // The cursor hovers the ring when the pick ray passes within this viewport's
                // sensibility distance of the circle. Hovering the ring also clears the YZ flag.
                if (distance < this._sensibilityDistance[activeViewport.Id] && distance < maxDistance)
                {
                    this._isOnYz = false;
                    this._isOnXy = true;
                }
            }
        }
        protected override void Drag(RhinoViewport activeViewport)
        {
            var frustumCurve = new LineCurve(this._frustrumLine);
            Vector3d startVector = this.DragPoint - this._plane.Origin;
            if (this._isDraggingXy)
            {
                Point3d pointOnLine;
                bool found = this._curveXy[activeViewport.Id].ClosestPoints(frustumCurve, out this._currentPoint, out pointOnLine);
                Vector3d currentVector = this._currentPoint - this._plane.Origin;
                // The angle is measured in the rotation plane from the start vector to the vector
                // toward the ring point nearest the pick ray.
                this._angle = Vector3d.VectorAngle(startVector, currentVector, this._planeXy);
                // A change event is raised on every fourth drag move, as the counter counts 0, 1,
                // 2, 3 and then resets. While Shift is held these events are suppressed, and the
                // snap below raises its own.
                if (this._eventCounter == 3 && !this.ShiftPressed)
                {
                    this.ThrowOnChange(this, null);
                    this._eventCounter = 0;
                }
                else
                {
                    this._eventCounter++;
                }
            }
            if (this.ShiftPressed)
            {
                // Snapping resets the counter, so throttled events start over when Shift is
                // released.
                _eventCounter = 0;
                this.SnapToOrthoAngle();
            }
        }
        protected override void GumballDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (this._gumballDlg.DialogResult != DialogResult.OK)
                return;
            this.ThrowOnBeginMove(this, null);
            // The typed value is in degrees, so 90 becomes π/2, and the begin, change and end
            // events wrap it as one move.
            this._angle = RhinoMath.ToRadians(this._gumballDlg.Num);
            this.ThrowOnChange(this, null);
            this.ThrowOnEndMove(this, null);
        }
        void DrawGumball(object sender, DrawEventArgs e)
        {
            base.DisplayPipeline_DrawOverlay(sender, e);
            // The geometry is recomputed for each viewport on every frame before drawing.
            bool computed = this.Compute(e.Viewport);
            if (!this.IsDragging)
            {
                // When idle only the ring is drawn: the hover colour under the cursor, coral
                // otherwise.
                e.Display.DrawArc(this._arc, this._isOnXy ? _colours.ColorOver : Color.Coral, 2);
                return;
            }
            if (this._isDraggingXy)
            {
                this._curveXy[e.Viewport.Id] = new Arc(this._circle, new Interval(RhinoMath.ToRadians(0), RhinoMath.ToRadians(360.0))).ToNurbsCurve();
                // During a drag, the arrow to the Z point, the full circle and two radii are
                // drawn. The radii run to the start and current points, projected onto the circle.
                e.Display.DrawArrow(new Line(_plane.Origin, this._pointZ[e.Viewport.Id]), Color.Coral, 20.0, 2.0);
                e.Display.DrawCircle(this._circle, Color.Coral, 3);
                e.Display.DrawLine(new Line(_plane.Origin, this._circle.ClosestPoint(this._startPoint)), Color.Coral, 1);
                e.Display.DrawLine(new Line(_plane.Origin, this._circle.ClosestPoint(this._currentPoint)), Color.Coral, 1);
                e.Display.DrawPoint(this._circle.ClosestPoint(this._startPoint), Color.Coral);
                e.Display.DrawPoint(this._circle.ClosestPoint(this._currentPoint), Color.Coral);
            }
        }
        void SnapToOrthoAngle()
        {
            Vector3d currentVector = this._currentPoint - this._plane.Origin;
            Vector3d startVector = this.DragPoint - this._plane.Origin;
            Plane plane = this._planeXy;
            this._snapAngle = Vector3d.VectorAngle(startVector, currentVector, plane);
            // The angle is rounded to the nearest multiple of OrthoAngle. With an OrthoAngle of
            // 0.785 and an angle of 1.0 there is 1 step with remainder 0.215, which is below half,
            // giving 0.785. An angle of 1.3 has remainder 0.515, which rounds up to 2 steps, or
            // 1.571.
            int steps = (int)(this._snapAngle / Rhino.ApplicationSettings.ModelAidSettings.OrthoAngle);
            if ((this._snapAngle % Rhino.ApplicationSettings.ModelAidSettings.OrthoAngle > Rhino.ApplicationSettings.ModelAidSettings.OrthoAngle / 2.0))
                steps++;
            double snappedAngle = Rhino.ApplicationSettings.ModelAidSettings.OrthoAngle * steps;
            // A snap to zero leaves the previous angle in place and raises no change event.
            if (snappedAngle != 0)
            {
                this._angle = snappedAngle;
                this.ThrowOnChange(this, null);
            }
        }
    }
}
