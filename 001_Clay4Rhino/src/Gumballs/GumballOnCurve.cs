/*
 * Gumball that slides a point along a curve and can show an arrow for the curve's direction.
 * _curve is the full curve, used for parameters and tangents, while _dragCurve is a copy or a
 * trimmed piece set through CurveDomain that limits where Drag can place the point. NotDragging
 * sets the hover flags for the point and, when it is shown, the arrow. DisplayPipeline_DrawOverlay
 * draws both and rebuilds _directionLine, which the next hover test uses. Dragged, CurveRebuilt
 * and MouseCallback notify listeners of drags, direction reversal and double-clicks.
 */
using System;

using Rhino.Display;
using Rhino.Input;
using Rhino.Geometry;
using System.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Rhino.DocObjects;
using Rhino.Input.Custom;

namespace Gumballs
{

	internal class GumballOnCurve :Clay4Rhino.Gumballs.Gumball1AxisOUCD
	{

		private Curve _curve;

		private Interval _domain;

		/// <summary>
		/// Arrow segment from the last overlay draw, used as the arrow's hit target in NotDragging.
		/// </summary>
		private Line _directionLine;

		private Point3d _point;

		private Curve _dragCurve;

		private bool _showDirection;

		private bool _showPoint;

		/// <summary>
		/// When false on an open curve, the point is hidden and cannot be hovered.
		/// </summary>
		private bool _active;

		private double _parameter;

		private const int POINT_SIZE = 3;

		private const int POINT_SIZE_OVER = 4;

		private Color _color;

		private Color _colorCurve;

		private Color _colorGumball;

		private Color _colorPointOver;

		private bool _drawCurve;

		private int _curveThickness;

		/// <summary>
		/// Double-clicks are handled only while the point is hovered; the base handler runs first,
		/// and then MouseCallback receives the same event arguments.
		/// </summary>
		internal override void OnMouseDoubleClick(object sender, MouseCallbackEventArgs e)
		{
			if (IsOn)
			{
				base.OnMouseDoubleClick(sender, e);
				if (MouseCallback != null)
				{
					MouseCallback(this, e);
				}
			}
		}

		internal override void OnDirectionPressed()
		{
			// Saves the handle's position so it can be found again after the curve's direction and
			// parameters change.
			Point3d point = _curve.PointAt(_parameter);
			_curve.Reverse();
			_curve.Rebuild(_curve.SpanCount, _curve.Degree, false);
			_domain = _curve.Domain;			
			// Finds the parameter of the saved point on the reversed curve, so the handle stays
			// where it was on screen.
			_curve.ClosestPoint(point, out _parameter);
			if (CurveRebuilt != null)
			{
				CurveRebuilt(this, null);
			}
			_redraw = true;
		}

		public event EventHandler Dragged;

		public event EventHandler CurveRebuilt;

		public event EventHandler<MouseCallbackEventArgs> MouseCallback;

		public Color Color
		{
			get
			{
				return _color;
			}
			set
			{
				_color = value;
			}
		}

		public bool Draggable
		{
			get;
			set;
		}

		public Curve Curve
		{
			set
			{
				// Replacing the curve resets the domain and the drag curve to the whole new curve;
				// the point and the parameter keep their old values.
				_domain = value.Domain;
				_curve = value;
				_dragCurve = _curve.DuplicateCurve();
			}
		}

		public GumballOnCurve(Curve curve)
			: this(curve, curve.Domain.Mid)
		{
		}

		public GumballOnCurve(Curve curve, double parameter)
		{
			_curve = curve;
			_parameter = parameter;
			_point = curve.PointAt(_parameter);
			_domain = _curve.Domain;
			// The drag limit starts as a copy of the whole curve.
			_dragCurve = _curve.DuplicateCurve();
			DrawCurve = false;
			CurveThinkness = 1;
			_active = true;
			_showPoint = true;
			Draggable = true;
		}

		public Color ColorCurve
		{
			get
			{
				return _colorCurve;
			}
			set
			{
				_colorCurve = value;
			}
		}

		public bool DrawCurve
		{
			get
			{
				return _drawCurve;
			}
			set
			{
				_drawCurve = value;
			}
		}

		public Color ColorGumball
		{
			get
			{
				return _colorGumball;
			}
			set
			{
				_colorGumball = value;
			}
		}

		public Color ColorPointOver
		{
			get
			{
				return _colorPointOver;
			}
			set
			{
				_colorPointOver = value;
			}
		}

		public bool Active
		{
			get
			{
				return _active;
			}
			set
			{
				_active = value;
				// On a closed curve the point stays shown even when inactive.
				if (!_active)
				{
					if (!_curve.IsClosed)
					{
						_showPoint = false;
						return;
					}
				}
				_showPoint = true;
			}
		}

		public bool ShowDirection
		{
			get
			{
				return _showDirection;
			}
			set
			{
				_showDirection = value;
			}
		}

		public int CurveThinkness
		{
			get
			{
				return _curveThickness;
			}
			set
			{
				_curveThickness = value;
			}
		}

		public double CurveParameter
		{
			get
			{
				// The parameter is recomputed from _point here. Reading this property therefore
				// also overwrites _parameter.
				_curve.ClosestPoint(_point, out _parameter);
				return _parameter;
			}
			set
			{
				_parameter = value;
				// Setting the parameter moves the point onto the curve at that value.
				_point = _curve.PointAt(_parameter);
			}
		}

		public Interval CurveDomain
		{
			get
			{
				return _domain;
			}
			set
			{
				_domain = _curve.Domain;
				_domain = value;
				// Only the drag copy is trimmed, so the full curve and its parameters stay as they
				// are while Drag is restricted to the new interval.
				_dragCurve = _curve.Trim(_domain);
			}
		}

		protected override void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e)
		{
			base.DisplayPipeline_DrawOverlay(sender, e);
			if (_showPoint)
			{
				// The point is 4 pixels while hovered and 3 otherwise.
				e.Display.DrawPoint(_point, PointStyle.Simple, _isOn ? 4 : 3, _isOn ? ColorPointOver : Color);
			}
			if (_showDirection)
			{
				Vector3d tangent = _curve.TangentAt(_parameter);
				e.Display.DrawDirectionArrow(_point, tangent, Color.White);
				// The tangent is a unit vector, so the hit segment is twice the viewport's
				// sensibility distance long, e.g. 1.0 for a distance of 0.5.
				_directionLine = new Line(_point, tangent * _sensibilityDistance[e.Viewport.Id] * 2.0);
				if (_isOnDirection)
				{
					// While the arrow is hovered, a second, black arrow is drawn in the opposite
					// direction.
					tangent.Reverse();
					e.Display.DrawDirectionArrow(_point, tangent, Color.Black);
				}
			}
		}

		protected override void DisplayPipeline_PostDrawObjects(object sender, DrawEventArgs e)
		{
			if (DrawCurve)
			{
				// Uses the curve colour from the shared palette, not the ColorCurve property.
				e.Display.DrawCurve(_curve, _colours.ColorCurve);
			}
		}

		protected override void Drag(RhinoViewport activeViewport)
		{
			if (Draggable)
			{
				Point3d pointOnDragCurve;
				Point3d pointOnRay;
				// Takes the closest points between the drag curve and the pick ray, so the point
				// cannot leave the drag interval; the parameter is then measured on the full
				// curve.
				_dragCurve.ClosestPoints(new LineCurve(_frustrumLine), out pointOnDragCurve, out pointOnRay);
				_point = pointOnDragCurve;
				_curve.ClosestPoint(_point, out _parameter);
				if (Dragged != null)
				{
					Dragged(this, null);
				}
				_redraw = true;
				return;
			}
		}

		protected override void NotDragging(RhinoViewport activeViewport)
		{
			TestIsOn(_frustrumLine.MinimumDistanceTo(_point) < _sensibilityDistance[activeViewport.Id], out _redraw, ref _isOn);
			double arrowDistance = double.MaxValue;
			double pointDistance = _frustrumLine.ClosestPoint(_point, false).DistanceTo(_point);
			if (_directionLine != Line.Unset)
			{
				arrowDistance = _directionLine.MinimumDistanceTo(_frustrumLine);
			}
			// The arrow is tested only when the ray is not near the point, so the point takes
			// priority when both are close.
			if (!(pointDistance < _sensibilityDistance[activeViewport.Id]) && true == _showDirection)
			{
				TestIsOn(arrowDistance < _sensibilityDistance[activeViewport.Id], out _redraw, ref _isOnDirection);
			}
			if (!_showPoint)
			{
				// A hidden point never counts as hovered.
				_isOn = false;
			}
		}
	}
}
