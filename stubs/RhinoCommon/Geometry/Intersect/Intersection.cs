// Stand-in for RhinoCommon (Rhino's SDK, not served): intersections. Lines and planes meet by plain
// algebra; curves, meshes and breps are intersected numerically: their polylines, grids or triangles
// give first guesses that Newton steps refine to the tolerance.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
  /// <summary>One intersection. An overlap is reported by the event at its start.</summary>
  public class IntersectionEvent
  {
    internal IntersectionEvent(Point3d pointA, double parameterA, double parameterB) { PointA = pointA; ParameterA = parameterA; ParameterB = parameterB; }
    public Point3d PointA { get; }
    public double ParameterA { get; }
    public double ParameterB { get; }
  }

  /// <summary>Intersection events, in the order of their parameters on the first curve.</summary>
  public class CurveIntersections : IEnumerable<IntersectionEvent>
  {
    private readonly List<IntersectionEvent> m_events;
    internal CurveIntersections(IEnumerable<IntersectionEvent> events) { m_events = events.OrderBy(e => e.ParameterA).ToList(); }
    public int Count => m_events.Count;
    public IntersectionEvent this[int index] => m_events[index];
    public IEnumerator<IntersectionEvent> GetEnumerator() => m_events.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public static partial class Intersection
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

    /// <summary>The point on all three planes; false (and Point3d.Unset) when two are parallel.</summary>
    public static bool PlanePlanePlane(Plane planeA, Plane planeB, Plane planeC, out Point3d intersectionPoint)
    {
      intersectionPoint = Point3d.Unset;
      Vector3d a = planeA.Normal, b = planeB.Normal, c = planeC.Normal;
      double det = a * Vector3d.CrossProduct(b, c);
      if (Math.Abs(det) <= RhinoMath.ZeroTolerance) return false;
      double da = a * (Vector3d)planeA.Origin, db = b * (Vector3d)planeB.Origin, dc = c * (Vector3d)planeC.Origin;
      intersectionPoint = (Point3d)((da * Vector3d.CrossProduct(b, c) + db * Vector3d.CrossProduct(c, a) + dc * Vector3d.CrossProduct(a, b)) / det);
      return true;
    }

    /// <summary>The line where two planes meet: it runs along planeB's normal crossed with planeA's,
    /// one unit long, from its point nearest the middle of the two origins; false when parallel.</summary>
    public static bool PlanePlane(Plane planeA, Plane planeB, out Line intersectionLine)
    {
      intersectionLine = Line.Unset;
      var d = Vector3d.CrossProduct(planeB.Normal, planeA.Normal);
      if (!d.Unitize()) return false;
      var middle = new Plane((Point3d)(0.5 * ((Vector3d)planeA.Origin + (Vector3d)planeB.Origin)), d);
      if (!PlanePlanePlane(planeA, planeB, middle, out Point3d from)) return false;
      intersectionLine = new Line(from, d);
      return true;
    }

    /// <summary>Where the segment passes through the mesh's faces, ordered along the line; null when
    /// it misses. faceIds holds the face of each point.</summary>
    public static Point3d[] MeshLine(Mesh mesh, Line line, out int[] faceIds)
    {
      faceIds = null;
      if (mesh == null) return null;
      var hits = new List<Tuple<double, int>>();
      var v = mesh.m_vertices;
      for (int f = 0; f < mesh.m_faces.Count; f++)
      {
        var face = mesh.m_faces[f];
        if (SegmentTriangle(line.From, line.To, v[face.A], v[face.B], v[face.C], 0, out double t, out _, out _) ||
            (face.IsQuad && SegmentTriangle(line.From, line.To, v[face.A], v[face.C], v[face.D], 0, out t, out _, out _)))
          hits.Add(Tuple.Create(t, f));
      }
      if (hits.Count == 0) return null;
      hits.Sort((x, y) => x.Item1.CompareTo(y.Item1));
      faceIds = hits.Select(h => h.Item2).ToArray();
      return hits.Select(h => line.PointAt(h.Item1)).ToArray();
    }

    /// <summary>Möller-Trumbore: the segment parameter t in [0, 1] and barycentric u, v of the hit,
    /// the triangle widened by margin (a fraction of its size).</summary>
    internal static bool SegmentTriangle(Point3d p0, Point3d p1, Point3d a, Point3d b, Point3d c, double margin, out double t, out double u, out double v)
    {
      t = u = v = 0;
      Vector3d d = p1 - p0, e1 = b - a, e2 = c - a, h = Vector3d.CrossProduct(d, e2);
      double det = e1 * h;
      if (Math.Abs(det) <= 1e-300 || Math.Abs(det) <= 1e-14 * d.Length * e1.Length * e2.Length) return false;
      var s = p0 - a;
      u = (s * h) / det;
      var q = Vector3d.CrossProduct(s, e1);
      v = (d * q) / det;
      t = (e2 * q) / det;
      return u >= -margin && v >= -margin && u + v <= 1 + margin && t >= -margin && t <= 1 + margin;
    }

    /// <summary>Where the curve meets the plane, as points (ParameterB is the plane's x coordinate)
    /// and as overlaps reported at their start; null when there are none.</summary>
    public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
    {
      if (curve == null || !plane.IsValid) return null;
      tolerance = Math.Max(tolerance, RhinoMath.ZeroTolerance);
      Func<double, double> f = t => plane.DistanceTo(curve.PointAt(t));
      var ts = curve.SampleParameters(16);
      var fs = ts.Select(f).ToArray();
      var hits = new List<double>();
      for (int i = 0; i < ts.Count; i++)
      {
        bool near = Math.Abs(fs[i]) <= tolerance;
        if (near && i + 1 < ts.Count && Math.Abs(fs[i + 1]) <= tolerance && Math.Abs(f(0.5 * (ts[i] + ts[i + 1]))) <= tolerance)
        {
          if (i == 0 || !(Math.Abs(fs[i - 1]) <= tolerance)) hits.Add(ts[i]);  // start of an overlap
          continue;
        }
        if (near && !(i > 0 && Math.Abs(fs[i - 1]) <= tolerance)) { hits.Add(ts[i]); continue; }
        if (i + 1 < ts.Count && !near && !(Math.Abs(fs[i + 1]) <= tolerance) && fs[i] * fs[i + 1] < 0)
        {
          // Regula falsi (Illinois) on the sign change.
          double a = ts[i], b = ts[i + 1], fa = fs[i], fb = fs[i + 1], t = a;
          for (int k = 0; k < 100; k++)
          {
            t = (a * fb - b * fa) / (fb - fa);
            double ft = f(t);
            if (Math.Abs(ft) <= 1e-3 * tolerance || b - a <= 1e-15 * (Math.Abs(a) + 1)) break;
            if (ft * fb < 0) { a = b; fa = fb; } else fa *= 0.5;
            b = t; fb = ft;
          }
          hits.Add(t);
        }
        else if (!near && i > 0 && i + 1 < ts.Count && Math.Abs(fs[i]) < Math.Abs(fs[i - 1]) && Math.Abs(fs[i]) <= Math.Abs(fs[i + 1]) && fs[i - 1] * fs[i + 1] > 0)
        {
          // A touch between samples: golden section on |f|.
          double a = ts[i - 1], b = ts[i + 1], g = (Math.Sqrt(5) - 1) / 2;
          for (int k = 0; k < 80; k++)
          {
            double x1 = b - g * (b - a), x2 = a + g * (b - a);
            if (Math.Abs(f(x1)) < Math.Abs(f(x2))) b = x2; else a = x1;
          }
          double t = 0.5 * (a + b);
          if (Math.Abs(f(t)) <= tolerance) hits.Add(t);
        }
      }
      var events = new List<IntersectionEvent>();
      foreach (var t in hits.OrderBy(x => x))
      {
        if (events.Count > 0 && Math.Abs(t - events[events.Count - 1].ParameterA) <= 1e-9 * (curve.Domain.Length + 1)) continue;
        var p = curve.PointAt(t);
        plane.ClosestParameter(p, out double s, out _);
        events.Add(new IntersectionEvent(p, t, s));
      }
      return events.Count == 0 ? null : new CurveIntersections(events);
    }

    /// <summary>Where two curves come within tolerance of each other. An overlap (a stretch of
    /// curveA within overlapTolerance of curveB) is reported by the event at its start.</summary>
    public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
    {
      var hits = CurveHits(curveA, curveB, tolerance, false);
      overlapTolerance = Math.Max(overlapTolerance, Math.Max(tolerance, RhinoMath.ZeroTolerance));
      var events = new List<IntersectionEvent>();
      for (int i = 0; i < hits.Count; i++)
      {
        if (i > 0)
        {
          var mid = curveA.PointAt(0.5 * (hits[i - 1][0] + hits[i][0]));
          if (curveB.ClosestPoint(mid, out double tb) && curveB.PointAt(tb).DistanceTo(mid) <= overlapTolerance) continue;
        }
        events.Add(new IntersectionEvent(curveA.PointAt(hits[i][0]), hits[i][0], hits[i][1]));
      }
      return new CurveIntersections(events);
    }

    /// <summary>Where the curve crosses itself: ParameterA is the earlier of the two parameters.</summary>
    public static CurveIntersections CurveSelf(Curve curve, double tolerance) =>
      new CurveIntersections(CurveHits(curve, curve, tolerance, true).Select(h => new IntersectionEvent(curve.PointAt(h[0]), h[0], h[1])));

    /// <summary>Pairs {s, t} where a(s) and b(t) are within tolerance, sorted by s: every pair of
    /// polyline segments within reach seeds Gauss-Newton steps on |a(s) - b(t)|.</summary>
    private static List<double[]> CurveHits(Curve a, Curve b, double tolerance, bool self)
    {
      var hits = new List<double[]>();
      if (a == null || b == null || !a.IsValid || !b.IsValid) return hits;
      tolerance = Math.Max(tolerance, RhinoMath.ZeroTolerance);
      Func<Curve, List<double>> sample = c => c.SampleParameters(16);
      List<double> sa = sample(a), sb = self ? sa : sample(b);
      Point3d[] pa = sa.Select(a.PointAt).ToArray(), pb = self ? pa : sb.Select(b.PointAt).ToArray();
      Func<Curve, List<double>, Point3d[], double[]> reach = (c, ts, ps) => Enumerable.Range(0, ts.Count - 1).Select(i =>
        2 * c.PointAt(0.5 * (ts[i] + ts[i + 1])).DistanceTo(0.5 * (ps[i] + ps[i + 1])) + 0.05 * ps[i].DistanceTo(ps[i + 1])).ToArray();
      double[] ra = reach(a, sa, pa), rb = self ? ra : reach(b, sb, pb);
      double lengthA = a.Domain.Length, lengthB = b.Domain.Length;
      for (int i = 0; i + 1 < sa.Count; i++)
        for (int j = self ? i + 2 : 0; j + 1 < sb.Count; j++)
        {
          if (self && a.IsClosed && i == 0 && j == sb.Count - 2) continue;
          Line la = new Line(pa[i], pa[i + 1]), lb = new Line(pb[j], pb[j + 1]);
          double ua, ub;
          if (!LineLine(la, lb, out ua, out ub, 0, true))
          {
            ua = 0.5; ub = lb.ClosestParameter(la.PointAt(ua));
            ub = Math.Max(0, Math.Min(1, ub));
          }
          if (la.PointAt(ua).DistanceTo(lb.PointAt(ub)) > tolerance + ra[i] + rb[j]) continue;
          double s = sa[i] + ua * (sa[i + 1] - sa[i]), t = sb[j] + ub * (sb[j + 1] - sb[j]);
          if (!Converge(a, b, ref s, ref t, tolerance)) continue;
          if (self)
          {
            if (s > t) { var x = s; s = t; t = x; }
            if (t - s <= 1e-7 * lengthA || (a.IsClosed && s - a.Domain.Min <= 1e-7 * lengthA && a.Domain.Max - t <= 1e-7 * lengthA)) continue;
            // A crossing has a loop between its parameters; a cusp or a stretch within tolerance has none.
            var at = a.PointAt(s);
            if (Enumerable.Range(1, 7).All(k => a.PointAt(s + (t - s) * k / 8).DistanceTo(at) <= 2 * tolerance)) continue;
          }
          if (!hits.Any(h => Math.Abs(h[0] - s) <= 1e-8 * (lengthA + 1) && Math.Abs(h[1] - t) <= 1e-8 * (lengthB + 1))) hits.Add(new[] { s, t });
        }
      return hits.OrderBy(h => h[0]).ToList();
    }

    /// <summary>Gauss-Newton steps (slightly damped) towards a(s) = b(t), kept in the domains; true
    /// when the points end within tolerance.</summary>
    private static bool Converge(Curve a, Curve b, ref double s, ref double t, double tolerance)
    {
      Interval da = a.Domain, db = b.Domain;
      for (int k = 0; k < 50; k++)
      {
        Vector3d[] A = a.DerivativeAt(s, 1), B = b.DerivativeAt(t, 1);
        var r = A[0] - B[0];
        double p = A[1] * A[1], q = -(A[1] * B[1]), w = B[1] * B[1], g1 = -(A[1] * r), g2 = B[1] * r;
        double damp = 1e-12 * (p + w);
        p += damp; w += damp;
        double det = p * w - q * q;
        if (!(Math.Abs(det) > 0)) break;
        double ns = Math.Max(da.Min, Math.Min(da.Max, s + (g1 * w - q * g2) / det));
        double nt = Math.Max(db.Min, Math.Min(db.Max, t + (p * g2 - q * g1) / det));
        bool done = Math.Abs(ns - s) <= 1e-15 * (Math.Abs(s) + 1) && Math.Abs(nt - t) <= 1e-15 * (Math.Abs(t) + 1);
        s = ns; t = nt;
        if (done) break;
      }
      return a.PointAt(s).DistanceTo(b.PointAt(t)) <= tolerance;
    }

    /// <summary>Where the curve passes through the brep's faces (trims are not taken into account):
    /// curve segments crossing the triangles of a grid on each face seed Newton steps on
    /// curve(t) = face(u, v). Overlaps are not found: overlapCurves is empty.</summary>
    public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints)
    {
      overlapCurves = new Curve[0];
      intersectionPoints = new Point3d[0];
      if (curve == null || brep == null || !curve.IsValid) return false;
      tolerance = Math.Max(tolerance, RhinoMath.ZeroTolerance);
      var ts = curve.SampleParameters(16);
      var pc = ts.Select(curve.PointAt).ToArray();
      var hits = new List<double>();
      foreach (var face in brep.Faces)
      {
        Interval du = face.Domain(0), dv = face.Domain(1);
        int nu = Math.Min(64, face.SpanCount(0) * (face.Degree(0) > 1 ? 8 : 2)), nv = Math.Min(64, face.SpanCount(1) * (face.Degree(1) > 1 ? 8 : 2));
        var grid = new Point3d[nu + 1, nv + 1];
        for (int i = 0; i <= nu; i++) for (int j = 0; j <= nv; j++) grid[i, j] = face.PointAt(du.ParameterAt(i / (double)nu), dv.ParameterAt(j / (double)nv));
        for (int k = 0; k + 1 < ts.Count; k++)
          for (int i = 0; i < nu; i++)
            for (int j = 0; j < nv; j++)
              for (int half = 0; half < 2; half++)
              {
                // Triangles (i,j)(i+1,j)(i+1,j+1) and (i,j)(i+1,j+1)(i,j+1) of the grid cell.
                Point3d a = grid[i, j], b = half == 0 ? grid[i + 1, j] : grid[i + 1, j + 1], c = half == 0 ? grid[i + 1, j + 1] : grid[i, j + 1];
                if (!SegmentTriangle(pc[k], pc[k + 1], a, b, c, 0.05, out double st, out double bu, out double bv)) continue;
                double x = half == 0 ? bu + bv : bu, y = half == 0 ? bv : bu + bv;
                double t = ts[k] + st * (ts[k + 1] - ts[k]), u = du.ParameterAt((i + x) / nu), v = dv.ParameterAt((j + y) / nv);
                if (ConvergeSurface(curve, face, ref t, ref u, ref v, tolerance) && !hits.Any(h => Math.Abs(h - t) <= 1e-8 * (curve.Domain.Length + 1))) hits.Add(t);
              }
      }
      intersectionPoints = hits.OrderBy(t => t).Select(curve.PointAt).ToArray();
      return true;
    }

    /// <summary>Newton steps on curve(t) - surface(u, v) = 0 (least squares), kept in the domains.</summary>
    private static bool ConvergeSurface(Curve curve, Surface surface, ref double t, ref double u, ref double v, double tolerance)
    {
      Interval dt = curve.Domain, du = surface.Domain(0), dv = surface.Domain(1);
      for (int k = 0; k < 50; k++)
      {
        var c = curve.DerivativeAt(t, 1);
        if (!surface.m_native.Evaluate(u, v, 1, out var sp, out var sd) || sd == null || sd.Length < 2) return false;
        Vector3d su = sd[0].ToRh(), sv = sd[1].ToRh(), r = c[0] - (Vector3d)sp.ToRh();
        // Solve [c', -su, -sv] (dt, du, dv) = -r by the normal equations.
        var cols = new[] { c[1], -su, -sv };
        var m = new double[3, 4];
        for (int i = 0; i < 3; i++)
        {
          for (int j = 0; j < 3; j++) m[i, j] = cols[i] * cols[j] + (i == j ? 1e-14 * (cols[i] * cols[i]) : 0);
          m[i, 3] = -(cols[i] * r);
        }
        var x = Solve3(m);
        if (x == null) return false;
        double nt = Math.Max(dt.Min, Math.Min(dt.Max, t + x[0])), nu = Math.Max(du.Min, Math.Min(du.Max, u + x[1])), nv = Math.Max(dv.Min, Math.Min(dv.Max, v + x[2]));
        bool done = Math.Abs(nt - t) <= 1e-15 * (Math.Abs(t) + 1) && Math.Abs(nu - u) <= 1e-15 * (Math.Abs(u) + 1) && Math.Abs(nv - v) <= 1e-15 * (Math.Abs(v) + 1);
        t = nt; u = nu; v = nv;
        if (done) break;
      }
      return curve.PointAt(t).DistanceTo(surface.PointAt(u, v)) <= tolerance;
    }

    /// <summary>Gaussian elimination with partial pivoting of a 3x3 system given as [A | b].</summary>
    private static double[] Solve3(double[,] m)
    {
      for (int col = 0; col < 3; col++)
      {
        int pivot = col;
        for (int r = col + 1; r < 3; r++) if (Math.Abs(m[r, col]) > Math.Abs(m[pivot, col])) pivot = r;
        if (!(Math.Abs(m[pivot, col]) > 1e-300)) return null;
        for (int c = 0; c < 4; c++) { var x = m[col, c]; m[col, c] = m[pivot, c]; m[pivot, c] = x; }
        for (int r = col + 1; r < 3; r++)
        {
          double factor = m[r, col] / m[col, col];
          for (int c = col; c < 4; c++) m[r, c] -= factor * m[col, c];
        }
      }
      var result = new double[3];
      for (int r = 2; r >= 0; r--)
      {
        double sum = m[r, 3];
        for (int c = r + 1; c < 3; c++) sum -= m[r, c] * result[c];
        result[r] = sum / m[r, r];
      }
      return result;
    }
  }
}
