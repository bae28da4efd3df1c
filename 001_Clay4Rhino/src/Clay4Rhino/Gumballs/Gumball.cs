using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;
using Point = System.Drawing.Point;

namespace Clay4Rhino.Gumballs {
	/// <summary>
	/// base class for all gumballs
	/// </summary>
	public abstract class Gumball : IDisposable {
		#region constructors/destructors

		/// <summary>
		/// Base gumball constructor
		/// </summary>
		protected Gumball() {
			// Six is only the starting capacity. The dictionary grows for extra viewports.
			_sensibilityDistance = new Dictionary<Guid, double>(6);
			// Registration happens even while disabled, and before the subclass constructor runs.
			// The gumball takes part in the one-drag selection from then on.
			CustomMouseEvents.Instance.RegisterGumball(this);
		}

		/// <summary>
		/// The singleton list holds a reference until Dispose runs, so the finalizer cannot run
		/// while the gumball is still registered.
		/// </summary>
		~Gumball() {
			this.Dispose();
		}

		#endregion

		#region protected constants/fields

		/// <summary>
		/// two pi
		/// </summary>
		protected const double TWO_PI = 2*Math.PI;

		/// <summary>
		/// enable or disable re-drawing
		/// </summary>
		protected bool _redraw;

		/// <summary>
		/// grip point which will fires the functions (one of the three gumball points)
		/// </summary>
		protected Point3d _point;

		/// <summary>
		/// dictionary of the distances at which the mouse will "see" the grip. One for each viewport
		/// </summary>
		protected Dictionary<Guid, double> _sensibilityDistance;

		protected Plane _plane;

		/// <summary>
		/// will be used to enter a specific value for the gumball
		/// </summary>
		protected TypeNumberDlg _gumballDlg;

		/// <summary>
		/// used to store the drag line filled by the mouse move function
		/// </summary>
		protected Line _frustrumLine;

		/// <summary>
		/// all the gumball colors (self explanatory) + shift on/off stuff
		/// </summary>
		protected GumballColors _colours = new GumballColors();

		#endregion

		#region constants/fields

		/// <summary>
		/// screen size turned into a 3d size (to adapt to zoom in / out)
		/// </summary>
		private const double SensibilityScreenSize = 10;

		private bool _shiftPressed = false;

		/// <summary>
		/// if the user can drag the gumball
		/// </summary>
		public bool CanDrag = true;

		#endregion

		#region get/set

		/// <summary>
		/// determines if the shift key was pressed at the last mouse move
		/// </summary>
		public bool ShiftPressed {
			get { return _shiftPressed; }
			protected set { _shiftPressed = value; }
		}

		/// <summary>
		/// function that tells if the gumball is currently being dragged
		/// </summary>
		public abstract bool IsDragging { get; protected set; }

		/// <summary>
		/// function that tells if the gumball is currently on (mouse over)
		/// </summary>
		public abstract bool IsOn { get; protected set; }

		private bool _enabled = false;
		/// <summary>
		/// function to turn on and off the gumball. Can be useful when doing multiple gumball at the same time (for example
		/// a gumball for both scale X and scale Y). To avoid having multiple gumball on at the same time. On/off system with
		/// mouse events to avoid having the gumball "always on".
		/// </summary>
		public bool Enabled {
			get { return _enabled; }
			// The value is not compared with the current one. Each true adds another set of
			// subscriptions and each false removes one, so setting true twice makes every handler
			// run twice.
			set {
				TurnOnDisplayPipeline(value);
				TurnOnMouseEvents(value);
				_enabled = value;
			}
		}

		#endregion

		#region functions

		/// <summary>
		/// when clearing up memory
		/// </summary>
		public virtual void Dispose() {
			// Unhooking the events first stops any further callbacks before the gumball leaves the
			// selection list.
			Enabled = false;
			CustomMouseEvents.Instance.UnregisterGumball(this);
		}

		#region display pipeline

		#region virtual

		/// <summary>
		/// calculate the bounding box of the gumball
		/// </summary>
		/// <param name="sender"> sender of the event</param>
		/// <param name="e"> event args</param>
		protected abstract void DisplayPipeline_CalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e);

		/// <summary>
		/// function needed in addition to draw, not used most of the time
		/// </summary>
		/// <param name="sender"> sender of the event</param>
		/// <param name="e"> event args</param>
		protected virtual void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e) {
			// Called for its side effect: it refreshes this viewport's sensibility distance.
			// Overrides must call the base method to keep that distance up to date.
			bool withTranslation = CanSeeGumball(e.Viewport);
		}

		/// <summary>
		/// function needed in addition to draw, not used most of the time 
		/// </summary>
		/// <param name="sender"> sender of the event</param>
		/// <param name="e"> event args</param>
		protected virtual void DisplayPipeline_PostDrawObjects(object sender, DrawEventArgs e) { }

		#endregion

		#endregion

		/// <summary>
		/// display the form for manual input
		/// </summary>
		/// <param name="e">event args</param>
		protected void ShowDlg(MouseCallbackEventArgs e) {
			// The click point is relative to the viewport, so it is converted to screen
			// coordinates and the dialog opens 10 pixels below the cursor.
			Point location = e.View.ClientToScreen(e.ViewportPoint);
			location.Offset(0, 10);

			// _gumballDlg must be assigned by the subclass before this is called.
			_gumballDlg.Location = location;
			_gumballDlg.Show(RhinoApp.MainWindow());

			_gumballDlg.FormClosed += GumballDlg_FormClosed;

			// Cancelling stops Rhino from also handling this click.
			e.Cancel = true;
		}

		protected virtual bool Compute() {
			return true;
		}

		/// <summary>
		/// updates the distance at which the mouse sees the grip in the given viewport
		/// </summary>
		/// <param name="viewport">viewport to check</param>
		/// <returns>true if the gumball can be seen in the viewport</returns>
		private bool CanSeeGumball(RhinoViewport viewport) {
			double pixelsPerUnit;
			// If the scale cannot be read or is close to zero, the method returns false and the
			// stored distance is left unchanged.
			if (viewport.GetWorldToScreenScale(_plane.Origin, out pixelsPerUnit)) {
				if (pixelsPerUnit > RhinoMath.SqrtEpsilon) {
					if (!_sensibilityDistance.ContainsKey(viewport.Id)) {
						_sensibilityDistance.Add(viewport.Id, 0);
					}
					// A fixed 10-pixel reach turned into model units. At 20 pixels per unit the
					// distance is 0.5, so the grab area keeps the same size on screen while
					// zooming.
					_sensibilityDistance[viewport.Id] = SensibilityScreenSize / pixelsPerUnit;
					return true;
				}
			}
			return false;
		}

		#endregion

		#region mouse events

		#region virtual

		/// <summary>
		/// function when the form is closed, only needs to be when using a dlg box (GumballdDistance..)
		/// </summary>
		/// <param name="sender">trigger</param>
		/// <param name="e">event args</param>
		protected virtual void GumballDlg_FormClosed(object sender, FormClosedEventArgs e) { }

		/// <summary>
		/// Mouse down event
		/// </summary>
		/// <param name="sender">trigger</param>
		/// <param name="e">event args</param>
		internal abstract void HandleMouseDown(object sender, MouseCallbackEventArgs e);

		/// <summary>
		/// Mouse up event
		/// </summary>
		/// <param name="sender">trigger</param>
		/// <param name="e">event args</param>
		internal abstract void HandleMouseUp(object sender, MouseCallbackEventArgs e);

		/// <summary>
		/// function when the gumball is currently dragging
		/// </summary>
		/// <param name="activeViewport">the viewport in which the user is currently into</param>
		protected abstract void Drag(RhinoViewport activeViewport);

		/// <summary>
		/// function when the gumball is not being dragged
		/// </summary>
		/// <param name="activeViewport">the viewport in which the user is currently into</param>
		protected abstract void NotDragging(RhinoViewport activeViewport);

		#endregion

		#region base functions behaviour

		/// <summary>
		/// mouse double click event
		/// </summary>
		/// <param name="sender">trigger</param>
		/// <param name="e">event args</param>
		private void CustomMouseEvents_CustomMouseDoubleClick(object sender, MouseCallbackEventArgs e) {
			// Double click, down and up are ignored while another gumball holds the drag lock.
			if (!CanDrag) {
				return;
			}

			if (!Enabled) {
				return;
			}

			OnMouseDoubleClick(sender, e);
		}


		/// <summary>
		/// Mouse down event
		/// </summary>
		/// <param name="sender">trigger</param>
		/// <param name="e">event args</param>
		private void CustomMouseEvents_CustomMouseDown(object sender, MouseCallbackEventArgs e) {
			if (!CanDrag) {
				return;
			}

			if (!Enabled) {
				return;
			}

			HandleMouseDown(sender, e);
		}

		/// <summary>
		/// mouse move event
		/// </summary>
		/// <param name="sender">trigger</param>
		/// <param name="e">event args</param>
		private void CustomMouseEvents_CustomMouseMove(object sender, MouseCallbackEventArgs e) {
			// CanDrag is not checked here, so blocked gumballs still update hover, shift state and
			// the pick line. Only the drag itself is held back further down.
			if (!Enabled) {
				return;
			}

			bool canSee = CanSeeGumball(e.View.ActiveViewport);
			// Only Shift alone counts. Shift with Ctrl gives false.
			ShiftPressed = Control.ModifierKeys == Keys.Shift;

			// Fills _frustrumLine with the ray under the cursor. Drag intersects this ray to find
			// the new position.
			bool getLine = e.View.ActiveViewport.GetFrustumLine(e.ViewportPoint.X, e.ViewportPoint.Y, out _frustrumLine);

			// Runs before the drag decision, so it already sees the new ray and shift state.
			BeforeDrag(sender, e);

			_redraw = false;
			if (IsDragging && CanDrag) {
				Drag(e.View.ActiveViewport);
			} else {
				NotDragging(e.View.ActiveViewport);
			}

			// Redraws on every move, including hover only, so highlight changes appear at once.
			e.View.Redraw();
		}

		/// <summary>
		/// mouse up event
		/// </summary>
		/// <param name="sender">trigger</param>
		/// <param name="e">event args</param>
		private void CustomMouseEvents_CustomMouseUp(object sender, MouseCallbackEventArgs e) {
			if (!CanDrag) {
				return;
			}

			if (!Enabled) {
				return;
			}

			HandleMouseUp(sender, e);
		}

		#endregion

		#region virtual

		/// <summary>
		/// behaviour on mouse move, before dragging
		/// </summary>
		/// <param name="sender">trigger</param>
		/// <param name="e">event args</param>
		internal virtual void BeforeDrag(object sender, MouseCallbackEventArgs e) { }

		/// <summary>
		/// Mouse double click event
		/// </summary>
		/// <param name="sender">trigger</param>
		/// <param name="e">event args</param>
		internal virtual void OnMouseDoubleClick(object sender, MouseCallbackEventArgs e) { }

		#endregion

		/// <summary>
		///  turn on or off the display pipeline
		/// </summary>
		/// <param name="enabled">turn on or off</param>
		private void TurnOnDisplayPipeline(bool enabled) {
			if (enabled) {
				// The same method groups are used for adding and removing, so the -= calls detach
				// exactly these handlers.
				DisplayPipeline.CalculateBoundingBox += DisplayPipeline_CalculateBoundingBox;
				DisplayPipeline.DrawOverlay += DisplayPipeline_DrawOverlay;
				DisplayPipeline.PostDrawObjects += DisplayPipeline_PostDrawObjects;
			}
			else {
				DisplayPipeline.CalculateBoundingBox -= DisplayPipeline_CalculateBoundingBox;
				DisplayPipeline.DrawOverlay -= DisplayPipeline_DrawOverlay;
				DisplayPipeline.PostDrawObjects -= DisplayPipeline_PostDrawObjects;
			}
		}

		/// <summary>
		/// turn on or off the mouse events
		/// </summary>
		/// <param name="enabled">turn on or off</param>
		private void TurnOnMouseEvents(bool enabled) {
			if (enabled) {
				CustomMouseEvents.Instance.CustomMouseDown += CustomMouseEvents_CustomMouseDown;
				CustomMouseEvents.Instance.CustomMouseMove += CustomMouseEvents_CustomMouseMove;
				CustomMouseEvents.Instance.CustomMouseUp += CustomMouseEvents_CustomMouseUp;
				CustomMouseEvents.Instance.CustomMouseDoubleClick += CustomMouseEvents_CustomMouseDoubleClick;
			}
			else {
				CustomMouseEvents.Instance.CustomMouseDown -= CustomMouseEvents_CustomMouseDown;
				CustomMouseEvents.Instance.CustomMouseMove -= CustomMouseEvents_CustomMouseMove;
				CustomMouseEvents.Instance.CustomMouseUp -= CustomMouseEvents_CustomMouseUp;
				CustomMouseEvents.Instance.CustomMouseDoubleClick -= CustomMouseEvents_CustomMouseDoubleClick;
			}
		}
		#endregion
	}
}
