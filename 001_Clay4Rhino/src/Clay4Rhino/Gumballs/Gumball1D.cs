using System;
using System.Collections.Generic;
using Gumballs;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

namespace Clay4Rhino.Gumballs
{
    /// <summary>
    /// Decorates an object axis to change a specified value in one dimension by hand.
    /// </summary>
    public class Gumball1D : Gumball1DAxis
    {
        #region Private Fields

        /// <summary>
        /// Arrow length in screen pixels. It is divided by the world-to-screen scale, so the arrow
        /// keeps the same on-screen size at any zoom. At 2 pixels per unit it is 30 world units
        /// long.
        /// </summary>
        private const int TOOLTIP_WIDTH = 60;

        /// <summary>
        /// Size in pixels passed to DrawSprite for the tooltip background.
        /// </summary>
        private const int TOOLTIP_WIDTH_DIST = 75;

        /// <summary>
        /// Used both as the arrow head size and as the pixel gap between the arrow tip and the
        /// tooltip.
        /// </summary>
        private const int WIDTH_ARROW = 20;
        private readonly Gumball1DMode _mode;
        private Vector3d _vector;
        private double _distance;
        /// <summary>
        /// One arrow line per viewport, stored when the overlay draws. Arrows differ per view
        /// because their length depends on each view's scale. Hover testing and dragging read these
        /// entries.
        /// </summary>
        private Dictionary<Guid, Line> _viewportArrows = new Dictionary<Guid, Line>();
        /// <summary>
        /// Offset captured at mouse-down between the grab point and the tip. It is applied to every
        /// drag step so the tip does not jump to the cursor.
        /// </summary>
        private Transform _translation;

        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Gumball1D"/> class.
        /// </summary>
        /// <param name="plane">The <see cref="Plane"/> of the gumball to set the position and orientation.</param>
        /// <param name="mode">Defines the behavior of the object. It can be <see cref="Gumball1DMode.Length"/>, <see cref="Gumball1DMode.LengthFromMiddle"/> or <see cref="Gumball1DMode.Radius"/>. </param>
        public Gumball1D(Plane plane, Gumball1DMode mode)
        {
            _tooltipBackground = new DisplayBitmap(ImageResources.TOOLTIP_GUMBALL1D);
            _mode = mode;
            // No dialog exists yet, so the dialog check is skipped.
            SetPlane(plane, false);
            Enabled = true;
        }

        #endregion Constructor

        #region Private/Protected Methods

        /// <summary>
        /// Sets the values of the gumball with the given plane.
        /// </summary>
        /// <param name="plane">The <see cref="Plane"/> of the gumball to set the position and orientation.</param>
        protected void SetGumballValues(Plane plane)
        {
            // Both the direction and the value come from the plane normal. Its length becomes the
            // stored distance.
            _vector = plane.Normal;
            _originPoint = plane.Origin;
            _distance = plane.Normal.Length;
        }

        /// <summary>
        /// Release all unmanagent objects used by this <see cref="Gumball1D"/>; held reference.
        /// </summary>
        public override void Dispose()
        {
            // Detaches the handler attached by SwitchDisplayHandler(false), so the pipeline stops
            // calling into this instance.
            DisplayPipeline.PostDrawObjects -= DisplayPipeline_PostDrawObjects;
            base.Dispose();
        }

        /// <summary>
        /// Calculates some basic needed value to execute the other functionalities of the class <see cref="Gumball1D"/>.
        /// </summary>
        protected override bool Compute()
        {
            // The distance is re-derived from the vector so the two never disagree after a change.
            _distance = _vector.Length;
            _originPoint = _plane.Origin;
            _point = _plane.Origin;

            // The tip is origin + _vector. With origin (0,0,0) and vector (0,0,5) the tip is
            // (0,0,5).
            _point.Transform(Transform.Translation(_vector));

            return true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the distance of the gumball. It's measure from the central point of the gumball (and not from the X axis).
        /// </summary>
        public override double Distance
        {
            get
            {
                double distance = _distance;
                // In LengthFromMiddle the stored vector spans only the middle to one end, so the
                // reported value is twice it. A vector of length 5 reports 10.
                if (Mode == Gumball1DMode.LengthFromMiddle) distance *= 2;
                return distance;
            }
            set
            {
                if (value != Distance)
                {
                    double valueTotal = value;

                    // Halved so the vector reaches one end from the middle. A value of 10 stores a
                    // vector of length 5.
                    if (Mode == Gumball1DMode.LengthFromMiddle) valueTotal = valueTotal / 2;

                    Vector3d vector = _vector;
                    vector.Unitize();
                    // Keeps the direction and replaces the magnitude. A negative value reverses
                    // the vector. Zero leaves a vector with no direction to scale later, which is
                    // why the drag and the dialog avoid it.
                    _vector = vector * valueTotal;
                    _distance = valueTotal;
                    // Moves the tip to match the new length.
                    Compute();
                }
            }
        }

        /// <summary>
        /// Mode of the <see cref="Gumball1D"/> object.
        /// </summary>
        private Gumball1DMode Mode
        {
            get { return _mode; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the plane.
        /// </summary>
        /// <param name="plane">The <see cref="Plane"/> of the gumball to set the position and orientation.</param>
        /// <param name="checkDialog">Checks if <see cref="Gumball"/> has to hide the dialog 
        /// <value><c>true</c> if it has to hide the dialog; otherwise, <c>false</c></value>.</param>
        /// <returns></returns>
        public bool SetPlane(Plane plane, bool checkDialog = true)
        {
            // _plane must be assigned before Compute, which reads its origin.
            _plane = plane;
            SetGumballValues(plane);
            Compute();

            if (checkDialog)
            {
                if (_gumballDlg != null)
                {
                    if (_gumballDlg.Visible)
                    {
                        // The dialog is only hidden here, not closed.
                        _gumballDlg.Hide();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the normalized ("unitized") direction of the vector of the <see cref="Gumball1D" /> object.
        /// </summary>
        /// <returns>The direction (normalized) of the gumball in the form of <see cref="Vector3d"/>.</returns>
        public Vector3d DirectionUnitized()
        {
            // Works on a copy so _vector keeps its length.
            Vector3d vector = new Vector3d(_vector);
            vector.Unitize();
            return vector;
        }

        /// <summary>
        /// Adds or removes the drawing of the centrum and the vector of the <see cref="Gumball1D" /> object.
        /// </summary>
        /// <param name="add"><c>true</c> to add it; <c>false</c> to remove it.</param>
        internal void SwitchDisplayHandler(bool add = false)
        {
            // Adding moves drawing to the overlay, which also fills the per-viewport arrows used
            // for hit testing. Each call adds one subscription, so repeated calls with the same
            // argument stack handlers.
            if (add)
            {
                DisplayPipeline.PostDrawObjects -= DisplayPipeline_PostDrawObjects;
                DisplayPipeline.DrawOverlay += DisplayPipeline_DrawOverlay;
            }
            else
            {
                DisplayPipeline.DrawOverlay -= DisplayPipeline_DrawOverlay;
                DisplayPipeline.PostDrawObjects += DisplayPipeline_PostDrawObjects;
            }
        }

        /// <summary>
        /// Initializes the dragging of the Gumball1D.
        /// </summary>
        /// <param name="sender">Object on which the event has been thrown.</param>
        /// <param name="e">Event arguments.</param>
        internal override void HandleMouseDown(object sender, MouseCallbackEventArgs e)
        {
            // Only the left button starts a drag. Other buttons pass through to Rhino.
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            if (_gumballDlg != null) _gumballDlg.Close();

            if (_isOn)
            {
                // Stops Rhino from also treating the click as a selection.
                e.Cancel = true;

                Vector3d vectorVisibled = new Vector3d(_vector);
                vectorVisibled.Unitize();

                // Axis line from the origin, stretched by the view's frustum diagonal so the pick
                // line can be matched anywhere in the view.
                LineCurve lineCurve = new LineCurve(new Line(_originPoint,
                    vectorVisibled * e.View.ActiveViewport.GetFrustumBoundingBox().Diagonal.Length));

                Point3d intersectPoint;
                Point3d intersectFrustrum;
                // The point on the axis nearest the cursor's pick line is where the user grabbed
                // the arrow.
                bool resultIntersect = lineCurve.ClosestPoints(new LineCurve(_frustrumLine), out intersectPoint,
                    out intersectFrustrum);

                var distanceDelta = _point.DistanceTo(intersectPoint);

                Vector3d xDirVis = lineCurve.Line.Direction;
                xDirVis.Unitize();

                // The translation always points back toward the origin. If the tip is at 10 and
                // the grab at 11.5, the offset is -1.5. A cursor later at 14 then puts the tip at
                // 12.5.
                _translation = Transform.Translation(xDirVis * (-distanceDelta));

                _isDraggingBool = true;
            }
        }

        /// <summary>
        /// Ends the dragging of the Gumball1D.
        /// </summary>
        /// <param name="sender">Object on which the event has been thrown.</param>
        /// <param name="e">Event arguments.</param>
        internal override void HandleMouseUp(object sender, MouseCallbackEventArgs e)
        {
            if (_isDraggingBool)
            {
                _isDraggingBool = false;
                double distanceRelease = _point.DistanceTo(_originPoint);
                Distance = (_mode == Gumball1DMode.LengthFromMiddle) ? distanceRelease * 2 : distanceRelease;
                // Listeners get one OnChange per drag, on release, with the mouse arguments.
                RaiseOnChangeEvent(this, e);
            }
        }

        /// <summary>
        /// Performs the action of the Gumball1D object when the user doesn't drag the mouse.
        /// </summary>
        /// <param name="activeViewport">Active viewport on which the user works.</param>
        protected override void NotDragging(RhinoViewport activeViewport)
        {
            // A viewport whose arrow has not been drawn yet leaves the hover state unchanged.
            if (!_viewportArrows.ContainsKey(activeViewport.Id)) return;

            double distance = _viewportArrows[activeViewport.Id].MinimumDistanceTo(_frustrumLine);

            // _isOn gates both mouse-down and the double-click dialog.
            if (distance < _sensibilityDistance[activeViewport.Id])
            {
                _isOn = true;
            }
            else
            {
                _isOn = false;
            }
        }

        /// <summary>
        /// Performs the action of the Gumball1D object witht he user drags the mouse.
        /// </summary>
        /// <param name="activeViewport">Active viewport on which the user works.</param>
        protected override void Drag(RhinoViewport activeViewport)
        {
            // Only the arrow's direction matters; xDir below is unitized. The line is long so the
            // cursor can be projected onto it.
            LineCurve lineCurve =
                new LineCurve(new Line(_originPoint,
                    _viewportArrows[activeViewport.Id].Direction * activeViewport.GetFrustumBoundingBox().Diagonal.Length));


            Point3d intersectPoint;
            Point3d intersectFrustrum;
            bool resultIntersect = lineCurve.ClosestPoints(new LineCurve(_frustrumLine), out intersectPoint,
                out intersectFrustrum);

            // Applies the mouse-down offset so the tip keeps its distance from the grab point.
            intersectPoint.Transform(_translation);

            Vector3d vectorCalc = intersectPoint - _originPoint;
            vectorCalc.Unitize();

            Vector3d xDir = lineCurve.Line.Direction;
            xDir.Unitize();

            Point3d pointInu;


            // Accepts the point only when it lies on the positive side of the origin, where both
            // unit vectors match within tolerance. A point behind the origin gives a difference of
            // length 2 and is rejected.
            if ((vectorCalc - xDir).Length < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                _point = intersectPoint;
            }
            else
            {
                // Avoid adding 0 to the vector.

                pointInu = new Point3d(_originPoint);
                // Pins the tip 0.001 units in front of the origin, so the length never reaches
                // zero or flips sign.
                pointInu.Transform(Transform.Translation(xDir * 0.001));
                _point = pointInu;
            }

            double distanceDelta = _point.DistanceTo(_originPoint);

            // The setter expects the full value and halves it in LengthFromMiddle. A tip 4 from
            // the origin becomes Distance 8, stored as 4.
            Distance = (_mode == Gumball1DMode.LengthFromMiddle) ? distanceDelta * 2 : distanceDelta;

            // Raised on every drag step with null arguments, unlike OnChange on release.
            RaiseOnDraggingEvent(this, null);
        }

        /// <summary>
        /// Creates the dialog <see cref="TypeNumberDlg"/> of the <see cref="Gumball1D"/> object.
        /// </summary>
        protected override void CreateDialog()
        {
            // Opens with the full value, doubled in LengthFromMiddle.
            _gumballDlg = new TypeNumberDlg(Distance, 100d, false);
        }

        /// <summary>
        /// Calculates the bounding box, i.e. the extremes values of the coordinates of the <see cref="Gumball1D" />.
        /// </summary>
        /// <param name="sender">Object on which the event has been thrown.</param>
        /// <param name="e">Event arguments.</param>
        protected override void DisplayPipeline_CalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e)
        {
            // Includes the arrows of every viewport so the pipeline does not clip them.
            foreach (KeyValuePair<Guid, Line> line in _viewportArrows) e.IncludeBoundingBox(line.Value.BoundingBox);
        }

        /// <summary>
        /// Draws overlayed the gumball.
        /// </summary>
        /// <param name="sender">Object on which the event has been thrown.</param>
        /// <param name="e">Event arguments.</param>
        protected override void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e)
        {
            base.DisplayPipeline_DrawOverlay(sender, e);

            Line line = new Line(_originPoint, _point);

            // The line length is the half value in LengthFromMiddle. DrawTooltipBitmap doubles it
            // for that mode.
            if (_isDraggingBool) DrawTooltipBitmap(e, line.Length);

            e.Display.DrawDottedLine(line, _colours.ColorPoint);

            e.Display.DrawPoint(_originPoint, _colours.ColorPoint);
            e.Display.DrawPoint(_point, _colours.ColorPoint);

            double screenScale;
            // Skipped when the scale is unavailable or near zero, since the arrow length divides
            // by it.
            if (e.Viewport.GetWorldToScreenScale(_originPoint, out screenScale) &&
                screenScale > RhinoMath.SqrtEpsilon)
            {
                // draw gizmo
                Vector3d normalPlane = _vector;
                normalPlane.Unitize();

                double length = (TOOLTIP_WIDTH / screenScale);

                var dir = DirectionUnitized();

                // Add the point in the end to vectorize the arrow;

                var lineArrow = new Line(_point, dir * length);

                // Hover testing reads this entry, so a viewport can only be hovered after it has
                // drawn once.
                if (!_viewportArrows.ContainsKey(e.Viewport.Id)) _viewportArrows.Add(e.Viewport.Id, Line.Unset);

                _viewportArrows[e.Viewport.Id] = lineArrow;

                // Highlight colour while the cursor is over the arrow.
                e.Display.DrawArrow(lineArrow, _isOn ? _colours.ColorX : _colours.ColorXNotOver, WIDTH_ARROW, 2);
            }
        }

        /// <summary>
        /// Draws the <see cref="DisplayBitmap"/> that shows the distance of the <see cref="Gumball1D" /> object.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        /// <param name="distance">Distance to draw to the right of the sprite.</param>
        private void DrawTooltipBitmap(DrawEventArgs e, double distance)
        {
            Point2d originPoint2d = e.Viewport.WorldToClient(_originPoint);
            Point2d point2d = e.Viewport.WorldToClient(_point);
            Vector2d diff = point2d - originPoint2d;

            // Client Y grows downward. The tooltip goes WIDTH_ARROW pixels from the tip toward the
            // origin's side, away from the arrow.
            Point2d drawTooltipPoint = diff.Y > 0 ? new Point2d(point2d.X, point2d.Y - WIDTH_ARROW) : new Point2d(point2d.X, point2d.Y + WIDTH_ARROW);

            e.Display.DrawSprite(_tooltipBackground, drawTooltipPoint, TOOLTIP_WIDTH_DIST);

            var textToPrint = "";

            switch (_mode)
            {
                case Gumball1DMode.Radius:
                    textToPrint = string.Format(StringTable.GetString(8585), distance);
                    break;
                case Gumball1DMode.Length:
                    textToPrint = string.Format(StringTable.GetString(8606), distance);
                    break;
                case Gumball1DMode.LengthFromMiddle:
                    textToPrint = string.Format(StringTable.GetString(8606), distance * 2);
                    break;
                default:
                    // An unknown mode draws the background without text.
                    return;
            }

            e.Display.Draw2dText(textToPrint, _colours.ColorText, drawTooltipPoint, true, 12);
        }

        #endregion

        /// <summary>
        /// Enum to define the behavior of a <see cref="Gumball1D"/> object.
        /// </summary>
        public enum Gumball1DMode
        {
            /// <summary>
            /// Defines a <see cref="Gumball1D"/> object with the length of its vector as its value.
            /// </summary>
            Length,

            /// <summary>
            /// Defines a <see cref="Gumball1D"/> object with the length of its vector as its value, 
            /// but the vector is measured from its central point to both ends.
            /// </summary>
            LengthFromMiddle,

            /// <summary>
            /// Defines a <see cref="Gumball1D"/> object with half of length of its vector as its value.
            /// </summary>
            Radius
        }
    }
}
