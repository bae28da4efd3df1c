// Stand-in for RhinoCommon (Rhino's SDK, not served): axis aligned bounding boxes.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct BoundingBox : IEquatable<BoundingBox>
  {
    private Point3d m_min, m_max;

    public BoundingBox(Point3d min, Point3d max) { m_min = min; m_max = max; }
    public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
      : this(new Point3d(minX, minY, minZ), new Point3d(maxX, maxY, maxZ)) { }
    public BoundingBox(IEnumerable<Point3d> points) : this(points, Geometry.Transform.Identity) { }
    public BoundingBox(IEnumerable<Point3d> points, Transform xform)
    {
      m_min = new Point3d(1, 0, 0); m_max = new Point3d(-1, 0, 0);
      if (points == null) return;
      bool identity = xform.IsIdentity;
      foreach (var p in points) Union(identity ? p : xform * p);
    }

    public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
    public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);

    public Point3d Min { get => m_min; set => m_min = value; }
    public Point3d Max { get => m_max; set => m_max = value; }
    public bool IsValid => m_min.X <= m_max.X && m_min.Y <= m_max.Y && m_min.Z <= m_max.Z && m_min.IsValid && m_max.IsValid;
    public Point3d Center => 0.5 * (m_min + m_max);
    public Vector3d Diagonal => m_max - m_min;

    public Point3d Corner(bool minX, bool minY, bool minZ) =>
      new Point3d(minX ? m_min.X : m_max.X, minY ? m_min.Y : m_max.Y, minZ ? m_min.Z : m_max.Z);
    /// <summary>The eight corners: bottom face counter-clockwise from Min, then the top face.</summary>
    public Point3d[] GetCorners()
    {
      if (!IsValid) return null;
      return new[]
      {
        new Point3d(m_min.X, m_min.Y, m_min.Z), new Point3d(m_max.X, m_min.Y, m_min.Z),
        new Point3d(m_max.X, m_max.Y, m_min.Z), new Point3d(m_min.X, m_max.Y, m_min.Z),
        new Point3d(m_min.X, m_min.Y, m_max.Z), new Point3d(m_max.X, m_min.Y, m_max.Z),
        new Point3d(m_max.X, m_max.Y, m_max.Z), new Point3d(m_min.X, m_max.Y, m_max.Z)
      };
    }
    public Line[] GetEdges()
    {
      var c = GetCorners();
      if (c == null) return null;
      return new[]
      {
        new Line(c[0], c[1]), new Line(c[1], c[2]), new Line(c[2], c[3]), new Line(c[3], c[0]),
        new Line(c[4], c[5]), new Line(c[5], c[6]), new Line(c[6], c[7]), new Line(c[7], c[4]),
        new Line(c[0], c[4]), new Line(c[1], c[5]), new Line(c[2], c[6]), new Line(c[3], c[7])
      };
    }
    public Point3d PointAt(double tx, double ty, double tz) =>
      new Point3d(m_min.X + tx * (m_max.X - m_min.X), m_min.Y + ty * (m_max.Y - m_min.Y), m_min.Z + tz * (m_max.Z - m_min.Z));
    public Point3d ClosestPoint(Point3d point) =>
      new Point3d(Math.Max(m_min.X, Math.Min(m_max.X, point.X)), Math.Max(m_min.Y, Math.Min(m_max.Y, point.Y)), Math.Max(m_min.Z, Math.Min(m_max.Z, point.Z)));
    public bool Contains(Point3d point) => Contains(point, false);
    public bool Contains(Point3d point, bool strict) =>
      IsValid && (strict
        ? m_min.X < point.X && point.X < m_max.X && m_min.Y < point.Y && point.Y < m_max.Y && m_min.Z < point.Z && point.Z < m_max.Z
        : m_min.X <= point.X && point.X <= m_max.X && m_min.Y <= point.Y && point.Y <= m_max.Y && m_min.Z <= point.Z && point.Z <= m_max.Z);
    public bool Contains(BoundingBox box) => Contains(box, false);
    public bool Contains(BoundingBox box, bool strict) => box.IsValid && Contains(box.Min, strict) && Contains(box.Max, strict);

    public void Union(Point3d point)
    {
      if (!point.IsValid) return;
      if (!IsValid) { m_min = point; m_max = point; return; }
      m_min = new Point3d(Math.Min(m_min.X, point.X), Math.Min(m_min.Y, point.Y), Math.Min(m_min.Z, point.Z));
      m_max = new Point3d(Math.Max(m_max.X, point.X), Math.Max(m_max.Y, point.Y), Math.Max(m_max.Z, point.Z));
    }
    public void Union(BoundingBox other)
    {
      if (!other.IsValid) return;
      Union(other.m_min); Union(other.m_max);
    }
    public static BoundingBox Union(BoundingBox a, BoundingBox b) { a.Union(b); return a; }
    public static BoundingBox Union(BoundingBox box, Point3d point) { box.Union(point); return box; }
    public static BoundingBox Intersection(BoundingBox a, BoundingBox b)
    {
      var r = new BoundingBox(new Point3d(Math.Max(a.m_min.X, b.m_min.X), Math.Max(a.m_min.Y, b.m_min.Y), Math.Max(a.m_min.Z, b.m_min.Z)),
                              new Point3d(Math.Min(a.m_max.X, b.m_max.X), Math.Min(a.m_max.Y, b.m_max.Y), Math.Min(a.m_max.Z, b.m_max.Z)));
      return r.IsValid ? r : Empty;
    }
    public void Inflate(double amount) => Inflate(amount, amount, amount);
    public void Inflate(double xAmount, double yAmount, double zAmount)
    {
      if (!IsValid) return;
      m_min = new Point3d(m_min.X - xAmount, m_min.Y - yAmount, m_min.Z - zAmount);
      m_max = new Point3d(m_max.X + xAmount, m_max.Y + yAmount, m_max.Z + zAmount);
    }
    public bool Transform(Transform xform)
    {
      var c = GetCorners();
      if (c == null) return false;
      this = new BoundingBox(c, xform);
      return true;
    }
    /// <summary>Orders the corners so that Min is below Max on each axis; false when a corner is unset.</summary>
    public bool MakeValid()
    {
      if (!m_min.IsValid || !m_max.IsValid) return false;
      var a = m_min; var b = m_max;
      m_min = new Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
      m_max = new Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
      return true;
    }

    public static bool operator ==(BoundingBox a, BoundingBox b) => a.m_min == b.m_min && a.m_max == b.m_max;
    public static bool operator !=(BoundingBox a, BoundingBox b) => !(a == b);
    public bool Equals(BoundingBox other) => this == other;
    public override bool Equals(object obj) => obj is BoundingBox b && this == b;
    public override int GetHashCode() => m_min.GetHashCode() ^ (m_max.GetHashCode() * 397);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} - {1}", m_min, m_max);
  }
}
