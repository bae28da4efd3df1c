using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Rhino.UI;

namespace Clay4Rhino.Gumballs {
	/// <summary>
	/// singleton for mouse events
	/// </summary>
	public class CustomMouseEvents : MouseCallback {

		/// <summary>
		/// Constructor
		/// </summary>
		public CustomMouseEvents() {
			this.Enabled = true;
		}

		/// <summary>
		/// Created when the class is first used, and the constructor enables it, so the hook is
		/// live before any gumball registers.
		/// </summary>
		private static CustomMouseEvents _instance = new CustomMouseEvents();
		/// <summary>
		/// singleton of the mouse callback
		/// </summary>
		public static CustomMouseEvents Instance {
			get { return _instance; }
			private set { _instance = value; }
		}

		List<Gumball> _gumballList = new List<Gumball>();
		/// <summary>
		/// There is no duplicate check, so registering twice puts the gumball in the list twice.
		/// </summary>
		internal void RegisterGumball(Gumball obj) {
			_gumballList.Add(obj);
		}
		internal void UnregisterGumball(Gumball obj) {
			// Removing a gumball that is not registered does nothing.
			bool removed = _gumballList.Remove(obj);
		}

		/// <summary>
		/// event for when the mouse is moving
		/// </summary>
		public event EventHandler<MouseCallbackEventArgs> CustomMouseMove;
		/// <summary>
		/// event for when the mouse is pressed
		/// </summary>
		public event EventHandler<MouseCallbackEventArgs> CustomMouseDown;
		/// <summary>
		/// event for when the mouse is released
		/// </summary>
		public event EventHandler<MouseCallbackEventArgs> CustomMouseUp;
		/// <summary>
		/// event for double click
		/// </summary>
		public event EventHandler<MouseCallbackEventArgs> CustomMouseDoubleClick;

		#region override

		/// <summary>
		/// event for double click
		/// </summary>
		/// <param name="e">event args</param>
		protected override void OnMouseDoubleClick(MouseCallbackEventArgs e) {
			base.OnMouseDoubleClick(e);

			if (CustomMouseDoubleClick != null) {
				CustomMouseDoubleClick(this, e);
			}
		}

		/// <summary>
		/// event for mouse down
		/// </summary>
		/// <param name="e">event args</param>
		protected override void OnMouseDown(MouseCallbackEventArgs e) {
			// Other buttons return before the base call and the event, so gumballs never see them
			// and no drag lock is set.
			if (e.Button != MouseButtons.Left) {
				return;
			}

			// Only the first hovered gumball in registration order keeps CanDrag. Every other
			// gumball is blocked until mouse up, so overlapping handles never drag together.
			int nSelected = 0;
			foreach (var gum in _gumballList) {
				if (!gum.IsOn) {
					gum.CanDrag = false;
					continue;
				}

				if (nSelected > 0) {
					gum.CanDrag = false;
				} else {
					nSelected += 1;
				}
			}

			// The lock is set before CustomMouseDown is raised, so handlers already see which
			// gumballs are blocked.
			base.OnMouseDown(e);

			if (CustomMouseDown != null) {
				CustomMouseDown(this, e);
			}
		}

		/// <summary>
		/// event for mouse move
		/// </summary>
		/// <param name="e">event args</param>
		protected override void OnMouseMove(MouseCallbackEventArgs e) {
			base.OnMouseMove(e);
			if (CustomMouseMove != null) {
				CustomMouseMove(this, e);
			}
		}

		/// <summary>
		/// event for mouse up
		/// </summary>
		/// <param name="e">event args</param>
		protected override void OnMouseUp(MouseCallbackEventArgs e) {
			base.OnMouseUp(e);
			if (CustomMouseUp != null) {
				CustomMouseUp(this, e);
			}

			// The lock is cleared only after CustomMouseUp is raised, so blocked gumballs skip
			// this release too.
			foreach (var gum in _gumballList) {
				gum.CanDrag = true;
			}
		}

		#endregion
	}
}
