// Stand-in for RhinoCommon (Rhino's SDK, not served): intersections.
using System;

namespace Rhino.Geometry.Intersect
{
  public static class Intersection
  {
    /// <summary>Parameters of the closest points of two lines; false when they are parallel, or when
    /// limited to the segments and the closest points are farther apart than tolerance.</summary>
    public static bool LineLine(Line lineA, Line lineB, out double a, out double b, double tolerance, bool finiteSegments)
    {
      a = b = 0;
      Vector3d u = lineA.Direction, v = lineB.Direction, w = lineA.From - lineB.From;
      double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w;
      double den = uu * vv - uv * uv;
      if (uu <= 0 || vv <= 0 || Math.Abs(den) <= RhinoMath.ZeroTolerance * uu * vv) return false;
      a = (uv * vw - vv * uw) / den;
      b = (uu * vw - uv * uw) / den;
      if (finiteSegments)
      {
        a = Math.Max(0, Math.Min(1, a));
        b = Math.Max(0, Math.Min(1, b));
        if (tolerance > 0 && lineA.PointAt(a).DistanceTo(lineB.PointAt(b)) > tolerance) return false;
      }
      return true;
    }
    public static bool LineLine(Line lineA, Line lineB, out double a, out double b) => LineLine(lineA, lineB, out a, out b, 0.0, false);
    /// <summary>Parameter on the (infinite) line where it meets the plane; false when they are parallel.</summary>
    public static bool LinePlane(Line line, Plane plane, out double lineParameter)
    {
      lineParameter = 0;
      double d = line.Direction * plane.ZAxis;
      if (Math.Abs(d) <= RhinoMath.ZeroTolerance * line.Direction.Length) return false;
      lineParameter = ((plane.Origin - line.From) * plane.ZAxis) / d;
      return true;
    }
  }
}
