// Stand-in for RhinoCommon (Rhino's SDK, not served): NURBS curves, held and evaluated by the
// served Rhino3dm package.
extern alias R3;
using System;
using System.Collections.Generic;
using System.Linq;
using R3G = R3::Rhino.Geometry;

namespace Rhino.Geometry
{
  [Serializable]
  public struct ControlPoint
  {
    public ControlPoint(Point3d pt) { Location = pt; Weight = 1.0; }
    public ControlPoint(Point3d pt, double weight) { Location = pt; Weight = weight; }
    public ControlPoint(double x, double y, double z) : this(new Point3d(x, y, z)) { }
    public ControlPoint(double x, double y, double z, double weight) : this(new Point3d(x, y, z), weight) { }
    public Point3d Location { get; set; }
    public double Weight { get; set; }
    public double X => Location.X;
    public double Y => Location.Y;
    public double Z => Location.Z;
    public static ControlPoint Unset => new ControlPoint(Point3d.Unset, RhinoMath.UnsetValue);
  }

  [Serializable]
  public class NurbsCurve : Curve
  {
    internal NurbsCurve(R3G.NurbsCurve native) : base(native) { }
    protected NurbsCurve(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    public NurbsCurve(int degree, int pointCount) : base(new R3G.NurbsCurve(degree, pointCount)) { }
    public NurbsCurve(int dimension, bool rational, int order, int pointCount) : base(new R3G.NurbsCurve(dimension, rational, order, pointCount)) { }
    public NurbsCurve(NurbsCurve other) : base(new R3G.NurbsCurve(other.Nurbs)) { }

    internal R3G.NurbsCurve Nurbs => (R3G.NurbsCurve)m_native;

    public int Order => Nurbs.Order;
    public bool IsRational => Nurbs.IsRational;
    public NurbsCurvePointList Points => new NurbsCurvePointList(this);
    public NurbsCurveKnotList Knots => new NurbsCurveKnotList(this);

    public bool IncreaseDegree(int desiredDegree) => Nurbs.IncreaseDegree(desiredDegree);
    public override NurbsCurve ToNurbsCurve() => new NurbsCurve(this);

    public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points) =>
      R3G.NurbsCurve.Create(periodic, degree, points.Select(p => p.ToR3())) is R3G.NurbsCurve n ? new NurbsCurve(n) : null;
    public static NurbsCurve CreateFromLine(Line line) =>
      R3G.NurbsCurve.CreateFromLine(line.ToR3()) is R3G.NurbsCurve n ? new NurbsCurve(n) : null;
  }

  public sealed class NurbsCurvePointList
  {
    private readonly NurbsCurve m_curve;
    internal NurbsCurvePointList(NurbsCurve curve) { m_curve = curve; }
    public int Count => m_curve.Nurbs.Points.Count;
    public ControlPoint this[int index]
    {
      get { var p = m_curve.Nurbs.Points[index]; return new ControlPoint(p.Location.ToRh(), p.Weight); }
      set => m_curve.Nurbs.Points[index] = new R3G.ControlPoint(value.Location.ToR3(), value.Weight);
    }
    public bool SetPoint(int index, Point3d point) => m_curve.Nurbs.Points.SetPoint(index, point.ToR3());
    public bool SetPoint(int index, Point3d point, double weight) => m_curve.Nurbs.Points.SetPoint(index, point.ToR3(), weight);
  }

  public sealed class NurbsCurveKnotList
  {
    private readonly NurbsCurve m_curve;
    internal NurbsCurveKnotList(NurbsCurve curve) { m_curve = curve; }
    public int Count => m_curve.Nurbs.Knots.Count;
    public double this[int index]
    {
      get => m_curve.Nurbs.Knots[index];
      set => m_curve.Nurbs.Knots[index] = value;
    }
  }
}
