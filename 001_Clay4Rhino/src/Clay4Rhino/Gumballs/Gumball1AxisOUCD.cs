using System.Drawing;
using System.Windows.Forms;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using Point = System.Drawing.Point;

namespace Clay4Rhino.Gumballs {
	/// <summary>
	/// Single-axis gumball that decides on mouse up whether the press was a click or a drag.
	/// </summary>
	public abstract class Gumball1AxisOUCD : GumballAxis {
		/// <summary>
		/// tooltip behind numerical values
		/// </summary>
		protected DisplayBitmap _tooltipBackground;

		/// <summary>
		/// a value that becomes true if the mouse hovers the direction part
		/// </summary>
		protected bool _isOnDirection = false;

		/// <summary>
		/// start position of the mouse upon mouse down
		/// </summary>
		private Point _start;

		#region get/set

		/// <summary>
		/// event when the gumball has been moved
		/// </summary>
		public event System.EventHandler OnChange;

		/// <summary>
		/// event when the gumball is clicked
		/// </summary>
		public event System.EventHandler OnClick;

		private Color _colorOver;
		/// <summary>
		/// color when the mouse is over the whole gumball
		/// </summary>
		public virtual Color ColorOver {
			get { return _colorOver; }
			set { _colorOver = value; }
		}
		#endregion

		/// <summary>
		/// mouse down function
		/// </summary>
		/// <param name="sender">trigger</param>
		/// <param name="e">event args</param>
		override internal void HandleMouseDown(object sender, MouseCallbackEventArgs e) {
			if (e.Button != MouseButtons.Left) {
				return;
			}

			// Recorded on every left press, even when neither part is hovered.
			_start = e.ViewportPoint;

			// The main handle takes priority over the direction part. Cancelling keeps Rhino from
			// treating the press as a selection.
			if (_isOn) {
				e.Cancel = true;
				_isDraggingBool = true;
			} else if (_isOnDirection) {
				OnDirectionPressed();
			}
		}

		/// <summary>
		/// mouse up function
		/// </summary>
		/// <param name="sender">trigger</param>
		/// <param name="e">event args</param>
		override internal void HandleMouseUp(object sender, MouseCallbackEventArgs e) {
			if (_isDraggingBool) {
				// Pixel offsets are whole numbers, so with a tolerance of 0.01 only a release on
				// the exact press pixel counts as a click. Any other release raises OnChange.
				if (System.Math.Abs(_start.X - e.ViewportPoint.X) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) {
					if (System.Math.Abs(_start.Y - e.ViewportPoint.Y) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) {
						if (OnClick != null) {
							OnClick(this, e);
						}
					} else {
						if (OnChange != null) {
							// OnChange is raised with null event args.
							OnChange(this, null);
						}
					}
				} else {
					if (OnChange != null) {
						OnChange(this, null);
					}
				}
				// Cleared after the events are raised, so handlers still see the gumball as
				// dragging.
				_isDraggingBool = false;
			}
		}

		/// <summary>
		/// function which behaviour is executed when the direction part is clicked
		/// </summary>
		virtual internal void OnDirectionPressed() { }
	}
}
