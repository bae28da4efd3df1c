// Stand-in for RhinoCommon (Rhino's SDK, not served): double precision points.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Point3d : IEquatable<Point3d>, IComparable<Point3d>, IComparable
  {
    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Point3d(Point3d point) : this(point.X, point.Y, point.Z) { }
    public Point3d(Point3f point) : this(point.X, point.Y, point.Z) { }
    public Point3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }
    public Point3d(Point4d point)
    {
      double w = point.W != 0.0 ? 1.0 / point.W : 1.0;
      X = point.X * w; Y = point.Y * w; Z = point.Z * w;
    }

    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public static Point3d Origin => new Point3d(0, 0, 0);
    public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public double this[int index]
    {
      get { return index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new IndexOutOfRangeException(); }
      set { if (index == 0) X = value; else if (index == 1) Y = value; else if (index == 2) Z = value; else throw new IndexOutOfRangeException(); }
    }

    public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
    public double MaximumCoordinate => Math.Max(Math.Abs(X), Math.Max(Math.Abs(Y), Math.Abs(Z)));
    public double MinimumCoordinate => Math.Min(Math.Abs(X), Math.Min(Math.Abs(Y), Math.Abs(Z)));

    public double DistanceTo(Point3d other) => Math.Sqrt(DistanceToSquared(other));
    public double DistanceToSquared(Point3d other)
    {
      double dx = other.X - X, dy = other.Y - Y, dz = other.Z - Z;
      return dx * dx + dy * dy + dz * dz;
    }

    public void Transform(Transform xform) { this = xform * this; }
    public bool EpsilonEquals(Point3d other, double epsilon) =>
      RhinoMath.EpsilonEquals(X, other.X, epsilon) && RhinoMath.EpsilonEquals(Y, other.Y, epsilon) && RhinoMath.EpsilonEquals(Z, other.Z, epsilon);

    public static Point3d Add(Point3d point, Vector3d vector) => point + vector;
    public static Point3d Add(Point3d point1, Point3d point2) => point1 + point2;
    public static Vector3d Subtract(Point3d point1, Point3d point2) => point1 - point2;
    public static Point3d Multiply(Point3d point, double t) => point * t;
    public static Point3d Divide(Point3d point, double t) => point / t;

    public static bool TryParse(string input, out Point3d result)
    {
      result = Unset;
      if (string.IsNullOrWhiteSpace(input)) return false;
      var parts = input.Split(',');
      if (parts.Length != 3) return false;
      double[] v = new double[3];
      for (int i = 0; i < 3; i++)
        if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
      result = new Point3d(v[0], v[1], v[2]);
      return true;
    }

    public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
    public static Point3d operator +(Point3d point, Vector3f vector) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
    public static Point3d operator +(Vector3d vector, Point3d point) => point + vector;
    public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Point3d operator -(Point3d point, Vector3d vector) => new Point3d(point.X - vector.X, point.Y - vector.Y, point.Z - vector.Z);
    public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Point3d operator -(Point3d point) => new Point3d(-point.X, -point.Y, -point.Z);
    public static Point3d operator *(Point3d point, double t) => new Point3d(point.X * t, point.Y * t, point.Z * t);
    public static Point3d operator *(double t, Point3d point) => point * t;
    public static double operator *(Point3d point, Vector3d vector) => point.X * vector.X + point.Y * vector.Y + point.Z * vector.Z;
    public static Point3d operator /(Point3d point, double t) => new Point3d(point.X / t, point.Y / t, point.Z / t);
    public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Point3d a, Point3d b) => !(a == b);
    public static bool operator <(Point3d a, Point3d b) => a.CompareTo(b) < 0;
    public static bool operator >(Point3d a, Point3d b) => a.CompareTo(b) > 0;
    public static bool operator <=(Point3d a, Point3d b) => a.CompareTo(b) <= 0;
    public static bool operator >=(Point3d a, Point3d b) => a.CompareTo(b) >= 0;

    public static explicit operator Point3d(Vector3d vector) => new Point3d(vector);
    public static explicit operator Vector3d(Point3d point) => new Vector3d(point.X, point.Y, point.Z);
    public static implicit operator Point3d(Point3f point) => new Point3d(point);
    public static implicit operator Point4d(Point3d point) => new Point4d(point.X, point.Y, point.Z, 1.0);
    public static implicit operator Point3d(ControlPoint point) => point.Location;

    public int CompareTo(Point3d other)
    {
      if (X < other.X) return -1; if (X > other.X) return 1;
      if (Y < other.Y) return -1; if (Y > other.Y) return 1;
      if (Z < other.Z) return -1; if (Z > other.Z) return 1;
      return 0;
    }
    public int CompareTo(object obj) => obj is Point3d p ? CompareTo(p) : throw new ArgumentException("Input must be of type Point3d", nameof(obj));
    public bool Equals(Point3d other) => this == other;
    public override bool Equals(object obj) => obj is Point3d p && this == p;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
  }

  [Serializable]
  public struct Point4d : IEquatable<Point4d>
  {
    public Point4d(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }
    public Point4d(Point3d point) : this(point.X, point.Y, point.Z, 1.0) { }
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    public double W { get; set; }
    public static Point4d Unset => new Point4d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z) && RhinoMath.IsValidDouble(W);
    public static Point4d operator +(Point4d a, Point4d b) => new Point4d(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
    public static Point4d operator -(Point4d a, Point4d b) => new Point4d(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
    public static Point4d operator *(Point4d a, double d) => new Point4d(a.X * d, a.Y * d, a.Z * d, a.W * d);
    public static bool operator ==(Point4d a, Point4d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
    public static bool operator !=(Point4d a, Point4d b) => !(a == b);
    public bool Equals(Point4d other) => this == other;
    public override bool Equals(object obj) => obj is Point4d p && this == p;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919) ^ (W.GetHashCode() * 31);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Z, W);
  }

  [Serializable]
  public struct Point2d : IEquatable<Point2d>
  {
    public Point2d(double x, double y) { X = x; Y = y; }
    public Point2d(Point3d point) : this(point.X, point.Y) { }
    public Point2d(Point2d point) : this(point.X, point.Y) { }
    public double X { get; set; }
    public double Y { get; set; }
    public static Point2d Origin => new Point2d(0, 0);
    public static Point2d Unset => new Point2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y);
    public double DistanceTo(Point2d other) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
    public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
    public static Point2d operator +(Point2d a, Point2d b) => new Point2d(a.X + b.X, a.Y + b.Y);
    public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
    public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
    public static Point2d operator *(Point2d p, double t) => new Point2d(p.X * t, p.Y * t);
    public static Point2d operator /(Point2d p, double t) => new Point2d(p.X / t, p.Y / t);
    public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
    public static bool operator !=(Point2d a, Point2d b) => !(a == b);
    public bool Equals(Point2d other) => this == other;
    public override bool Equals(object obj) => obj is Point2d p && this == p;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
  }

  [Serializable]
  public struct Point2f : IEquatable<Point2f>
  {
    public Point2f(float x, float y) { X = x; Y = y; }
    public Point2f(double x, double y) { X = (float)x; Y = (float)y; }
    public float X { get; set; }
    public float Y { get; set; }
    public static Point2f Unset => new Point2f(RhinoMath.UnsetSingle, RhinoMath.UnsetSingle);
    public bool IsValid => RhinoMath.IsValidSingle(X) && RhinoMath.IsValidSingle(Y);
    public static bool operator ==(Point2f a, Point2f b) => a.X == b.X && a.Y == b.Y;
    public static bool operator !=(Point2f a, Point2f b) => !(a == b);
    public static implicit operator Point2d(Point2f p) => new Point2d(p.X, p.Y);
    public bool Equals(Point2f other) => this == other;
    public override bool Equals(object obj) => obj is Point2f p && this == p;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
  }

  [Serializable]
  public struct Point3f : IEquatable<Point3f>, IComparable<Point3f>
  {
    public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
    public static Point3f Origin => new Point3f(0, 0, 0);
    public static Point3f Unset => new Point3f(RhinoMath.UnsetSingle, RhinoMath.UnsetSingle, RhinoMath.UnsetSingle);
    public bool IsValid => RhinoMath.IsValidSingle(X) && RhinoMath.IsValidSingle(Y) && RhinoMath.IsValidSingle(Z);
    public double DistanceTo(Point3f other) => ((Point3d)this).DistanceTo(other);
    public double DistanceToSquared(Point3f other) => ((Point3d)this).DistanceToSquared(other);
    public void Transform(Transform xform) { this = (Point3f)(xform * (Point3d)this); }
    public bool EpsilonEquals(Point3f other, float epsilon) =>
      RhinoMath.EpsilonEquals(X, other.X, epsilon) && RhinoMath.EpsilonEquals(Y, other.Y, epsilon) && RhinoMath.EpsilonEquals(Z, other.Z, epsilon);
    public static Point3f Add(Point3f point, Vector3f vector) => point + vector;
    public static Vector3f Subtract(Point3f a, Point3f b) => a - b;

    public static Point3f operator +(Point3f p, Vector3f v) => new Point3f(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
    public static Point3f operator +(Point3f a, Point3f b) => new Point3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Point3f operator -(Point3f p, Vector3f v) => new Point3f(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
    public static Vector3f operator -(Point3f a, Point3f b) => new Vector3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Point3f operator *(Point3f p, float t) => new Point3f(p.X * t, p.Y * t, p.Z * t);
    public static Point3f operator *(float t, Point3f p) => p * t;
    public static Point3f operator /(Point3f p, float t) => new Point3f(p.X / t, p.Y / t, p.Z / t);
    public static bool operator ==(Point3f a, Point3f b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Point3f a, Point3f b) => !(a == b);
    public static explicit operator Point3f(Point3d p) => new Point3f((float)p.X, (float)p.Y, (float)p.Z);
    public static explicit operator Vector3f(Point3f p) => new Vector3f(p.X, p.Y, p.Z);

    public int CompareTo(Point3f other) => ((Point3d)this).CompareTo(other);
    public bool Equals(Point3f other) => this == other;
    public override bool Equals(object obj) => obj is Point3f p && this == p;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
  }
}
