using System;
using System.Collections.Generic;
using Gumballs;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.UI;

namespace Clay4Rhino.Gumballs
{
    /// <summary>
    /// Decorates an object axis to change a specified value in one dimension by hand.
    /// </summary>
    public class Gumball1D2way : Gumball1DAxis
    {
        #region Private Fields

        private const int TOOLTIP_WIDTH_DIST = 60;
        /// <summary>
        /// Reference point where the distance is zero. It is only set in the constructor.
        /// </summary>
        private Point3d _basePoint;
        private Dictionary<Guid, Line> _viewportArrows = new Dictionary<Guid, Line>();

        private Vector3d _vectorDrawn;
        private Point3d _pointVisibled;
        private Vector3d _vectorVisibled;
        private Point3d _pointUnvisibled;
        private double _distance;
        private Point3d _drawnPoint;
        /// <summary>
        /// Backing field for the `new` OnDragging event. Subscribers reached through a
        /// Gumball1DAxis reference use the base event instead, which this class never raises.
        /// </summary>
        private EventHandler _ongoingDragging;

        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Gumball1D2way"/> class.
        /// </summary>
        /// <param name="origin">The origin <see cref="Point3d"/> of the gumball , i.e. the base point on which it refers to.</param>
        /// <param name="positiveDirection">The <see cref="Vector3d"/> that defines the positive direction of the <see cref="Gumball1D2way"/> object.</param>
        public Gumball1D2way(Point3d origin, Vector3d positiveDirection)
        {
            _originPoint = origin;
            _vectorVisibled = positiveDirection;
            // Unit positive direction. A zero vector stays zero.
            _vectorVisibled.Unitize();

            _basePoint = origin;

            // Gizmo scale reads _plane.Origin, so this plane starts at the base point. Mouse-down
            // replaces it.
            _plane = Plane.WorldXY;
            _plane.Origin = origin;

            _tooltipBackground = new DisplayBitmap(ImageResources.TOOLTIP_GUMBALL1D);
        }

        #endregion Constructor

        /// <summary>
        /// Event on which user drops the <see cref="Gumball1D2way"/> object.
        /// </summary>
        public new event EventHandler OnDragging
        {
            add { _ongoingDragging += value; }
            remove { _ongoingDragging -= value; }
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the distance of the gumball.
        /// </summary>
        public override double Distance
        {
            get { return _distance; }
            set
            {
                _distance = value;
                // Places the handle at base + direction × value. With direction (0,0,1), base at
                // the world origin and value -3, the handle is at (0,0,-3). No events are raised.
                _pointUnvisibled = new Point3d(_basePoint);
                _pointUnvisibled.Transform(Transform.Translation(_vectorVisibled * value));

                _pointVisibled = _pointUnvisibled;

                _originPoint = _pointUnvisibled;
            }
        }

        #endregion Public Properties

        #region Private/Protected Methods

        /// <summary>
        /// Initializes the dragging of the <see cref="Gumball1D2way"/> object.
        /// </summary>
        /// <param name="sender">Object on which the event has been thrown.</param>
        /// <param name="e">Event arguments.</param>
        internal override void HandleMouseDown(object sender, MouseCallbackEventArgs e)
        {
            if (_isOn)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    _pointVisibled = new Point3d(_originPoint);
                    // Plane through the base point facing along the pick line. Intersecting the
                    // cursor ray with it gives a stable 3D point while dragging.
                    _plane = new Plane(_basePoint, _frustrumLine.Direction);

                    //Cancel click event from rhino
                    e.Cancel = true;

                    _isDraggingBool = true;

                    double paramProject;

                    var result = Intersection.LinePlane(_frustrumLine, _plane, out paramProject);

                    Point3d pFF = _frustrumLine.PointAt(paramProject);

                    // Reference point on the unbounded arrow line. Drag steps are measured from
                    // it.
                    _drawnPoint = _viewportArrows[e.View.ActiveViewport.Id].ClosestPoint(pFF, false);
                }
            }
        }

        /// <summary>
        /// Ends the dragging of the <see cref="Gumball1D2way"/> object.
        /// </summary>
        /// <param name="sender">Object on which the event has been thrown.</param>
        /// <param name="e">Event arguments.</param>
        internal override void HandleMouseUp(object sender, MouseCallbackEventArgs e)
        {
            if (_isDraggingBool)
            {
                _pointVisibled = _originPoint;

                _vectorDrawn = _pointVisibled - _basePoint;

                _vectorDrawn.Unitize();

                bool resultX = Math.Abs(_vectorVisibled.X + _vectorDrawn.X) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                bool resultY = Math.Abs(_vectorVisibled.Y + _vectorDrawn.Y) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                bool resultZ = Math.Abs(_vectorVisibled.Z + _vectorDrawn.Z) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

                // The drawn direction is opposite the positive one when their components sum to
                // about zero. With positive (1,0,0) and the handle 2 units the other way, the
                // distance is -2. A handle exactly on the base has no direction and gives 0.
                if (resultX && resultY && resultZ)
                    _distance = -_pointVisibled.DistanceTo(_basePoint);
                else
                {
                    _distance = _pointVisibled.DistanceTo(_basePoint);
                }

                _isDraggingBool = false;

                // OnChange carries null arguments here.
                RaiseOnChangeEvent(this, null);
            }
        }

        /// <summary>
        /// Performs the action of the <see cref="Gumball1D2way"/> object when the user doesn't drag the mouse.
        /// </summary>
        /// <param name="activeViewport">Active viewport on which the user works.</param>
        protected override void NotDragging(RhinoViewport activeViewport)
        {
            if (!_viewportArrows.ContainsKey(activeViewport.Id)) return;

            double distance = _viewportArrows[activeViewport.Id].MinimumDistanceTo(_frustrumLine);

            // _isOn gates mouse-down and the double-click dialog.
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
        /// Performs the action of the object <see cref="Gumball1D2way" /> object when the user drags the mouse.
        /// </summary>
        /// <param name="activeViewport">Active viewport on which the user works.</param>
        protected override void Drag(RhinoViewport activeViewport)
        {
            if (_plane != Plane.Unset)
            {
                double paramProject;

                var result = Intersection.LinePlane(_frustrumLine, _plane, out paramProject);

                Point3d pFF = _frustrumLine.PointAt(paramProject);

                // false means an unbounded line, so the handle can move past the arrow ends.
                var pointResult = _viewportArrows[activeViewport.Id].ClosestPoint(pFF, false);

                var transf = Transform.Translation(pointResult - _drawnPoint);

                _originPoint.Transform(transf);
                // Both points move by the same delta, so each step is incremental and the grab
                // offset is kept.
                _drawnPoint.Transform(transf);

                _pointVisibled = _originPoint;

                _vectorDrawn = _pointVisibled - _basePoint;

                _vectorDrawn.Unitize();

                bool resultX = Math.Abs(_vectorVisibled.X + _vectorDrawn.X) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                bool resultY = Math.Abs(_vectorVisibled.Y + _vectorDrawn.Y) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                bool resultZ = Math.Abs(_vectorVisibled.Z + _vectorDrawn.Z) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

                // Same sign rule as on release.
                if (resultX && resultY && resultZ)
                {
                    _distance = -_pointVisibled.DistanceTo(_basePoint);
                }

                else
                {
                    _distance = _pointVisibled.DistanceTo(_basePoint);
                }

                // Raises this class's own OnDragging, not the base event.
                var h = _ongoingDragging;
                if (null != h) h(this, null);
            }
        }

        /// <summary>
        /// Creates the dialog <see cref="TypeNumberDlg"/> of the <see cref="Gumball1D2way"/> object.
        /// </summary>
        protected override void CreateDialog()
        {
            _gumballDlg = new TypeNumberDlg(Distance, 100d, true);
        }

        /// <summary>
        /// Draws overlayed the gumball.
        /// </summary>
        /// <param name="sender">Object on which the event has been thrown.</param>
        /// <param name="e">Event arguments.</param>
        protected override void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e)
        {
            base.DisplayPipeline_DrawOverlay(sender, e);

            // draw gizmo
            Vector3d normalPlane = _vectorVisibled;
            normalPlane.Unitize();

            double screenScale2;
            // Scale is taken at the plane origin, which is the base point, so the arrows are sized
            // for the base's depth.
            if (e.Viewport.GetWorldToScreenScale(_plane.Origin, out screenScale2))
            {
                if (screenScale2 > RhinoMath.SqrtEpsilon)
                {
                    // 60 pixels in world units. At 3 pixels per unit that is 20 units.
                    double width = 60 / screenScale2;

                    // Add the point in the end to vectorize the arrow;

                    Point3d vector = _originPoint + normalPlane * width;
                    Point3d vector2 = _originPoint - normalPlane * width;

                    if (!_viewportArrows.ContainsKey(e.Viewport.Id)) _viewportArrows.Add(e.Viewport.Id, Line.Unset);

                    // Two-way line stored for hover testing and drag projection.
                    _viewportArrows[e.Viewport.Id] = new Line(vector, vector2);

                    e.Display.DrawPoint(_originPoint, _colours.ColorPoint);

                    if (_basePoint != Point3d.Unset)
                    {
                        e.Display.DrawPoint(_basePoint, _colours.ColorPoint);
                        e.Display.DrawDottedLine(new Line(_originPoint, _basePoint), _colours.ColorPoint);
                    }

                    e.Display.DrawArrow(new Line(_originPoint, vector), _isOn ? _colours.ColorX : _colours.ColorXNotOver, 20, 2);
                    e.Display.DrawArrow(new Line(_originPoint, vector2), _isOn ? _colours.ColorX : _colours.ColorXNotOver, 20, 2);
                }
            }
        }

        /// <summary>
        /// Calculates the bounding box, i.e. the extremes values of the coordinates of the <see cref="Gumball" />.
        /// </summary>
        /// <param name="sender">Object on which the event has been thrown.</param>
        /// <param name="e">Event arguments.</param>
        protected override void DisplayPipeline_CalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e)
        {
            // Covers only the handle point, not the arrows.
            e.IncludeBoundingBox(new BoundingBox(_originPoint, _originPoint));
        }

        #endregion
    }
}
