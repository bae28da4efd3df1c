// Stand-in for RhinoCommon (Rhino's SDK, not served): vectors.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Vector3d : IEquatable<Vector3d>, IComparable<Vector3d>
  {
    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Vector3d(Point3d point) : this(point.X, point.Y, point.Z) { }
    public Vector3d(Vector3f vector) : this(vector.X, vector.Y, vector.Z) { }
    public Vector3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }

    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public static Vector3d Zero => new Vector3d(0, 0, 0);
    public static Vector3d XAxis => new Vector3d(1, 0, 0);
    public static Vector3d YAxis => new Vector3d(0, 1, 0);
    public static Vector3d ZAxis => new Vector3d(0, 0, 1);
    public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public double this[int index]
    {
      get { return index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new IndexOutOfRangeException(); }
      set { if (index == 0) X = value; else if (index == 1) Y = value; else if (index == 2) Z = value; else throw new IndexOutOfRangeException(); }
    }

    public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
    /// <summary>The length; 0 for a vector with an unset coordinate.</summary>
    public double Length => IsValid ? Math.Sqrt(X * X + Y * Y + Z * Z) : 0.0;
    public double SquareLength => X * X + Y * Y + Z * Z;
    public bool IsZero => X == 0 && Y == 0 && Z == 0;
    public bool IsUnitVector => Math.Abs(Length - 1.0) <= RhinoMath.SqrtEpsilon;
    public double MaximumCoordinate => Math.Max(Math.Abs(X), Math.Max(Math.Abs(Y), Math.Abs(Z)));
    public double MinimumCoordinate => Math.Min(Math.Abs(X), Math.Min(Math.Abs(Y), Math.Abs(Z)));

    public bool Unitize()
    {
      double len = Length;
      if (len <= 0 || !IsValid) return false;
      X /= len; Y /= len; Z /= len;
      return true;
    }
    public bool Reverse() { X = -X; Y = -Y; Z = -Z; return true; }
    public void Transform(Transform xform)
    {
      double x = xform.M00 * X + xform.M01 * Y + xform.M02 * Z;
      double y = xform.M10 * X + xform.M11 * Y + xform.M12 * Z;
      double z = xform.M20 * X + xform.M21 * Y + xform.M22 * Z;
      X = x; Y = y; Z = z;
    }
    public bool Rotate(double angleRadians, Vector3d rotationAxis)
    {
      if (!RhinoMath.IsValidDouble(angleRadians) || !rotationAxis.IsValid) return false;
      Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, Point3d.Origin));
      return true;
    }

    /// <summary>1 when parallel, -1 when anti-parallel, 0 otherwise (tolerance in radians).</summary>
    public int IsParallelTo(Vector3d other) => IsParallelTo(other, RhinoMath.DefaultAngleTolerance);
    public int IsParallelTo(Vector3d other, double angleTolerance)
    {
      double ll = Length * other.Length;
      if (ll <= 0) return 0;
      double cos = (this * other) / ll;
      double cosTol = Math.Cos(angleTolerance);
      if (cos >= cosTol) return 1;
      if (cos <= -cosTol) return -1;
      return 0;
    }
    public int IsParallelTo(Vector3f other, double angleTolerance) => IsParallelTo(new Vector3d(other), angleTolerance);

    /// <summary>Sets this to a unit vector perpendicular to other.</summary>
    public bool PerpendicularTo(Vector3d other)
    {
      double x = other.X, y = other.Y, z = other.Z;
      Vector3d v;
      if (Math.Abs(y) > Math.Abs(x)) v = Math.Abs(z) > Math.Abs(y) ? new Vector3d(z, 0, -x) : new Vector3d(-y, x, 0);
      else if (Math.Abs(z) > Math.Abs(x)) v = new Vector3d(z, 0, -x);
      else if (x != 0) v = new Vector3d(-y, x, 0);
      else { this = Zero; return false; }
      v.Unitize();
      this = v;
      return true;
    }

    public bool EpsilonEquals(Vector3d other, double epsilon) =>
      RhinoMath.EpsilonEquals(X, other.X, epsilon) && RhinoMath.EpsilonEquals(Y, other.Y, epsilon) && RhinoMath.EpsilonEquals(Z, other.Z, epsilon);

    public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
      new Vector3d(a.Y * b.Z - b.Y * a.Z, a.Z * b.X - b.Z * a.X, a.X * b.Y - b.X * a.Y);
    public static double Multiply(Vector3d a, Vector3d b) => a * b;
    public static Vector3d Multiply(Vector3d v, double t) => v * t;
    public static Vector3d Multiply(double t, Vector3d v) => v * t;
    public static Vector3d Add(Vector3d a, Vector3d b) => a + b;
    public static Vector3d Subtract(Vector3d a, Vector3d b) => a - b;
    public static Vector3d Divide(Vector3d v, double t) => v / t;

    /// <summary>Angle in radians between two vectors, in [0, pi]; RhinoMath.UnsetValue for zero vectors.</summary>
    public static double VectorAngle(Vector3d a, Vector3d b)
    {
      if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
      double dot = a * b;
      if (dot > 1.0) dot = 1.0;
      if (dot < -1.0) dot = -1.0;
      return Math.Acos(dot);
    }
    /// <summary>Signed angle in [0, 2 pi) measured counter-clockwise around the plane's normal.</summary>
    public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
    {
      Point3d pa = plane.Origin + a, pb = plane.Origin + b;
      plane.ClosestParameter(pa, out double ax, out double ay);
      plane.ClosestParameter(pb, out double bx, out double by);
      double angle = Math.Atan2(by, bx) - Math.Atan2(ay, ax);
      if (angle < 0) angle += 2.0 * Math.PI;
      return angle;
    }
    public static double VectorAngle(Vector3d a, Vector3d b, Vector3d vNormal) => VectorAngle(a, b, new Plane(Point3d.Origin, vNormal));

    public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
    public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);
    public static Vector3d operator *(double t, Vector3d v) => v * t;
    public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    public static Vector3d operator /(Vector3d v, double t) => new Vector3d(v.X / t, v.Y / t, v.Z / t);
    public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
    public static bool operator <(Vector3d a, Vector3d b) => a.CompareTo(b) < 0;
    public static bool operator >(Vector3d a, Vector3d b) => a.CompareTo(b) > 0;
    public static implicit operator Vector3d(Vector3f v) => new Vector3d(v);

    public int CompareTo(Vector3d other) => ((Point3d)this).CompareTo((Point3d)other);
    public bool Equals(Vector3d other) => this == other;
    public override bool Equals(object obj) => obj is Vector3d v && this == v;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
  }

  [Serializable]
  public struct Vector3f : IEquatable<Vector3f>
  {
    public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }

    public static Vector3f Zero => new Vector3f(0, 0, 0);
    public static Vector3f XAxis => new Vector3f(1, 0, 0);
    public static Vector3f YAxis => new Vector3f(0, 1, 0);
    public static Vector3f ZAxis => new Vector3f(0, 0, 1);
    public static Vector3f Unset => new Vector3f(RhinoMath.UnsetSingle, RhinoMath.UnsetSingle, RhinoMath.UnsetSingle);

    public bool IsValid => RhinoMath.IsValidSingle(X) && RhinoMath.IsValidSingle(Y) && RhinoMath.IsValidSingle(Z);
    public double Length => Math.Sqrt((double)X * X + (double)Y * Y + (double)Z * Z);
    public double SquareLength => (double)X * X + (double)Y * Y + (double)Z * Z;
    public bool IsZero => X == 0 && Y == 0 && Z == 0;

    public bool Unitize()
    {
      double len = Length;
      if (len <= 0 || !IsValid) return false;
      X = (float)(X / len); Y = (float)(Y / len); Z = (float)(Z / len);
      return true;
    }
    public void Reverse() { X = -X; Y = -Y; Z = -Z; }
    public void Transform(Transform xform)
    {
      var v = new Vector3d(this);
      v.Transform(xform);
      this = (Vector3f)v;
    }
    public bool PerpendicularTo(Vector3f other)
    {
      var v = new Vector3d();
      bool rc = v.PerpendicularTo(other);
      this = (Vector3f)v;
      return rc;
    }

    public static Vector3f CrossProduct(Vector3f a, Vector3f b) =>
      new Vector3f(a.Y * b.Z - b.Y * a.Z, a.Z * b.X - b.Z * a.X, a.X * b.Y - b.X * a.Y);
    public static Vector3f Multiply(Vector3f v, float t) => v * t;
    public static Vector3f Multiply(float t, Vector3f v) => v * t;
    public static float Multiply(Vector3f a, Vector3f b) => a * b;
    public static Vector3f Add(Vector3f a, Vector3f b) => a + b;
    public static Vector3f Subtract(Vector3f a, Vector3f b) => a - b;

    public static Vector3f operator +(Vector3f a, Vector3f b) => new Vector3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3f operator -(Vector3f a, Vector3f b) => new Vector3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3f operator -(Vector3f v) => new Vector3f(-v.X, -v.Y, -v.Z);
    public static Vector3f operator *(Vector3f v, float t) => new Vector3f(v.X * t, v.Y * t, v.Z * t);
    public static Vector3f operator *(float t, Vector3f v) => v * t;
    public static Vector3d operator *(Vector3f v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);
    public static Vector3d operator *(double t, Vector3f v) => v * t;
    public static float operator *(Vector3f a, Vector3f b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    public static Vector3f operator /(Vector3f v, float t) => new Vector3f(v.X / t, v.Y / t, v.Z / t);
    public static bool operator ==(Vector3f a, Vector3f b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Vector3f a, Vector3f b) => !(a == b);
    public static explicit operator Vector3f(Vector3d v) => new Vector3f((float)v.X, (float)v.Y, (float)v.Z);
    public static explicit operator Point3f(Vector3f v) => new Point3f(v.X, v.Y, v.Z);

    public bool Equals(Vector3f other) => this == other;
    public override bool Equals(object obj) => obj is Vector3f v && this == v;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
  }

  [Serializable]
  public struct Vector2d : IEquatable<Vector2d>
  {
    public Vector2d(double x, double y) { X = x; Y = y; }
    public double X { get; set; }
    public double Y { get; set; }
    public static Vector2d Zero => new Vector2d(0, 0);
    public static Vector2d Unset => new Vector2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public double Length => Math.Sqrt(X * X + Y * Y);
    public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y);
    public bool Unitize()
    {
      double len = Length;
      if (len <= 0) return false;
      X /= len; Y /= len;
      return true;
    }
    public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
    public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
    public static Vector2d operator -(Vector2d v) => new Vector2d(-v.X, -v.Y);
    public static Vector2d operator *(Vector2d v, double t) => new Vector2d(v.X * t, v.Y * t);
    public static Vector2d operator *(double t, Vector2d v) => v * t;
    public static double operator *(Vector2d a, Vector2d b) => a.X * b.X + a.Y * b.Y;
    public static Vector2d operator /(Vector2d v, double t) => new Vector2d(v.X / t, v.Y / t);
    public static bool operator ==(Vector2d a, Vector2d b) => a.X == b.X && a.Y == b.Y;
    public static bool operator !=(Vector2d a, Vector2d b) => !(a == b);
    public bool Equals(Vector2d other) => this == other;
    public override bool Equals(object obj) => obj is Vector2d v && this == v;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
  }
}
