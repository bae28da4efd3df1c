// Stand-in for RhinoCommon (Rhino's SDK, not served): surfaces and boundary representations. The
// served Rhino3dm package holds and evaluates them; closest points are found here numerically.
// Sweeps are made here (see Brep.Sweep); loft and other Rhino surface algorithms that no package
// serves give no result.
extern alias R3;
using System;
using System.Collections.Generic;
using System.Linq;
using R3G = R3::Rhino.Geometry;

namespace Rhino.Geometry
{
  public enum LoftType { Normal = 0, Loose = 1, Tight = 2, Straight = 3, Developable = 4, Uniform = 5 }

  public class Surface : GeometryBase
  {
    internal R3G.Surface m_native;
    internal Surface(R3G.Surface native) { m_native = native; }

    internal static Surface Wrap(R3G.Surface native) =>
      native == null ? null : native is R3G.NurbsSurface n ? new NurbsSurface(n) : new Surface(native);

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Surface;
    public override bool IsValid => m_native != null && m_native.IsValid;
    public Interval Domain(int direction) => m_native.Domain(direction).ToRh();
    public int Degree(int direction) => m_native.Degree(direction);
    public int SpanCount(int direction) => m_native.SpanCount(direction);
    public bool IsClosed(int direction) => m_native.IsClosed(direction);
    public bool IsPeriodic(int direction) => m_native.IsPeriodic(direction);
    public bool IsPlanar() => m_native.IsPlanar();
    public Point3d PointAt(double u, double v) => m_native.PointAt(u, v).ToRh();
    public Vector3d NormalAt(double u, double v) => m_native.NormalAt(u, v).ToRh();
    public bool FrameAt(double u, double v, out Plane frame)
    {
      bool rc = m_native.FrameAt(u, v, out R3G.Plane p);
      frame = rc ? p.ToRh() : Plane.Unset;
      return rc;
    }
    public NurbsSurface ToNurbsSurface() => m_native.ToNurbsSurface() is R3G.NurbsSurface n ? new NurbsSurface(n) : null;
    public Brep ToBrep() => Brep.Wrap(m_native.ToBrep());
    public Surface Reverse(int direction) => Wrap(m_native.Reverse(direction));
    public Surface Transpose() => Wrap(m_native.Transpose());

    /// <summary>The parameters of the surface point nearest testPoint: a grid search refined by Newton steps.</summary>
    public bool ClosestPoint(Point3d testPoint, out double u, out double v)
    {
      Interval du = Domain(0), dv = Domain(1);
      const int n = 24;
      u = du.T0; v = dv.T0;
      double best = double.MaxValue;
      for (int i = 0; i <= n; i++)
        for (int j = 0; j <= n; j++)
        {
          double uu = du.ParameterAt(i / (double)n), vv = dv.ParameterAt(j / (double)n);
          double d = PointAt(uu, vv).DistanceToSquared(testPoint);
          if (d < best) { best = d; u = uu; v = vv; }
        }
      for (int iter = 0; iter < 30; iter++)
      {
        var p = PointAt(u, v);
        double hu = Math.Max(1e-9, du.Length * 1e-6), hv = Math.Max(1e-9, dv.Length * 1e-6);
        double u0 = Math.Max(du.Min, u - hu), u1 = Math.Min(du.Max, u + hu), v0 = Math.Max(dv.Min, v - hv), v1 = Math.Min(dv.Max, v + hv);
        var su = (PointAt(u1, v) - PointAt(u0, v)) / (u1 - u0);
        var sv = (PointAt(u, v1) - PointAt(u, v0)) / (v1 - v0);
        var r = p - testPoint;
        double a = su * su, b = su * sv, c = sv * sv, e = -(r * su), f = -(r * sv);
        double det = a * c - b * b;
        if (Math.Abs(det) < 1e-18) break;
        double stepU = (e * c - b * f) / det, stepV = (a * f - b * e) / det;
        double nu = Math.Max(du.Min, Math.Min(du.Max, u + stepU)), nv = Math.Max(dv.Min, Math.Min(dv.Max, v + stepV));
        if (PointAt(nu, nv).DistanceToSquared(testPoint) > p.DistanceToSquared(testPoint)) break;
        bool done = Math.Abs(nu - u) < 1e-12 && Math.Abs(nv - v) < 1e-12;
        u = nu; v = nv;
        if (done) break;
      }
      // This always returns true, while RhinoCommon's Surface.ClosestPoint returns false on
      // failure.
      return true;
    }

    public override bool Transform(Transform xform) => m_native.Transform(xform.ToR3());
    public override BoundingBox GetBoundingBox(bool accurate) => m_native.GetBoundingBox(accurate).ToRh();
    public override GeometryBase Duplicate() => CopyUserData(Wrap((R3G.Surface)m_native.Duplicate()));
  }

  public partial class NurbsSurface : Surface
  {
    internal NurbsSurface(R3G.NurbsSurface native) : base(native) { }
    internal R3G.NurbsSurface Nurbs => (R3G.NurbsSurface)m_native;
    public bool IsRational => Nurbs.IsRational;

    public static NurbsSurface Create(int dimension, bool isRational, int order0, int order1, int controlPointCount0, int controlPointCount1) =>
      R3G.NurbsSurface.Create(dimension, isRational, order0, order1, controlPointCount0, controlPointCount1) is R3G.NurbsSurface n ? new NurbsSurface(n) : null;
    public static NurbsSurface CreateRuledSurface(Curve curveA, Curve curveB) =>
      R3G.NurbsSurface.CreateRuledSurface(curveA.m_native, curveB.m_native) is R3G.NurbsSurface n ? new NurbsSurface(n) : null;
  }

  public class BrepFace : Surface
  {
    internal BrepFace(R3G.BrepFace native, Brep brep) : base(native) { Brep = brep; }
    public Brep Brep { get; }
    public int FaceIndex => ((R3G.BrepFace)m_native).FaceIndex;
    public bool OrientationIsReversed => ((R3G.BrepFace)m_native).OrientationIsReversed;
    /// <summary>True when the face is its whole surface, untrimmed.</summary>
    public bool IsSurface => ((R3G.BrepFace)m_native).IsSurface;
    /// <summary>Points evenly along the face's outer loop, in its parameter space.</summary>
    internal Point2d[] OuterLoopPoints(int count)
    {
      var loop = ((R3G.BrepFace)m_native).OuterLoop.To2dCurve();
      return Enumerable.Range(0, count).Select(i => loop.PointAt(loop.Domain.ParameterAt(i / (double)count))).Select(p => new Point2d(p.X, p.Y)).ToArray();
    }
  }

  public class PlaneSurface : Surface
  {
    public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents) : base(new R3G.PlaneSurface(plane.ToR3(), xExtents.ToR3(), yExtents.ToR3())) { }
  }

  public sealed class BrepFaceList : IEnumerable<BrepFace>
  {
    private readonly Brep m_brep;
    internal BrepFaceList(Brep brep) { m_brep = brep; }
    public int Count => m_brep.m_native.Faces.Count;
    public BrepFace this[int index] => new BrepFace(m_brep.m_native.Faces[index], m_brep);
    public IEnumerator<BrepFace> GetEnumerator() { for (int i = 0; i < Count; i++) yield return this[i]; }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class Brep : GeometryBase
  {
    internal R3G.Brep m_native;
    internal Brep(R3G.Brep native) { m_native = native; }
    public Brep() : this(new R3G.Brep()) { }
    internal static Brep Wrap(R3G.Brep native) => native == null ? null : new Brep(native);

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Brep;
    public override bool IsValid => m_native.IsValid;
    public BrepFaceList Faces => new BrepFaceList(this);
    public bool IsSurface => m_native.IsSurface;

    /// <summary>The nearest point over all faces (trims are not taken into account).</summary>
    public Point3d ClosestPoint(Point3d testPoint)
    {
      var best = Point3d.Unset;
      foreach (var face in Faces)
      {
        face.ClosestPoint(testPoint, out double u, out double v);
        var p = face.PointAt(u, v);
        if (!best.IsValid || p.DistanceToSquared(testPoint) < best.DistanceToSquared(testPoint)) best = p;
      }
      return best;
    }

    public Brep DuplicateBrep() => CopyUserData(Wrap(m_native.DuplicateBrep()));
    public override GeometryBase Duplicate() => DuplicateBrep();
    public override bool Transform(Transform xform) => m_native.Transform(xform.ToR3());
    public override BoundingBox GetBoundingBox(bool accurate) => m_native.GetBoundingBox(accurate).ToRh();

    public static Brep CreateFromSurface(Surface surface) => Wrap(R3G.Brep.CreateFromSurface(surface.m_native));
    public static Brep TryConvertBrep(GeometryBase geometry)
    {
      switch (geometry)
      {
        case Brep b: return b;
        case Surface s: return s.ToBrep();
        default: return null;
      }
    }

    /// <summary>Lofting is a Rhino algorithm that no package serves: no result.</summary>
    public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed) => new Brep[0];
    /// <summary>
    /// The closed flag and the tolerance are ignored here, and Brep.Sweep makes one open degree 1
    /// surface whatever they hold; RhinoCommon's sweep honours both.
    /// </summary>
    public static Brep[] CreateFromSweep(Curve rail, IEnumerable<Curve> shapes, bool closed, double tolerance) => Sweep(rail, null, shapes);
    public static Brep[] CreateFromSweep(Curve rail1, Curve rail2, IEnumerable<Curve> shapes, bool closed, double tolerance) => Sweep(rail1, rail2, shapes);

    /// <summary>
    /// A small sweep with the shape of Rhino's, not its parametrisation: 33 stations along the rail
    /// carry perpendicular frames (with a second rail, the x axis is the chord to the point at the
    /// same share of its domain, and x is measured in chord lengths). Each shape is taken into the
    /// frame of the station nearest its centre; every station places the blend of the shapes on
    /// either side of it, by its share between them. A degree 1 surface, u along the rail, runs
    /// through the placed points, 33 on each shape.
    /// </summary>
    internal static Brep[] Sweep(Curve rail1, Curve rail2, IEnumerable<Curve> shapes)
    {
      const int n = 32;
      var frames = rail1.GetPerpendicularFrames(Enumerable.Range(0, n + 1).Select(i => rail1.Domain.ParameterAt(i / (double)n)));
      var scales = new double[n + 1];
      for (int i = 0; i <= n; i++)
      {
        var chord = rail2 == null ? frames[i].XAxis : rail2.PointAt(rail2.Domain.ParameterAt(i / (double)n)) - frames[i].Origin;
        scales[i] = chord.Length;
        frames[i] = new Plane(frames[i].Origin, chord, Vector3d.CrossProduct(frames[i].ZAxis, chord));
      }
      var placed = shapes.Select(shape =>
      {
        rail1.ClosestPoint(shape.GetBoundingBox(true).Center, out double t);
        int k = (int)Math.Round(rail1.Domain.NormalizedParameterAt(t) * n);
        var local = Enumerable.Range(0, n + 1).Select(j =>
        {
          frames[k].RemapToPlaneSpace(shape.PointAt(shape.Domain.ParameterAt(j / (double)n)), out Point3d p);
          return new Point3d(p.X / scales[k], p.Y, p.Z);
        }).ToArray();
        return new { k, local };
      }).OrderBy(s => s.k).ToList();
      if (placed.Count == 0) return new Brep[0];
      var points = new List<Point3d>();
      for (int i = 0; i <= n; i++)
      {
        int b = placed.FindIndex(s => s.k >= i);
        var hi = placed[b < 0 ? placed.Count - 1 : b];
        var lo = b > 0 ? placed[b - 1] : hi;
        double w = hi.k == lo.k ? 0 : (i - lo.k) / (double)(hi.k - lo.k);
        for (int j = 0; j <= n; j++)
        {
          var p = lo.local[j] + w * (hi.local[j] - lo.local[j]);
          points.Add(frames[i].PointAt(p.X * scales[i], p.Y, p.Z));
        }
      }
      return new[] { CreateFromSurface(NurbsSurface.CreateFromPoints(points, n + 1, n + 1, 1, 1)) };
    }
  }

  /// <summary>One rail sweeps, made by Brep.Sweep.</summary>
  public class SweepOneRail
  {
    public double SweepTolerance { get; set; }
    public double AngleToleranceRadians { get; set; }
    public bool ClosedSweep { get; set; }
    public int MiterType { get; set; }
    /// <summary>
    /// SweepTolerance, AngleToleranceRadians, ClosedSweep and MiterType are never read here, while
    /// RhinoCommon's PerformSweep uses these settings.
    /// </summary>
    public Brep[] PerformSweep(Curve rail, IEnumerable<Curve> crossSections) => Brep.Sweep(rail, null, crossSections);
  }

  /// <summary>Two rail sweeps, made by Brep.Sweep.</summary>
  public class SweepTwoRail
  {
    public double SweepTolerance { get; set; }
    public double AngleToleranceRadians { get; set; }
    public bool ClosedSweep { get; set; }
    public bool MaintainHeight { get; set; }
    /// <summary>
    /// SweepTolerance, AngleToleranceRadians, ClosedSweep and MaintainHeight are never read here,
    /// while RhinoCommon's PerformSweep uses these settings.
    /// </summary>
    public Brep[] PerformSweep(Curve rail1, Curve rail2, IEnumerable<Curve> crossSections) => Brep.Sweep(rail1, rail2, crossSections);
  }
}
