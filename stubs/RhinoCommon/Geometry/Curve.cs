// Stand-in for RhinoCommon (Rhino's SDK, not served): curves. Evaluation, trimming and splitting
// hand on to the served Rhino3dm package; arc length, division by length, closest points and
// perpendicular frames are computed here numerically (Gauss-Legendre per span, Newton steps, double
// reflection). Curve simplification is a Rhino algorithm that no package serves, so Simplify finds
// nothing to simplify.
extern alias R3;
using System;
using System.Collections.Generic;
using System.Linq;
using R3G = R3::Rhino.Geometry;

namespace Rhino.Geometry
{
  public enum Continuity
  {
    None = 0, C0_continuous = 1, C1_continuous = 2, C2_continuous = 3, G1_continuous = 4, G2_continuous = 5,
    C0_locus_continuous = 6, C1_locus_continuous = 7, C2_locus_continuous = 8, G1_locus_continuous = 9,
    G2_locus_continuous = 10, Cinfinity_continuous = 11, Gsmooth_continuous = 12
  }

  [Flags]
  public enum CurveSimplifyOptions { None = 0, SplitAtFullyMultipleKnots = 1, RebuildLines = 2, RebuildArcs = 4, RebuildRationals = 8, AdjustG1 = 16, Merge = 32, All = 63 }

  /// <summary>Serialized in Rhino3dm's own form of the curve (JSON), read back by the derived class.</summary>
  [Serializable]
  public abstract partial class Curve : GeometryBase, System.Runtime.Serialization.ISerializable
  {
    internal R3G.Curve m_native;

    protected Curve(R3G.Curve native) { m_native = native; }
    protected Curve(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : this((R3G.Curve)R3::Rhino.Runtime.CommonObject.FromJSON(info.GetString("curve"))) { }
    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) =>
      info.AddValue("curve", m_native.ToJSON(new R3::Rhino.FileIO.SerializationOptions()));

    internal static Curve Wrap(R3G.Curve native)
    {
      switch (native)
      {
        case null: return null;
        case R3G.LineCurve l: return new LineCurve(l);
        case R3G.ArcCurve a: return new ArcCurve(a);
        case R3G.PolylineCurve p: return new PolylineCurve(p);
        case R3G.PolyCurve p: return new PolyCurve(p);
        case R3G.NurbsCurve n: return new NurbsCurve(n);
        default: return new NurbsCurve(native.ToNurbsCurve());
      }
    }

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Curve;
    public override bool IsValid => m_native != null && m_native.IsValid;

    public Interval Domain
    {
      get => m_native.Domain.ToRh();
      set => m_native.Domain = value.ToR3();
    }
    public int Degree => m_native.Degree;
    public int SpanCount => m_native.SpanCount;
    public bool IsClosed => m_native.IsClosed;
    public bool IsPeriodic => m_native.IsPeriodic;
    public Point3d PointAtStart => m_native.PointAtStart.ToRh();
    public Point3d PointAtEnd => m_native.PointAtEnd.ToRh();
    public Vector3d TangentAtStart => m_native.TangentAtStart.ToRh();
    public Vector3d TangentAtEnd => m_native.TangentAtEnd.ToRh();

    public Point3d PointAt(double t) => m_native.PointAt(t).ToRh();
    public Vector3d TangentAt(double t) => m_native.TangentAt(t).ToRh();
    public Vector3d[] DerivativeAt(double t, int derivativeCount) => m_native.DerivativeAt(t, derivativeCount)?.Select(v => v.ToRh()).ToArray();
    public bool FrameAt(double t, out Plane plane)
    {
      bool rc = m_native.FrameAt(t, out R3G.Plane p);
      plane = rc ? p.ToRh() : Plane.Unset;
      return rc;
    }
    public bool IsLinear() => m_native.IsLinear();
    public bool IsLinear(double tolerance) => m_native.IsLinear(tolerance);
    public bool IsArc() => m_native.IsArc();
    public bool IsArc(double tolerance) => m_native.IsArc(tolerance);
    public bool IsPolyline() => m_native.IsPolyline();
    public bool IsPlanar() => m_native.IsPlanar();
    public bool IsPlanar(double tolerance) => m_native.IsPlanar(tolerance);
    public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance);
    public bool TryGetPlane(out Plane plane, double tolerance)
    {
      bool rc = m_native.TryGetPlane(out R3G.Plane p, tolerance);
      plane = rc ? p.ToRh() : Plane.Unset;
      return rc;
    }

    public bool Reverse() => m_native.Reverse();
    public bool ChangeClosedCurveSeam(double t) => m_native.ChangeClosedCurveSeam(t);
    public bool GetNextDiscontinuity(Continuity continuityType, double t0, double t1, out double t) =>
      m_native.GetNextDiscontinuity(continuityType.ToR3(), t0, t1, out t);

    public Curve Trim(double t0, double t1) => Wrap(m_native.Trim(t0, t1));
    public Curve Trim(Interval domain) => Trim(domain.T0, domain.T1);
    public Curve[] Split(double t) => m_native.Split(t)?.Select(Wrap).ToArray();
    public Curve[] Split(IEnumerable<double> t) => m_native.Split(t)?.Select(Wrap).ToArray();

    /// <summary>No simplification algorithm is served: null, as Rhino answers when nothing can be simplified.</summary>
    public Curve Simplify(CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians) => null;

    /// <summary>Explodes poly curves and polylines and splits other curves at their G1 kinks.</summary>
    public virtual Curve[] DuplicateSegments()
    {
      var segments = new List<Curve>();
      var domain = Domain;
      double t0 = domain.T0;
      while (GetNextDiscontinuity(Continuity.G1_continuous, t0, domain.T1, out double t))
      {
        var piece = Trim(t0, t);
        if (piece != null) segments.Add(piece);
        t0 = t;
      }
      var last = t0 == domain.T0 ? DuplicateCurve() : Trim(t0, domain.T1);
      if (last != null) segments.Add(last);
      return segments.ToArray();
    }

    public bool TryGetPolyline(out Polyline polyline)
    {
      bool rc = m_native.TryGetPolyline(out R3G.Polyline p);
      polyline = rc ? new Polyline(p.Select(q => q.ToRh())) : null;
      return rc;
    }

    /// <summary>Parameters of sample points: spanSamples per span (one per span for degree 1), then the end.</summary>
    internal List<double> SampleParameters(int spanSamples)
    {
      int n = Degree <= 1 ? 1 : spanSamples;
      var ts = new List<double>();
      for (int i = 0; i < SpanCount; i++)
      {
        var span = m_native.SpanDomain(i);
        for (int j = 0; j < n; j++) ts.Add(span.T0 + span.Length * j / n);
      }
      ts.Add(Domain.Max);
      return ts;
    }

    // Arc length: 8 point Gauss-Legendre on each span, halved until the halves agree with the whole.
    private static readonly double[] GaussX = { 0.1834346424956498, 0.5255324099163290, 0.7966664774136267, 0.9602898564975363 };
    private static readonly double[] GaussW = { 0.3626837833783620, 0.3137066458778873, 0.2223810344533745, 0.1012285362903763 };
    private double Speed(double t) => m_native.DerivativeAt(t, 1)[1].Length;
    private double Gauss(double a, double b)
    {
      double m = 0.5 * (a + b), h = 0.5 * (b - a), sum = 0;
      for (int i = 0; i < 4; i++) sum += GaussW[i] * (Speed(m - h * GaussX[i]) + Speed(m + h * GaussX[i]));
      return sum * h;
    }
    /// <summary>Pieces {t0, t1, length} covering the domain, each integrated to a relative 1e-10.</summary>
    private List<double[]> ArcPieces()
    {
      var pieces = new List<double[]>();
      for (int i = 0; i < SpanCount; i++)
      {
        var span = m_native.SpanDomain(i);
        Refine(span.T0, span.T1, Gauss(span.T0, span.T1), 0, pieces);
      }
      return pieces;
    }
    private void Refine(double a, double b, double whole, int depth, List<double[]> pieces)
    {
      double m = 0.5 * (a + b), left = Gauss(a, m), right = Gauss(m, b);
      if (depth < 16 && Math.Abs(left + right - whole) > 1e-10 * (left + right) + 1e-300)
      {
        Refine(a, m, left, depth + 1, pieces);
        Refine(m, b, right, depth + 1, pieces);
      }
      else { pieces.Add(new[] { a, m, left }); pieces.Add(new[] { m, b, right }); }
    }
    /// <summary>The parameter at arc length s from the start: the piece holding it, then Newton steps kept inside it.</summary>
    private double ParameterAtLength(List<double[]> pieces, double s)
    {
      for (int i = 0; i < pieces.Count; i++)
      {
        var p = pieces[i];
        if (s > p[2] && i + 1 < pieces.Count) { s -= p[2]; continue; }
        double lo = p[0], hi = p[1], t = p[2] > 0 ? lo + (hi - lo) * Math.Min(1, s / p[2]) : lo;
        for (int k = 0; k < 60 && hi - lo > 1e-15 * (Math.Abs(hi) + 1); k++)
        {
          double f = Gauss(p[0], t) - s, v = Speed(t);
          if (Math.Abs(f) <= 1e-13 * (p[2] + 1e-300)) break;
          if (f > 0) hi = t; else lo = t;
          double next = v > 0 ? t - f / v : 0.5 * (lo + hi);
          t = next > lo && next < hi ? next : 0.5 * (lo + hi);
        }
        return t;
      }
      return Domain.Max;
    }

    public double GetLength() => ArcPieces().Sum(p => p[2]);

    /// <summary>The parameter at the given arc length from the start; false outside 0..length.</summary>
    public bool LengthParameter(double segmentLength, out double t)
    {
      var pieces = ArcPieces();
      double length = pieces.Sum(p => p[2]), tol = 1e-8 * length;
      t = RhinoMath.UnsetValue;
      if (!(segmentLength >= -tol && segmentLength <= length + tol)) return false;
      t = segmentLength <= 0 ? Domain.Min : segmentLength >= length ? Domain.Max : ParameterAtLength(pieces, segmentLength);
      return true;
    }

    /// <summary>Parameters that divide the curve into segments of equal arc length. A closed curve
    /// gives its start once; without the ends, the start and (open curves) the end are left out.</summary>
    public double[] DivideByCount(int segmentCount, bool includeEnds)
    {
      if (segmentCount < 1 || !IsValid) return null;
      var pieces = ArcPieces();
      double length = pieces.Sum(p => p[2]);
      var ts = new List<double>();
      for (int k = 0; k <= segmentCount; k++)
        ts.Add(k == 0 ? Domain.Min : k == segmentCount ? Domain.Max : ParameterAtLength(pieces, length * k / segmentCount));
      if (IsClosed) ts.RemoveAt(ts.Count - 1);
      else if (!includeEnds) ts.RemoveAt(ts.Count - 1);
      if (!includeEnds) ts.RemoveAt(0);
      return ts.ToArray();
    }
    public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
    {
      var ts = DivideByCount(segmentCount, includeEnds);
      points = ts?.Select(PointAt).ToArray();
      return ts;
    }

    /// <summary>The parameter of the curve point nearest testPoint: every local minimum of the
    /// sampled distance is refined by Newton steps.</summary>
    public bool ClosestPoint(Point3d testPoint, out double t) => ClosestPoint(testPoint, out t, 0.0);
    /// <summary>As ClosestPoint, false when the nearest point is farther than a positive maximumDistance.</summary>
    public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
    {
      t = RhinoMath.UnsetValue;
      if (!IsValid || !testPoint.IsValid) return false;
      var ts = SampleParameters(16);
      var d = ts.Select(s => PointAt(s).DistanceToSquared(testPoint)).ToArray();
      double best = double.MaxValue;
      for (int i = 0; i < ts.Count; i++)
      {
        if ((i > 0 && d[i - 1] < d[i]) || (i + 1 < ts.Count && d[i + 1] < d[i])) continue;
        double lo = ts[Math.Max(0, i - 1)], hi = ts[Math.Min(ts.Count - 1, i + 1)], s = ts[i], ds = d[i];
        for (int k = 0; k < 40; k++)
        {
          var v = DerivativeAt(s, 2);
          var r = v[0] - (Vector3d)testPoint;
          double f = r * v[1], df = v[1] * v[1] + r * v[2];
          if (df <= 0 || f == 0) break;
          double step = -f / df, next = Math.Max(lo, Math.Min(hi, s + step)), dn = PointAt(next).DistanceToSquared(testPoint);
          for (int h = 0; h < 20 && dn > ds; h++) { step *= 0.5; next = Math.Max(lo, Math.Min(hi, s + step)); dn = PointAt(next).DistanceToSquared(testPoint); }
          if (dn > ds) break;
          bool done = Math.Abs(next - s) <= 1e-15 * (Math.Abs(s) + 1);
          s = next; ds = dn;
          if (done) break;
        }
        if (ds < best) { best = ds; t = s; }
      }
      return maximumDistance <= 0 || Math.Sqrt(best) <= maximumDistance;
    }

    /// <summary>Frames whose z axis is the tangent, carried from one parameter to the next with
    /// minimal rotation (double reflection in 16 steps). The first frame's x axis points to the
    /// centre of curvature, or is any perpendicular where the curve is straight.</summary>
    public Plane[] GetPerpendicularFrames(IEnumerable<double> parameters)
    {
      var ts = parameters?.ToArray();
      if (ts == null || ts.Length == 0 || !IsValid) return null;
      var frames = new Plane[ts.Length];
      var tangent = TangentAt(ts[0]);
      frames[0] = FrameAt(ts[0], out Plane f) && Math.Abs(f.YAxis * tangent) < 1e-6
        ? new Plane(PointAt(ts[0]), f.YAxis, Vector3d.CrossProduct(tangent, f.YAxis))
        : new Plane(PointAt(ts[0]), tangent);
      for (int i = 1; i < ts.Length; i++)
      {
        Point3d p = frames[i - 1].Origin; Vector3d r = frames[i - 1].XAxis, tp = frames[i - 1].ZAxis;
        for (int k = 1; k <= 16; k++)
        {
          double s = ts[i - 1] + (ts[i] - ts[i - 1]) * k / 16.0;
          Point3d q = PointAt(s); Vector3d tq = TangentAt(s), v1 = q - p;
          double c1 = v1 * v1;
          if (c1 > 0)
          {
            r -= (2 / c1) * (v1 * r) * v1;
            tp -= (2 / c1) * (v1 * tp) * v1;
          }
          var v2 = tq - tp;
          double c2 = v2 * v2;
          if (c2 > 0) r -= (2 / c2) * (v2 * r) * v2;
          r -= (r * tq) * tq;
          p = q; tp = tq;
        }
        frames[i] = new Plane(p, r, Vector3d.CrossProduct(tp, r));
      }
      return frames;
    }
    /// <summary>The perpendicular frame at t, carried from the start of the domain.</summary>
    public bool PerpendicularFrameAt(double t, out Plane plane)
    {
      var frames = GetPerpendicularFrames(new[] { Domain.Min, t });
      plane = frames?[1] ?? Plane.Unset;
      return frames != null && plane.IsValid;
    }

    public static Curve ProjectToPlane(Curve curve, Plane plane)
    {
      var c = curve?.DuplicateCurve();
      return c != null && c.Transform(Geometry.Transform.PlanarProjection(plane)) ? c : null;
    }

    /// <summary>Projects along direction onto the planar faces of the brep (trims are not taken
    /// into account), keeping the pieces that land on a face. Projecting onto a curved face is a
    /// Rhino algorithm that no package serves: such faces give nothing.</summary>
    public static Curve[] ProjectToBrep(Curve curve, Brep brep, Vector3d direction, double tolerance)
    {
      var result = new List<Curve>();
      if (curve == null || brep == null) return result.ToArray();
      foreach (var face in brep.Faces)
      {
        if (!face.m_native.TryGetPlane(out R3G.Plane r3, Math.Max(tolerance, RhinoMath.ZeroTolerance))) continue;
        var plane = r3.ToRh();
        double dn = direction * plane.Normal;
        if (Math.Abs(dn) <= RhinoMath.ZeroTolerance * direction.Length) continue;
        // Oblique projection p - ((p - o).n / d.n) d, an affine map that moves NURBS control points exactly.
        var xform = Geometry.Transform.Identity;
        double on = (Vector3d)plane.Origin * plane.Normal;
        for (int i = 0; i < 3; i++)
        {
          for (int j = 0; j < 3; j++) xform[i, j] -= direction[i] * plane.Normal[j] / dn;
          xform[i, 3] = direction[i] * on / dn;
        }
        var projected = curve.DuplicateCurve();
        if (!projected.Transform(xform)) continue;
        Func<double, double, bool> near = (t, tol) =>
        {
          var q = projected.PointAt(t);
          face.ClosestPoint(q, out double u, out double v);
          return face.PointAt(u, v).DistanceTo(q) <= tol;
        };
        Func<double, bool> onFace = t => near(t, tolerance);
        var ts = projected.SampleParameters(16);
        if (ts.Count == 2) ts.Insert(1, 0.5 * (ts[0] + ts[1]));
        var inside = ts.Select(onFace).ToArray();
        // The face's edge between an outside and an inside parameter, found to a thousandth of the tolerance.
        Func<double, double, double> edge = (outside, inside) =>
        {
          for (int k = 0; k < 50; k++) { double m = 0.5 * (outside + inside); if (near(m, 1e-3 * tolerance)) inside = m; else outside = m; }
          return inside;
        };
        for (int i = 0; i < ts.Count; i++)
        {
          if (!inside[i] || (i > 0 && inside[i - 1])) continue;
          int j = i;
          while (j + 1 < ts.Count && inside[j + 1]) j++;
          double t0 = i > 0 ? edge(ts[i - 1], ts[i]) : ts[i], t1 = j + 1 < ts.Count ? edge(ts[j + 1], ts[j]) : ts[j];
          var piece = t0 <= projected.Domain.Min && t1 >= projected.Domain.Max ? projected.DuplicateCurve() : projected.Trim(t0, t1);
          if (piece != null && t1 > t0) result.Add(piece);
        }
      }
      return result.ToArray();
    }

    public virtual NurbsCurve ToNurbsCurve() => m_native.ToNurbsCurve() is R3G.NurbsCurve n ? new NurbsCurve(n) : null;
    public Curve DuplicateCurve() => CopyUserData(Wrap((R3G.Curve)m_native.Duplicate()));
    public override GeometryBase Duplicate() => DuplicateCurve();

    public override bool Transform(Transform xform) => m_native.Transform(xform.ToR3());
    public override BoundingBox GetBoundingBox(bool accurate) => m_native.GetBoundingBox(accurate).ToRh();

    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 0.0);
    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) =>
      R3G.Curve.JoinCurves(inputCurves.Select(c => c.m_native), joinTolerance)?.Select(Wrap).ToArray();
  }

  public class LineCurve : Curve
  {
    internal LineCurve(R3G.LineCurve native) : base(native) { }
    public LineCurve(Line line) : base(new R3G.LineCurve(line.ToR3())) { }
    public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
    public Line Line
    {
      get { var l = ((R3G.LineCurve)m_native).Line; return new Line(l.From.ToRh(), l.To.ToRh()); }
      set => ((R3G.LineCurve)m_native).Line = value.ToR3();
    }
  }

  public class PolylineCurve : Curve
  {
    internal PolylineCurve(R3G.PolylineCurve native) : base(native) { }
    public PolylineCurve(IEnumerable<Point3d> points) : base(new R3G.PolylineCurve(points.Select(p => p.ToR3()))) { }
    public int PointCount => ((R3G.PolylineCurve)m_native).PointCount;
    public Point3d Point(int index) => ((R3G.PolylineCurve)m_native).Point(index).ToRh();
    public void SetPoint(int index, Point3d point) => ((R3G.PolylineCurve)m_native).SetPoint(index, point.ToR3());
    public Polyline ToPolyline()
    {
      var pl = new Polyline();
      for (int i = 0; i < PointCount; i++) pl.Add(Point(i));
      return pl;
    }
    public override Curve[] DuplicateSegments()
    {
      var segments = new List<Curve>();
      for (int i = 0; i + 1 < PointCount; i++) segments.Add(new LineCurve(Point(i), Point(i + 1)));
      return segments.ToArray();
    }
  }

  public class ArcCurve : Curve
  {
    internal ArcCurve(R3G.ArcCurve native) : base(native) { }
    public ArcCurve(Arc arc) : base(new R3G.ArcCurve(arc.m_native)) { }
    public double Radius => ((R3G.ArcCurve)m_native).Radius;
  }

  public class PolyCurve : Curve
  {
    internal PolyCurve(R3G.PolyCurve native) : base(native) { }
    public PolyCurve() : base(new R3G.PolyCurve()) { }
    private R3G.PolyCurve Poly => (R3G.PolyCurve)m_native;
    public int SegmentCount => Poly.SegmentCount;
    public bool Append(Curve curve) => Poly.Append(curve.m_native);
    public bool Append(Line line) => Poly.Append(line.ToR3());
    public Curve[] Explode() => Poly.Explode()?.Select(Wrap).ToArray();
    public PolyCurve DuplicatePolyCurve() => (PolyCurve)DuplicateCurve();
    public override Curve[] DuplicateSegments() => Explode();
  }
}
