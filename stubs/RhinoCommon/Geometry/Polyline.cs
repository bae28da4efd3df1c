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
    public Point3d CenterPoint()
    {
      if (Count == 0) return Point3d.Unset;
      int n = IsClosed ? Count - 1 : Count;
      var sum = new Point3d();
      for (int i = 0; i < n; i++) sum += this[i];
      return sum / n;
    }
    public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    public NurbsCurve ToNurbsCurve() => ToPolylineCurve().ToNurbsCurve();
    public Polyline Duplicate() => new Polyline(this);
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
    public int ClosestIndex(Geometry.Point3d testPoint) => ClosestIndexInList(this, testPoint);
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
    public static Geometry.Point3d ClosestPointInList(IList<Geometry.Point3d> list, Geometry.Point3d testPoint)
    {
      int i = ClosestIndexInList(list, testPoint);
      return i < 0 ? Geometry.Point3d.Unset : list[i];
    }
  }
}
