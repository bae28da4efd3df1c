// Stand-in for RhinoCommon (Rhino's SDK, not served): an ordered list of points.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  [Serializable]
  public class Polyline : Rhino.Collections.Point3dList
  {
    public Polyline() { }
    public Polyline(int initialCapacity) : base(initialCapacity) { }
    public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

    /// <summary>
    /// Only the point count is checked here, while RhinoCommon's Polyline.IsValid also rejects
    /// invalid points and zero length segments.
    /// </summary>
    public bool IsValid => Count >= 2;
    public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.ZeroTolerance;
    public int SegmentCount => Math.Max(0, Count - 1);
    public double Length
    {
      get
      {
        double len = 0;
        for (int i = 0; i + 1 < Count; i++) len += this[i].DistanceTo(this[i + 1]);
        return len;
      }
    }
    public Line[] GetSegments()
    {
      var segments = new Line[SegmentCount];
      for (int i = 0; i < segments.Length; i++) segments[i] = new Line(this[i], this[i + 1]);
      return segments;
    }
    public Line SegmentAt(int index) => new Line(this[index], this[index + 1]);
    public Point3d PointAt(double t)
    {
      int i = Math.Max(0, Math.Min(SegmentCount - 1, (int)Math.Floor(t)));
      return SegmentAt(i).PointAt(t - i);
    }
    /// <summary>The point of the polyline nearest the test point.</summary>
    public Point3d ClosestPoint(Point3d testPoint)
    {
      if (Count == 1) return this[0];
      var best = Point3d.Unset;
      for (int i = 0; i + 1 < Count; i++)
      {
        var p = SegmentAt(i).ClosestPoint(testPoint, true);
        if (!best.IsValid || p.DistanceToSquared(testPoint) < best.DistanceToSquared(testPoint)) best = p;
      }
      return best;
    }
    public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    public NurbsCurve ToNurbsCurve() => ToPolylineCurve().ToNurbsCurve();
    public Polyline Duplicate() => new Polyline(this);
    public bool Transform(Transform xform)
    {
      for (int i = 0; i < Count; i++) this[i] = xform * this[i];
      return true;
    }

    /// <summary>Ear clipping in the best fit plane. The faces index the points and follow the
    /// polyline's direction; null when it is not closed or no ear can be cut.</summary>
    public MeshFace[] TriangulateClosedPolyline()
    {
      int n = Count - 1;
      if (!IsClosed || n < 3 || Plane.FitPlaneToPoints(this.Take(n), out Plane plane) == PlaneFitResult.Failure) return null;
      var uv = this.Take(n).Select(p => { plane.ClosestParameter(p, out double s, out double t); return new Point2d(s, t); }).ToArray();
      double area = 0;
      for (int i = 0; i < n; i++) area += uv[i].X * uv[(i + 1) % n].Y - uv[(i + 1) % n].X * uv[i].Y;
      double sign = Math.Sign(area), eps = 1e-12 * Math.Abs(area);
      Func<Point2d, Point2d, Point2d, double> cross = (a, b, c) => sign * ((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));
      var left = Enumerable.Range(0, n).ToList();
      var faces = new List<MeshFace>();
      while (left.Count > 3)
      {
        int ear = -1;
        for (int pass = 0; pass < 2 && ear < 0; pass++)
          for (int i = 0; i < left.Count && ear < 0; i++)
          {
            Point2d a = uv[left[(i + left.Count - 1) % left.Count]], b = uv[left[i]], c = uv[left[(i + 1) % left.Count]];
            if (pass == 0 ? cross(a, b, c) <= eps : cross(a, b, c) < -eps) continue;
            bool empty = true;
            foreach (int k in left)
            {
              var p = uv[k];
              if (k == left[i] || p == a || p == c) continue;
              if (cross(a, b, p) >= -eps && cross(b, c, p) >= -eps && cross(c, a, p) >= -eps) { empty = false; break; }
            }
            if (empty) ear = i;
          }
        if (ear < 0) return null;
        faces.Add(new MeshFace(left[(ear + left.Count - 1) % left.Count], left[ear], left[(ear + 1) % left.Count]));
        left.RemoveAt(ear);
      }
      faces.Add(new MeshFace(left[0], left[1], left[2]));
      return faces.ToArray();
    }
  }
}

namespace Rhino.Collections
{
  [Serializable]
  public class RhinoList<T> : List<T>
  {
    public RhinoList() { }
    public RhinoList(int initialCapacity) : base(initialCapacity) { }
    public RhinoList(IEnumerable<T> collection) : base(collection) { }
    public T First => Count > 0 ? this[0] : default(T);
    public T Last => Count > 0 ? this[Count - 1] : default(T);
  }

  [Serializable]
  public class Point3dList : RhinoList<Geometry.Point3d>
  {
    public Point3dList() { }
    public Point3dList(int initialCapacity) : base(initialCapacity) { }
    public Point3dList(IEnumerable<Geometry.Point3d> collection) : base(collection) { }
    public Point3dList(params Geometry.Point3d[] initialPoints) : base(initialPoints) { }
    public void Add(double x, double y, double z) => Add(new Geometry.Point3d(x, y, z));
    public Geometry.BoundingBox BoundingBox => new Geometry.BoundingBox(this);
    public static int ClosestIndexInList(IList<Geometry.Point3d> list, Geometry.Point3d testPoint)
    {
      int best = -1; double d = double.MaxValue;
      for (int i = 0; i < list.Count; i++)
      {
        double di = list[i].DistanceToSquared(testPoint);
        if (di < d) { d = di; best = i; }
      }
      return best;
    }
  }
}
