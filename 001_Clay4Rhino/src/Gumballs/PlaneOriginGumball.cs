using Clay4Rhino.Gumballs;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Gumballs {
	/// <summary>
	/// Moves the plane origin by dragging within a plane that is parallel to the viewport's
	/// construction plane.
	/// </summary>
	internal class PlaneOriginGumball : GumballOnPlane {
		/// <summary>
		/// 3d radius that will make the on area but not be too small or too big when the user zooms in/out
		/// </summary>
		private const double DragDotRadius = .6;

		public PlaneOriginGumball(Plane plane) : base(plane) { }

		/// <summary>
		/// main draw function that draws the disk on the construction plane of the viewport
		/// </summary>
		/// <param name="e">event args</param>
		protected override void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e) {
			base.DisplayPipeline_DrawOverlay(sender, e);

			// Keeps the construction plane's orientation but moves it to the gumball origin, so
			// the disk lies flat like the grid and sits around the handle.
			Plane viewPlane = new Plane(e.Viewport.ConstructionPlane()) {Origin = _plane.Origin};
			DisplayDisk(viewPlane, e);
		}

		/// <summary>
		/// main moving function that moves the plane when the gumball is being dragged
		/// </summary>
		/// <param name="activeViewport">active viewport, used to retrieve the 3d point where the mouse is</param>
		protected override void Drag(RhinoViewport activeViewport) {
			Plane frustrumPlane = new Plane(activeViewport.ConstructionPlane()) { Origin = _plane.Origin};
			double t;
			// Uses a plane through the current origin, so the handle slides under the cursor
			// without jumping in depth.
			if (!Intersection.LinePlane(_frustrumLine, frustrumPlane, out t))
				return;

			Point3d newPlanePoint = _frustrumLine.PointAt(t);
			_plane.Origin = newPlanePoint;

			RaiseDragging();
		}
	}
}
