/*
 * Abstract base for a three-axis gumball. It keeps its plane, plus hover and drag flags for each
 * axis, each plane and the origin. For every viewport it caches the arrow length and arrow tip
 * points, recomputed on each overlay draw so the arrows keep a fixed on-screen size. Those tips
 * also size the bounding box reported to the display pipeline. Mouse handlers open a value dialog
 * on double-click, and on mouse-up turn drag state back into hover state and raise change and
 * end-move events. _vector builds up the origin's displacement from the start of a move, and
 * _origPlane marks where the last completed move left the plane.
 */
using System;
using System.Collections.Generic;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using Gumballs;

namespace Clay4Rhino.Gumballs
{
	public abstract class Gumball3D : Gumball
	{
		public bool ControlPressed;

		#region Fields
		protected const int EVENTCOUNTER_MAX = 3;
		/// <summary>
		/// Screen length the arrows keep: DrawOverlay divides it by the world-to-screen scale, so
		/// at 50 pixels per unit an arrow is 2 world units long.
		/// </summary>
		protected const int ARROW_LENGTH_PIXELS = 100;

		protected bool _isFirstMovement = true;
		internal OptionKind GumballMode { get; set; }
		protected bool _isOnOrigin;
		protected bool _isOnXy;
		protected bool _isOnYz;
		protected bool _isOnZx;
		protected bool _isOnX;
		protected bool _isOnY;
		protected bool _isOnZ;

		protected bool _rotationDlg;

		protected bool _isDraggingX;
		protected bool _isDraggingY;
		protected bool _isDraggingZ;

		protected bool _dialogOnNormal;

		protected bool _scaleDlg;

		protected bool _isDraggingNormal;
		protected bool _isDraggingPlane;

		/// <summary>
		/// True only for the three plane drags; axis and normal drags do not count, so
		/// HandleMouseUp returns early for them. Assigned values are ignored.
		/// </summary>
		public override bool IsDragging { get => (_isDraggingXy || _isDraggingZx || _isDraggingYz); protected set { } }

		/// <summary>
		/// OnMouseDoubleClick does nothing unless this is true; subclasses may override it to count
		/// more handles.
		/// </summary>
		protected virtual bool OnGumball => _isOnXy || _isOnZx || _isOnYz;

		protected bool _isDraggingXy;
		protected bool _isDraggingYz;
		protected bool _isDraggingZx;

		protected Plane _planeXy;
		protected Plane _planeYz;
		protected Plane _planeZx;

		protected Dictionary<System.Guid, Curve> _curveYz;
		protected Dictionary<System.Guid, Curve> _curveXz;
		protected Dictionary<System.Guid, Curve> _curveXy;

		protected bool _dialogOnX;
		protected bool _dialogOnY;
		protected bool _dialogOnZ;

		/// <summary>
		/// Arrow tip points keyed by viewport id. DrawOverlay writes them and GetBoundingBox reads
		/// them.
		/// </summary>
		protected Dictionary<Guid, Point3d> _pointX;
		protected Dictionary<Guid, Point3d> _pointY;
		protected Dictionary<Guid, Point3d> _pointZ;

		/// <summary>
		/// A nonzero count means changes are pending; HandleMouseUp raises OnChange once for them
		/// and resets it to zero.
		/// </summary>
		protected int _eventCounter;

		/// <summary>
		/// World length of the arrows in each viewport, written by DrawOverlay.
		/// </summary>
		protected Dictionary<Guid, double> _arrowLength;

		protected DisplayMaterial _materialOver;
		protected DisplayMaterial _material;

		/// <summary>
		/// Displacement added by SetOrigin since the last ThrowOnBeginMove, returned by GetVector.
		/// </summary>
		protected Vector3d _vector;

		/// <summary>
		/// Reference plane from the last completed move; HasPlaneChanged compares the current plane
		/// against it.
		/// </summary>
		private Plane _origPlane;
		#endregion

		public abstract Transform GetTransform();

		protected Gumball3D(Plane plane)
		{
			_curveYz = new Dictionary<Guid, Curve>();
			_curveXy = new Dictionary<Guid, Curve>();
			_curveXz = new Dictionary<Guid, Curve>();

			_arrowLength = new Dictionary<Guid, double>();

			_pointX = new Dictionary<Guid, Point3d>();
			_pointY = new Dictionary<Guid, Point3d>();
			_pointZ = new Dictionary<Guid, Point3d>();

			// Both planes start equal, so HasPlaneChanged reports false until the plane or origin
			// moves.
			_origPlane = plane;
			_material = new DisplayMaterial(_colours.ColorPlane, 0.1);
			_materialOver = new DisplayMaterial(_colours.ColorOver, 0);

			_plane = plane;

			Enabled = true;
		}

		public event EventHandler OnChange;
		public void ThrowOnChange(object e, EventArgs arg)
		{
			OnChange?.Invoke(e, arg);
		}

		public event EventHandler OnChangeExtrude;
		public void ThrowOnChangeExtrude(object e, EventArgs arg)
		{
			OnChangeExtrude?.Invoke(e, arg);
		}

		public event EventHandler OnEndMove;
		public void ThrowOnEndMove(object e, EventArgs arg)
		{
			OnEndMove?.Invoke(e, arg);
		}

		public event EventHandler OnBeginMove;
		public void ThrowOnBeginMove(object e, EventArgs arg)
		{
			// Reset so GetVector reports only this move's displacement.
			_vector = new Vector3d(0, 0, 0);
			OnBeginMove?.Invoke(e, arg);
		}

		public virtual BoundingBox GetBoundingBox(CalculateBoundingBoxEventArgs e)
		{

			// Make sure they exist first
			if (!(_pointX.ContainsKey(e.Viewport.Id) && _pointY.ContainsKey(e.Viewport.Id) && _pointZ.ContainsKey(e.Viewport.Id)))
			{
				return BoundingBox.Empty;
			}

			BoundingBox b = new BoundingBox(new List<Point3d> { _pointX[e.Viewport.Id], _pointY[e.Viewport.Id], _pointZ[e.Viewport.Id] });

			// Each tip lies one arrow length from the origin, so inflating by that length keeps
			// the origin inside the box.
			b.Inflate(_arrowLength[e.Viewport.Id]);

			return b;
		}

		internal override void BeforeDrag(object sender, MouseCallbackEventArgs e)
		{
			// Hover flags are cleared before the base drag logic runs.
			_isOnXy = _isOnZx = _isOnYz = _isOnX = _isOnY = _isOnZ = _isOnOrigin = false;
			base.BeforeDrag(sender, e);
		}

		internal override void OnMouseDoubleClick(object sender, MouseCallbackEventArgs e)
		{
			if (!OnGumball)
			{
				return;
			}

			// Cleared first so each double-click sets at most one dialog target.
			_dialogOnX = _dialogOnNormal = _dialogOnY = _dialogOnZ = false;
			// In rotation mode each plane handle picks an axis: XY gives X, ZX gives Z, YZ gives
			// Y.
			if (_rotationDlg)
			{
				if (_isOnXy)
				{
					_dialogOnX = true;
				}
				else if (_isOnZx)
				{
					_dialogOnZ = true;
				}
				else if (_isOnYz)
				{
					_dialogOnY = true;
				}
			}
			else
			{
				// Otherwise the origin picks the normal and each axis handle picks its own axis.
				if (_isOnOrigin)
				{
					_dialogOnNormal = true;
				}
				else if (_isOnX)
				{
					_dialogOnX = true;
				}
				else if (_isOnY)
				{
					_dialogOnY = true;
				}
				else if (_isOnZ)
				{
					_dialogOnZ = true;
				}
			}

			if (_dialogOnNormal || _dialogOnX || _dialogOnY || _dialogOnZ)
			{
				ShowDlg(e);
			}
		}

		protected virtual bool Compute(RhinoViewport viewport)
		{
			return true;
		}

		protected override void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e)
		{
			base.DisplayPipeline_DrawOverlay(sender, e);

			// Update and set the arrow length for this viewport
			if (!_arrowLength.ContainsKey(e.Viewport.Id))
			{
				_arrowLength.Add(e.Viewport.Id, 0);
			}


			// Falls back to 1 world unit when no scale is available or it is below the threshold,
			// which keeps the division finite.
			double scale = 1;

			double worldToScreenScale;
			if (e.Viewport.GetWorldToScreenScale(_plane.Origin, out worldToScreenScale))
			{
				if (worldToScreenScale > 1.490116119385E-08)
				{
					scale = ARROW_LENGTH_PIXELS / worldToScreenScale;
				}
			}

			_arrowLength[e.Viewport.Id] = scale;

			// Update and set points

			if (!_pointX.ContainsKey(e.Viewport.Id))
			{
				_pointX.Add(e.Viewport.Id, _plane.Origin);
			}

			if (!_pointY.ContainsKey(e.Viewport.Id))
			{
				_pointY.Add(e.Viewport.Id, _plane.Origin);
			}

			if (!_pointZ.ContainsKey(e.Viewport.Id))
			{
				_pointZ.Add(e.Viewport.Id, _plane.Origin);
			}

			// Tip equals origin plus axis times length; with origin (0,0,0), X axis (1,0,0) and
			// scale 2, pointX is (2,0,0).
			Point3d pointX = new Point3d(_plane.Origin);
			pointX.Transform(Transform.Translation(_plane.XAxis * scale));
			_pointX[e.Viewport.Id] = pointX;


			Point3d pointY = new Point3d(_plane.Origin);
			pointY.Transform(Transform.Translation(_plane.YAxis * scale));
			_pointY[e.Viewport.Id] = pointY;


			Point3d pointZ = new Point3d(_plane.Origin);
			pointZ.Transform(Transform.Translation(_plane.ZAxis * scale));
			_pointZ[e.Viewport.Id] = pointZ;

		}

		protected override void DisplayPipeline_CalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e)
		{
			e.IncludeBoundingBox(GetBoundingBox(e));
		}

		public Plane GetPlane()
		{
			return _plane;
		}

		public override void Dispose()
		{
			if (_gumballDlg != null)
			{
				if (_gumballDlg.Visible)
				{
					_gumballDlg.Hide();
				}
			}
			base.Dispose();
		}

		/// <summary>
		/// The plane is replaced and any open dialog is hidden; _origPlane is not touched, so the
		/// next mouse-up still sees the change.
		/// </summary>
		public virtual bool SetPlane(Plane plane)
		{
			_plane = plane;

			if(_gumballDlg != null)
			{
				if (_gumballDlg.Visible)
				{
					_gumballDlg.Hide();
				}
			}

			return true;
		}

		/// <summary>
		/// Point3d.Unset is ignored. When firstPoint is false the origin moves without adding to
		/// _vector.
		/// </summary>
		internal virtual void SetOrigin(Point3d point, bool firstPoint = true)
		{
			if (point != Point3d.Unset)
			{
				if(firstPoint)
					_vector += point - _plane.Origin;
				
				_plane.Origin = point;
			}
		}

		public Vector3d GetVector()
		{
			return _vector;
		}
		#region Stuff

		/// <summary>
		/// Flags are checked in order: axes, then planes, then normal. The first set flag wins.
		/// </summary>
		internal AxisGumball.DragMode GetDragTarget()
		{
			if (_isDraggingX)
			{
				return AxisGumball.DragMode.X;
			}

			if (_isDraggingY)
			{
				return AxisGumball.DragMode.Y;
			}

			if (_isDraggingZ)
			{
				return AxisGumball.DragMode.Z;
			}

			if (_isDraggingXy)
			{
				return AxisGumball.DragMode.XY;
			}

			if (_isDraggingYz)
			{
				return AxisGumball.DragMode.YZ;
			}

			if (_isDraggingZx)
			{
				return AxisGumball.DragMode.ZX;
			}

			if (_isDraggingNormal)
			{
				return AxisGumball.DragMode.Normal;
			}

			return AxisGumball.DragMode.None;
		}

		/// <summary>
		/// The dragged handle becomes the hovered one, and every drag flag is cleared.
		/// </summary>
		internal void MoveDragStateToHover()
		{
			_isOnXy = _isDraggingXy;
			_isOnYz = _isDraggingYz;
			_isOnZx = _isDraggingZx;
			_isOnX = _isDraggingX;
			_isOnY = _isDraggingY;
			_isOnZ = _isDraggingZ;
			_isOnOrigin = _isDraggingNormal;

			_isDraggingNormal = _isDraggingX = _isDraggingY = _isDraggingZ = _isDraggingXy = _isDraggingZx = _isDraggingYz = _isDraggingNormal = false;
		}

		internal virtual Vector3d GetOffsetVector()
		{
			// Unset is the default; subclasses override this to supply a real offset.
			return Vector3d.Unset;
		}

		internal override void HandleMouseUp(object sender, MouseCallbackEventArgs e)
		{
			if (!IsDragging)
			{
				return;
			}

			// Pending changes raise a single OnChange at drag end.
			if (_eventCounter != 0)
			{
				ThrowOnChange(this, null);
				_eventCounter = 0;
			}

			MoveDragStateToHover();

			if (IsOn)
			{
				// The mouse-up is marked cancelled when over the gumball. If the plane moved,
				// OnEndMove is raised and the current plane becomes the new reference.
				e.Cancel = true;

				if (HasPlaneChanged())
				{
					ThrowOnEndMove(this, null);
					_origPlane = _plane;
				}
			}
		}

		internal virtual bool HasPlaneChanged()
		{
			// The plane-to-plane transform is the identity only when the planes match, which means
			// no change.
			Transform transform = Transform.PlaneToPlane(_origPlane, _plane);
			return (transform.Equals(Transform.Identity)) ? false : true;
		}
		#endregion
	}
}
