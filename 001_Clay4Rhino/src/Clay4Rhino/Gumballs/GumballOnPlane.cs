/*
 * Gumball that moves a plane's origin within that plane and draws it as a small shaded disk that
 * keeps a constant size on screen. On mouse moves, NotDragging checks whether the pick ray passes
 * near the origin and sets the hover flag. While dragging, Drag moves the origin to the point
 * where the ray meets the plane. A left double-click over the disk asks the user to pick a new
 * origin instead. After Drag and after each double-click prompt, onDragging is raised so that
 * listeners can read CurrentPlane or the moved distances.
 */
using System;
using LocalizationGlobal.Localization;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;


namespace Clay4Rhino.Gumballs
{
    public class GumballOnPlane : Gumball1AxisOUCD
    {
        /// <summary>
        /// Disk radius in screen pixels; DisplayDisk converts it to world units on every draw.
        /// </summary>
        protected const double DISK_RADIUS_PIXELS = 10;
        protected DisplayMaterial _materialOver;
        protected DisplayMaterial _material;
        /// <summary>
        /// Reference point for DistanceMovedToX and DistanceMovedToY; it is set at construction and
        /// by SetOrigin, and dragging does not change it.
        /// </summary>
        protected Point3d _oldOrigin;
        #region StuffToManageEvents
        #region DraggingPlaneOrigin
        public event EventHandler onDragging;
        #endregion DraggingPlane

        /// <summary>
        /// Invokes onDragging with null event arguments when a handler is attached.
        /// </summary>
        internal void RaiseDragging() 
        { 
            if (onDragging != null) 
            
                onDragging
                    (this, null);
        }
        #endregion
        public GumballOnPlane(Plane pla)
        {
            // With _isOn true the disk is drawn with _material, so the hovered colour is ColorOver
            // and the idle colour is ColorPlane.
            _material = new DisplayMaterial(_colours.ColorOver);
            _materialOver = new DisplayMaterial(_colours.ColorPlane);
            _plane = pla;
            _oldOrigin = this._plane.Origin;
            this._tooltipBackground = new DisplayBitmap(global::Gumballs.ImageResources.TOOLTIP_GUMBALL1D);
        }
        /// <summary>
        /// Current Plane of the gumball
        /// </summary>
        public Plane CurrentPlane
        {
            get { return _plane; }
            set { _plane = value; }
        }

        /// <summary>
        /// Set the reference origin used to measure the distance moved
        /// </summary>
        /// <param name="point"> current origin in 3d coordenates</param>
        public void SetOrigin(Point3d point)
        {
            this._oldOrigin = point;
        }
        /// <summary>
        /// Distance moved to X
        /// </summary>
        /// <returns> Distance moved to X in 3d coordenates</returns>
       public double DistanceMovedToX()
        {
            // Old minus current, so moving the origin from X 5 to X 2 gives 3; the result is
            // positive when the origin moved toward negative X.
            return this._oldOrigin.X - this._plane.Origin.X;
        }
       /// <summary>
       /// Distance moved to Y
       /// </summary>
       /// <returns>Distance moved to Y in 3d coordenates</returns>
        public double DistanceMovedToY()
        {
            return this._oldOrigin.Y - this._plane.Origin.Y;
        }
       

        internal override void OnMouseDoubleClick(Object sender, Rhino.UI.MouseCallbackEventArgs e)
        {

            if (e.Button != System.Windows.Forms.MouseButtons.Left)
            {
                return;
            }
            #region ManageMouseLeftButtonPressed
            if (this._isOn)
            {
                GetPoint point = new GetPoint();
                point.SetCommandPrompt(Localize.sPick_a_point_to_define_the_origin);
                // Picks are constrained to a plane through the active construction plane's origin
                // that shares the gumball's normal, so that plane is parallel to the gumball plane
                // and is not always the same plane.
                Plane constructionPlaneCopy = new Plane(Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.MainViewport.ConstructionPlane().Origin, _plane.Normal);
                bool success = point.Constrain(constructionPlaneCopy, true);
                Rhino.Input.GetResult result = point.Get();
                // Only a picked point changes the origin; a cancelled prompt leaves it as it was,
                // but onDragging is still raised below.
                if (result == Rhino.Input.GetResult.Point)
                    _plane.Origin = point.Point();
                this.RaiseDragging();
            }
            #endregion
        }

        protected override void NotDragging(RhinoViewport activeViewport)
        {
            // test IsOn
            Point3d inters = _frustrumLine.ClosestPoint(_plane.Origin, false);
            // The point counts as hovered when the unbounded pick ray passes within this
            // viewport's sensibility distance of the origin; TestIsOn writes its redraw request
            // into _redraw.
            bool redraw = TestIsOn(inters.DistanceTo(_plane.Origin) < _sensibilityDistance[activeViewport.Id], out _redraw, ref _isOn);
        }

        protected override void Drag(RhinoViewport activeViewport)
        {
            double par;
            // par is the ray parameter at the hit; a ray parallel to the plane has no
            // intersection, and the origin stays where it is.
            bool result =Intersection.LinePlane(_frustrumLine, _plane, out par);
            if (!result)
            {
                return;
            }
            Point3d pi = _frustrumLine.PointAt(par);
            // The hit point lies on the plane, so the origin slides within it and the normal stays
            // the same.
            _plane.Origin = pi;
            this.RaiseDragging();
        }

        protected override void DisplayPipeline_CalculateBoundingBox(object sender, Rhino.Display.CalculateBoundingBoxEventArgs e)
        {
            BoundingBox bbox = e.BoundingBox;
            // Adds the origin to the box the view uses for its extents; the size of the disk is
            // not added.
            bbox.Union(_plane.Origin);
            e.IncludeBoundingBox(bbox);
        }

        protected override void DisplayPipeline_DrawOverlay(object sender, Rhino.Display.DrawEventArgs e)
        {
            base.DisplayPipeline_DrawOverlay(sender, e);
            DisplayDisk(_plane, e);
        }

        protected void DisplayDisk(Plane plane, DrawEventArgs e)
        {
            // Falls back to one world unit when the screen scale is unavailable or almost zero.
            double radius = 1;
            double world_to_screen;
            if (e.Viewport.GetWorldToScreenScale(_plane.Origin, out world_to_screen))
            {
                if (world_to_screen > Rhino.RhinoMath.SqrtEpsilon)
                {
                    // Keeps the disk about 10 pixels in radius on screen: at 2 pixels per world
                    // unit, the radius is 5 units.
                    radius = DISK_RADIUS_PIXELS / world_to_screen;
                }
            }

            Brep hockeyDisk = CreateHockeyDisk(plane, radius);
            if (null != hockeyDisk)
            {
                e.Display.DrawBrepShaded(hockeyDisk, _isOn ? _material : _materialOver);
            }
        }
        /// <summary>
        /// Create an disk in 3d space
        /// </summary>
        /// <param name="plane">center in plane p</param>
        protected Brep CreateHockeyDisk(Plane plane, double radius)
        {
            
            Circle circle = new Circle(plane, radius);
            // Thickness is radius / 6.25, so a radius of 5 gives a disk 0.8 units thick; both ends
            // are capped to make a closed solid.
            Brep cyl = Brep.CreateFromCylinder(new Cylinder(circle, radius / 6.25), true, true);
            return cyl;
        }
    }
}
