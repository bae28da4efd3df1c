// Stand-in for RhinoCommon (Rhino's SDK, not served): a line segment.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Line : IEquatable<Line>
  {
    public Line(Point3d from, Point3d to) { From = from; To = to; }
    public Line(Point3d start, Vector3d span) { From = start; To = start + span; }
    public Line(Point3d start, Vector3d direction, double length)
    {
      var d = direction; if (!d.Unitize()) d = Vector3d.ZAxis;
      From = start; To = start + d * length;
    }
    public Line(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }

    public Point3d From { get; set; }
    public Point3d To { get; set; }
    public double FromX { get => From.X; set => From = new Point3d(value, From.Y, From.Z); }
    public double FromY { get => From.Y; set => From = new Point3d(From.X, value, From.Z); }
    public double FromZ { get => From.Z; set => From = new Point3d(From.X, From.Y, value); }

    public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);
    public bool IsValid => From.IsValid && To.IsValid && From != To;
    public double Length
    {
      get => From.DistanceTo(To);
      set { var d = UnitTangent; To = From + d * value; }
    }
    public Vector3d Direction => To - From;
    public Vector3d UnitTangent { get { var d = Direction; d.Unitize(); return d; } }
    public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });

    public Point3d PointAt(double t) => From + (To - From) * t;
    public double ClosestParameter(Point3d testPoint)
    {
      var d = Direction;
      double dd = d * d;
      return dd > 0 ? ((testPoint - From) * d) / dd : 0.0;
    }
    public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
    {
      double t = ClosestParameter(testPoint);
      if (limitToFiniteSegment) t = Math.Max(0.0, Math.Min(1.0, t));
      return PointAt(t);
    }
    public double DistanceTo(Point3d testPoint, bool limitToFiniteSegment) => ClosestPoint(testPoint, limitToFiniteSegment).DistanceTo(testPoint);
    public double MinimumDistanceTo(Point3d testPoint) => DistanceTo(testPoint, true);
    public double MinimumDistanceTo(Line testLine)
    {
      if (Intersect.Intersection.LineLine(this, testLine, out double a, out double b, 0.0, true))
        return PointAt(a).DistanceTo(testLine.PointAt(b));
      return Math.Min(Math.Min(MinimumDistanceTo(testLine.From), MinimumDistanceTo(testLine.To)),
                      Math.Min(testLine.MinimumDistanceTo(From), testLine.MinimumDistanceTo(To)));
    }
    public void Flip() { var t = From; From = To; To = t; }
    public bool Transform(Transform xform) { From = xform * From; To = xform * To; return true; }
    public NurbsCurve ToNurbsCurve() => NurbsCurve.CreateFromLine(this);
    public bool EpsilonEquals(Line other, double epsilon) => From.EpsilonEquals(other.From, epsilon) && To.EpsilonEquals(other.To, epsilon);

    public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
    public static bool operator !=(Line a, Line b) => !(a == b);
    public bool Equals(Line other) => this == other;
    public override bool Equals(object obj) => obj is Line l && this == l;
    public override int GetHashCode() => From.GetHashCode() ^ (To.GetHashCode() * 397);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", From, To);
  }
}
