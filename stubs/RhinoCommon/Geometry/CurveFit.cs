// Stand-in for RhinoCommon (Rhino's SDK, not served): curves through points, rebuilt curves and the
// distances between curves. Rhino's own fitting is not served: curves through points are global
// B-spline interpolation (knots averaged from the chosen parameterization, or, with end tangents, at
// the parameters); a rebuild is a least-squares fit with uniform knots, its samples twice moved to
// their nearest parameters and fitted again; closest points and distances
// are found by sampling and refined by alternating projections.
extern alias R3;
using System;
using System.Collections.Generic;
using System.Linq;
using R3G = R3::Rhino.Geometry;

namespace Rhino.Geometry
{
  public enum CurveKnotStyle { Uniform = 0, Chord = 1, ChordSquareRoot = 2, UniformPeriodic = 3, ChordPeriodic = 4, ChordSquareRootPeriodic = 5 }

  public abstract partial class Curve
  {
    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => CreateInterpolatedCurve(points, degree, CurveKnotStyle.Uniform);
    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots) =>
      CreateInterpolatedCurve(points, degree, knots, Vector3d.Unset, Vector3d.Unset);
    /// <summary>The curve through the points; with both end tangents set (degree 3), it leaves and arrives along them.</summary>
    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots, Vector3d startTangent, Vector3d endTangent)
    {
      var q = points?.ToList();
      if (q == null || q.Count < 2 || degree < 1) return null;
      int n = q.Count - 1;
      // parameters 0..1 by the knot style
      var u = new double[n + 1];
      for (int i = 1; i <= n; i++)
      {
        double d = q[i].DistanceTo(q[i - 1]);
        u[i] = u[i - 1] + (knots == CurveKnotStyle.Chord || knots == CurveKnotStyle.ChordPeriodic ? d :
                           knots == CurveKnotStyle.ChordSquareRoot || knots == CurveKnotStyle.ChordSquareRootPeriodic ? Math.Sqrt(d) : 1.0);
      }
      if (u[n] <= 0) return null;
      for (int i = 1; i <= n; i++) u[i] /= u[n];

      bool tangents = degree == 3 && startTangent.IsValid && endTangent.IsValid && !startTangent.IsZero && !endTangent.IsZero;
      int p = tangents ? 3 : Math.Min(degree, n);
      if (p == 1) return new PolylineCurve(q);
      var knotList = new List<double>();
      for (int i = 0; i <= p; i++) knotList.Add(0);
      if (tangents) for (int i = 1; i < n; i++) knotList.Add(u[i]);
      else for (int j = 1; j <= n - p; j++) knotList.Add(Enumerable.Range(j, p).Average(i => u[i]));
      for (int i = 0; i <= p; i++) knotList.Add(1);
      var U = knotList.ToArray();
      int count = U.Length - p - 1;

      // rows: interpolation at every parameter, and with tangents the two end derivatives
      var a = new double[count, count];
      var b = new Vector3d[count];
      int row = 0;
      for (int k = 0; k <= n; k++)
      {
        var basis = Basis(U, p, u[k], count);
        for (int j = 0; j < count; j++) a[row, j] = basis[j];
        b[row++] = (Vector3d)q[k];
        if (tangents && (k == 0 || k == n))
        {
          double chord = 0;
          for (int i = 1; i <= n; i++) chord += q[i].DistanceTo(q[i - 1]);
          var t = k == 0 ? startTangent : endTangent;
          t.Unitize();
          // C'(0) = p / U[p+1] (P1 - P0); C'(1) = p / (1 - U[count-1]) (Pn - Pn-1)
          if (k == 0) { double s = p / U[p + 1]; a[row, 0] = -s; a[row, 1] = s; }
          else { double s = p / (1 - U[count - 1]); a[row, count - 2] = -s; a[row, count - 1] = s; }
          b[row++] = chord * t;
        }
      }
      var cps = Solve(a, b);
      if (cps == null) return null;
      return FromControlPoints(p, cps, U);
    }

    /// <summary>A curve of the given degree and point count fitted to the curve by least squares with uniform knots,
    /// ends kept; with preserveTangents the second and next to last points lie on the end tangents.</summary>
    public NurbsCurve Rebuild(int pointCount, int degree, bool preserveTangents)
    {
      if (!IsValid || degree < 1 || pointCount < degree + 1) return null;
      int p = degree, count = pointCount, samples = Math.Max(8 * count, 64);
      var dom = Domain;
      var U = new double[count + p + 1];
      for (int i = 0; i < U.Length; i++) U[i] = i <= p ? 0 : i >= count ? 1 : (i - p) / (double)(count - p);
      // sample by arc length so the parameters match a uniform speed
      var ts = DivideByCount(samples, true) ?? Enumerable.Range(0, samples + 1).Select(i => dom.ParameterAt(i / (double)samples)).ToArray();
      if (IsClosed) ts = ts.Concat(new[] { dom.Max }).ToArray();
      var pts = ts.Select(PointAt).ToArray();
      var prm = Enumerable.Range(0, pts.Length).Select(i => i / (double)(pts.Length - 1)).ToArray();
      Point3d p0 = pts[0], pn = pts[pts.Length - 1];
      Vector3d[] inner = null;
      // a fit, then twice the samples moved to their nearest parameters on it and fitted again
      for (int pass = 0; pass < 3; pass++)
      {
        if (pass > 0)
        {
          var fit = FromControlPoints(p, new[] { (Vector3d)p0 }.Concat(inner).Concat(new[] { (Vector3d)pn }).ToArray(), U);
          for (int k = 1; k < pts.Length - 1; k++) if (fit.ClosestPoint(pts[k], out double t)) prm[k] = t;
        }
        // normal equations for the inner points, the end points fixed
        int m = count - 2;
        var a = new double[m, m];
        var b = new Vector3d[m];
        for (int k = 1; k < pts.Length - 1; k++)
        {
          var basis = Basis(U, p, prm[k], count);
          var r = (Vector3d)pts[k] - basis[0] * (Vector3d)p0 - basis[count - 1] * (Vector3d)pn;
          for (int i = 0; i < m; i++)
          {
            if (basis[i + 1] == 0) continue;
            for (int j = 0; j < m; j++) a[i, j] += basis[i + 1] * basis[j + 1];
            b[i] += basis[i + 1] * r;
          }
        }
        inner = m > 0 ? Solve(a, b) : new Vector3d[0];
        if (inner == null) return null;
      }
      var cps = new[] { (Vector3d)p0 }.Concat(inner).Concat(new[] { (Vector3d)pn }).ToArray();
      if (preserveTangents && count > 3)
      {
        Vector3d t0 = TangentAt(dom.Min), t1 = TangentAt(dom.Max);
        cps[1] = cps[0] + Math.Max(0, (cps[1] - cps[0]) * t0) * t0;
        cps[count - 2] = cps[count - 1] - Math.Max(0, (cps[count - 1] - cps[count - 2]) * t1) * t1;
      }
      var curve = FromControlPoints(p, cps, U);
      curve.Domain = dom;
      return curve;
    }

    /// <summary>The circle the curve is, within the tolerance.</summary>
    public bool TryGetCircle(out Circle circle, double tolerance)
    {
      bool rc = m_native.TryGetCircle(out R3G.Circle c, tolerance);
      circle = rc ? new Circle(c.Plane.ToRh(), c.Radius) : Circle.Unset;
      return rc;
    }
    /// <summary>The ellipse the curve is, within the tolerance.</summary>
    public bool TryGetEllipse(out Ellipse ellipse, double tolerance)
    {
      bool rc = m_native.TryGetEllipse(out R3G.Ellipse e, tolerance);
      ellipse = rc ? new Ellipse(e.Plane.ToRh(), e.Radius1, e.Radius2) : new Ellipse(Plane.Unset, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
      return rc;
    }

    /// <summary>The length of the part of the curve over the subdomain.</summary>
    public double GetLength(Interval subdomain)
    {
      double t0 = Math.Max(Domain.Min, subdomain.Min), t1 = Math.Min(Domain.Max, subdomain.Max);
      if (!(t1 > t0)) return 0;
      return t0 == Domain.Min && t1 == Domain.Max ? GetLength() : Trim(t0, t1)?.GetLength() ?? 0;
    }

    /// <summary>The pair of points, one on each curve, that are nearest each other.</summary>
    public bool ClosestPoints(Curve otherCurve, out Point3d pointOnThisCurve, out Point3d pointOnOtherCurve)
    {
      pointOnThisCurve = pointOnOtherCurve = Point3d.Unset;
      if (otherCurve == null || !IsValid || !otherCurve.IsValid) return false;
      var sa = SampleParameters(16);
      var sb = otherCurve.SampleParameters(16);
      var pa = sa.Select(PointAt).ToArray();
      var pb = sb.Select(otherCurve.PointAt).ToArray();
      double best = double.MaxValue, ta = 0, tb = 0;
      for (int i = 0; i < pa.Length; i++)
        for (int j = 0; j < pb.Length; j++)
        {
          double d = pa[i].DistanceToSquared(pb[j]);
          if (d < best) { best = d; ta = sa[i]; tb = sb[j]; }
        }
      for (int k = 0; k < 100; k++)
      {
        if (!otherCurve.ClosestPoint(PointAt(ta), out double nb) || !ClosestPoint(otherCurve.PointAt(nb), out double na)) break;
        bool done = Math.Abs(na - ta) < 1e-12 * (1 + Math.Abs(ta)) && Math.Abs(nb - tb) < 1e-12 * (1 + Math.Abs(tb));
        ta = na; tb = nb;
        if (done) break;
      }
      pointOnThisCurve = PointAt(ta);
      pointOnOtherCurve = otherCurve.PointAt(tb);
      return true;
    }

    /// <summary>The nearest points between the curve and the nearest of the curves and points given.</summary>
    public bool ClosestPoints(IEnumerable<GeometryBase> geometry, out Point3d pointOnCurve, out Point3d pointOnObject, out int whichGeometry)
    {
      pointOnCurve = pointOnObject = Point3d.Unset;
      whichGeometry = -1;
      double best = double.MaxValue;
      int index = 0;
      foreach (var g in geometry ?? Enumerable.Empty<GeometryBase>())
      {
        Point3d a = Point3d.Unset, b = Point3d.Unset;
        if (g is Curve c) ClosestPoints(c, out a, out b);
        else if (g is Point pt && ClosestPoint(pt.Location, out double t)) { a = PointAt(t); b = pt.Location; }
        if (a.IsValid && a.DistanceTo(b) < best) { best = a.DistanceTo(b); pointOnCurve = a; pointOnObject = b; whichGeometry = index; }
        index++;
      }
      return whichGeometry >= 0;
    }

    /// <summary>The largest and smallest distances from either curve to the other, sampled along both and refined
    /// by closest points, with the parameters where they occur.</summary>
    public static bool GetDistancesBetweenCurves(Curve curveA, Curve curveB, double tolerance,
      out double maxDistance, out double maxDistanceParameterA, out double maxDistanceParameterB,
      out double minDistance, out double minDistanceParameterA, out double minDistanceParameterB)
    {
      maxDistance = maxDistanceParameterA = maxDistanceParameterB = minDistance = minDistanceParameterA = minDistanceParameterB = RhinoMath.UnsetValue;
      if (curveA == null || curveB == null || !curveA.IsValid || !curveB.IsValid) return false;
      double max = -1, min = double.MaxValue;
      foreach (var pass in new[] { false, true })
      {
        Curve from = pass ? curveB : curveA, to = pass ? curveA : curveB;
        foreach (var t in from.SampleParameters(32))
        {
          if (!to.ClosestPoint(from.PointAt(t), out double s)) continue;
          double d = from.PointAt(t).DistanceTo(to.PointAt(s));
          double ta = pass ? s : t, tb = pass ? t : s;
          if (d > max) { max = d; maxDistanceParameterA = ta; maxDistanceParameterB = tb; }
          if (d < min) { min = d; minDistanceParameterA = ta; minDistanceParameterB = tb; }
        }
      }
      if (max < 0) return false;
      if (curveA.ClosestPoints(curveB, out var pa, out var pb) && pa.DistanceTo(pb) < min)
      {
        min = pa.DistanceTo(pb);
        curveA.ClosestPoint(pa, out minDistanceParameterA);
        curveB.ClosestPoint(pb, out minDistanceParameterB);
      }
      maxDistance = max; minDistance = min;
      return true;
    }

    /// <summary>The B-spline basis functions of degree p on the full knot vector U at t (the last span is closed at the end).</summary>
    private static double[] Basis(double[] U, int p, double t, int count)
    {
      var n = new double[U.Length - 1];
      for (int i = 0; i < n.Length; i++)
        n[i] = (t >= U[i] && t < U[i + 1]) || (t == U[U.Length - 1] && U[i] < U[i + 1] && U[i + 1] == t) ? 1 : 0;
      for (int d = 1; d <= p; d++)
        for (int i = 0; i + d < n.Length; i++)
        {
          double left = U[i + d] > U[i] ? (t - U[i]) / (U[i + d] - U[i]) * n[i] : 0;
          double right = U[i + d + 1] > U[i + 1] ? (U[i + d + 1] - t) / (U[i + d + 1] - U[i + 1]) * n[i + 1] : 0;
          n[i] = left + right;
        }
      return n.Take(count).ToArray();
    }

    /// <summary>Solves a x = b by Gaussian elimination with partial pivoting; null when singular.</summary>
    private static Vector3d[] Solve(double[,] a, Vector3d[] b)
    {
      int n = b.Length;
      a = (double[,])a.Clone(); b = (Vector3d[])b.Clone();
      for (int c = 0; c < n; c++)
      {
        int piv = c;
        for (int r = c + 1; r < n; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c])) piv = r;
        if (Math.Abs(a[piv, c]) < 1e-14) return null;
        if (piv != c)
        {
          for (int k = 0; k < n; k++) { var s = a[c, k]; a[c, k] = a[piv, k]; a[piv, k] = s; }
          var sb = b[c]; b[c] = b[piv]; b[piv] = sb;
        }
        for (int r = c + 1; r < n; r++)
        {
          double f = a[r, c] / a[c, c];
          if (f == 0) continue;
          for (int k = c; k < n; k++) a[r, k] -= f * a[c, k];
          b[r] -= f * b[c];
        }
      }
      var x = new Vector3d[n];
      for (int r = n - 1; r >= 0; r--)
      {
        var s = b[r];
        for (int k = r + 1; k < n; k++) s -= a[r, k] * x[k];
        x[r] = s / a[r, r];
      }
      return x;
    }

    /// <summary>A non-rational curve on the control points and the full knot vector (first and last knots dropped as Rhino keeps them).</summary>
    private static NurbsCurve FromControlPoints(int degree, Vector3d[] cps, double[] U)
    {
      var native = new R3G.NurbsCurve(3, false, degree + 1, cps.Length);
      for (int i = 0; i < cps.Length; i++) native.Points.SetPoint(i, new R3G.Point3d(cps[i].X, cps[i].Y, cps[i].Z));
      for (int i = 1; i < U.Length - 1; i++) native.Knots[i - 1] = U[i];
      return new NurbsCurve(native);
    }
  }
}
