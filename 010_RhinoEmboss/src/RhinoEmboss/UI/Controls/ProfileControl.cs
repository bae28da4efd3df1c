using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rhino.Geometry;
using RhinoEmboss.Kernel;

namespace RhinoEmboss.UI.Controls
{
  /// <summary>
  /// Edits a brush profile: the brush's curve drawn in its unit square, whose control points the
  /// mouse drags. Each drag can be undone.
  /// </summary>
  public class ProfileControl : UserControl
  {
    /// <summary>
    /// Holds a copy of the curve from each press on a control point. It is cleared whenever Brush
    /// is set, so an undo never puts back another brush's curve.
    /// </summary>
    private readonly Stack<Curve> undo = new Stack<Curve>();
    private BrushTemplate brush;
    /// <summary>
    /// Index of the control point being dragged; -1 when none is.
    /// </summary>
    private int dragged = -1;

    public ProfileControl()
    {
      DoubleBuffered = true;
      BackColor = Color.White;
    }

    /// <summary>The brush being edited; its curve changes as the points are dragged.</summary>
    public BrushTemplate Brush
    {
      get { return brush; }
      set
      {
        brush = value;
        undo.Clear();
        Invalidate();
      }
    }

    /// <summary>Puts back the curve before the last drag.</summary>
    public void MakeUndo()
    {
      if (brush == null || undo.Count == 0)
        return;
      brush.Curve = undo.Pop();
      Invalidate();
    }

    /// <summary>Control point positions in the control: the unit square fills it, y upwards.</summary>
    private PointF ToScreen(Point3d p)
    {
      // Scaling by Width - 1 puts 0 and 1 on the first and last pixel. For Width 201, x = 0.5 maps
      // to 100. Y is flipped so that 1 is at the top.
      return new PointF((float)(p.X * (Width - 1)), (float)((1.0 - p.Y) * (Height - 1)));
    }

    private Point3d ToUnit(System.Drawing.Point p)
    {
      // The inverse of ToScreen. A mouse outside the control gives values outside 0 to 1, which
      // OnMouseMove clamps.
      return new Point3d(p.X / (double)(Width - 1), 1.0 - p.Y / (double)(Height - 1), 0.0);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      // Below 2 pixels the scale Width - 1 or Height - 1 is zero or negative, so nothing is drawn.
      if (brush?.Curve == null || Width < 2 || Height < 2)
        return;
      // 100 segments with both ends included give 101 parameters. The result is null when the
      // curve can't be divided, and then only the points are drawn.
      double[] ts = brush.Curve.DivideByCount(100, true);
      if (ts != null)
      {
        PointF[] points = ts.Select(t => ToScreen(brush.Curve.PointAt(t))).ToArray();
        using (Pen pen = new Pen(Color.Brown, 2f))
          e.Graphics.DrawLines(pen, points);
      }
      // Only a NURBS curve has control points to show and drag; any other curve is drawn but can't
      // be edited.
      NurbsCurve nurbs = brush.Curve as NurbsCurve;
      if (nurbs == null)
        return;
      for (int i = 0; i < nurbs.Points.Count; i++)
      {
        PointF p = ToScreen(nurbs.Points[i].Location);
        e.Graphics.FillRectangle(Brushes.SteelBlue, p.X - 3, p.Y - 3, 6, 6);
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      NurbsCurve nurbs = brush?.Curve as NurbsCurve;
      if (nurbs == null)
        return;
      dragged = -1;
      for (int i = 0; i < nurbs.Points.Count; i++)
      {
        PointF p = ToScreen(nurbs.Points[i].Location);
        // The hit box reaches 5 pixels either way from the point. Where points overlap, the lowest
        // index wins.
        if (System.Math.Abs(p.X - e.X) <= 5 && System.Math.Abs(p.Y - e.Y) <= 5)
        {
          dragged = i;
          // The copy is pushed on the press, before any move, so an undo restores the shape from
          // before the drag, even when the mouse never moved.
          undo.Push(nurbs.DuplicateCurve());
          break;
        }
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      NurbsCurve nurbs = brush?.Curve as NurbsCurve;
      if (dragged < 0 || nurbs == null)
        return;
      Point3d p = ToUnit(e.Location);
      // Clamped to the unit square, with z kept at 0, so a point dragged outside the control stays
      // on its edge.
      nurbs.Points.SetPoint(dragged, new Point3d(System.Math.Max(0, System.Math.Min(1, p.X)), System.Math.Max(0, System.Math.Min(1, p.Y)), 0.0));
      Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      dragged = -1;
    }
  }
}
