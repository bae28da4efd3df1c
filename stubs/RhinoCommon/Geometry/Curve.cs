// Stand-in for RhinoCommon (Rhino's SDK, not served): curves. Evaluation, trimming and splitting
// hand on to the served Rhino3dm package; curve simplification is a Rhino algorithm that no package
// serves, so Simplify finds nothing to simplify.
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

  public enum CurveOrientation { Undefined = 0, CounterClockwise = 1, Clockwise = -1 }

  public abstract class Curve : GeometryBase
  {
    internal R3G.Curve m_native;

    protected Curve(R3G.Curve native) { m_native = native; }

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
    public int Dimension => m_native.Dimension;
    public int SpanCount => m_native.SpanCount;
    public bool IsClosed => m_native.IsClosed;
    public bool IsPeriodic => m_native.IsPeriodic;
    public Point3d PointAtStart => m_native.PointAtStart.ToRh();
    public Point3d PointAtEnd => m_native.PointAtEnd.ToRh();
    public Vector3d TangentAtStart => m_native.TangentAtStart.ToRh();
    public Vector3d TangentAtEnd => m_native.TangentAtEnd.ToRh();

    public Point3d PointAt(double t) => m_native.PointAt(t).ToRh();
    public Vector3d TangentAt(double t) => m_native.TangentAt(t).ToRh();
    public Vector3d CurvatureAt(double t) => m_native.CurvatureAt(t).ToRh();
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
    public bool IsCircle() => m_native.IsCircle();
    public bool IsCircle(double tolerance) => m_native.IsCircle(tolerance);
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
    public bool IsInPlane(Plane testPlane) => IsInPlane(testPlane, RhinoMath.ZeroTolerance);
    public bool IsInPlane(Plane testPlane, double tolerance) => m_native.IsInPlane(testPlane.ToR3(), tolerance);
    public CurveOrientation ClosedCurveOrientation() => (CurveOrientation)(int)m_native.ClosedCurveOrientation();
    public CurveOrientation ClosedCurveOrientation(Vector3d upDirection) => (CurveOrientation)(int)m_native.ClosedCurveOrientation(upDirection.ToR3());
    public CurveOrientation ClosedCurveOrientation(Plane plane) => (CurveOrientation)(int)m_native.ClosedCurveOrientation(plane.ToR3());

    public bool Reverse() => m_native.Reverse();
    public bool SetStartPoint(Point3d point) => m_native.SetStartPoint(point.ToR3());
    public bool SetEndPoint(Point3d point) => m_native.SetEndPoint(point.ToR3());
    public bool ChangeClosedCurveSeam(double t) => m_native.ChangeClosedCurveSeam(t);
    public bool IsContinuous(Continuity continuityType, double t) => m_native.IsContinuous(continuityType.ToR3(), t);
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

    public virtual NurbsCurve ToNurbsCurve() => m_native.ToNurbsCurve() is R3G.NurbsCurve n ? new NurbsCurve(n) : null;
    public Curve DuplicateCurve() => Wrap((R3G.Curve)m_native.Duplicate());
    public override GeometryBase Duplicate() => DuplicateCurve();

    public override bool Transform(Transform xform) => m_native.Transform(xform.ToR3());
    public override BoundingBox GetBoundingBox(bool accurate) => m_native.GetBoundingBox(accurate).ToRh();

    public static Curve CreateControlPointCurve(IEnumerable<Point3d> points, int degree) =>
      Wrap(R3G.Curve.CreateControlPointCurve(points.Select(p => p.ToR3()), degree));
    public static Curve CreateControlPointCurve(IEnumerable<Point3d> points) => CreateControlPointCurve(points, 3);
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
    public double Radius => ((R3G.ArcCurve)m_native).Radius;
    public bool IsCompleteCircle => ((R3G.ArcCurve)m_native).IsCompleteCircle;
    public double AngleRadians => ((R3G.ArcCurve)m_native).AngleRadians;
  }

  public class PolyCurve : Curve
  {
    internal PolyCurve(R3G.PolyCurve native) : base(native) { }
    public PolyCurve() : base(new R3G.PolyCurve()) { }
    private R3G.PolyCurve Poly => (R3G.PolyCurve)m_native;
    public int SegmentCount => Poly.SegmentCount;
    public Curve SegmentCurve(int index) => Wrap(Poly.SegmentCurve(index));
    public bool Append(Curve curve) => Poly.Append(curve.m_native);
    public bool Append(Line line) => Poly.Append(line.ToR3());
    public Curve[] Explode() => Poly.Explode()?.Select(Wrap).ToArray();
    public override Curve[] DuplicateSegments() => Explode();
  }
}
