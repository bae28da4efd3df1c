// Stand-in for RhinoCommon (Rhino's SDK, not served): 4x4 transformation matrices.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Transform : IEquatable<Transform>
  {
    public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

    public Transform(double diagonalValue) : this()
    {
      M00 = M11 = M22 = diagonalValue; M33 = 1.0;
    }

    public static Transform Identity => new Transform(1.0);
    public static Transform Unset
    {
      get
      {
        var t = new Transform();
        for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) t[i, j] = RhinoMath.UnsetValue;
        return t;
      }
    }

    public double this[int row, int column]
    {
      get
      {
        switch (row * 4 + column)
        {
          case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
          case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
          case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
          case 12: return M30; case 13: return M31; case 14: return M32; case 15: return M33;
          default: throw new IndexOutOfRangeException();
        }
      }
      set
      {
        switch (row * 4 + column)
        {
          case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
          case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
          case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
          case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; case 15: M33 = value; break;
          default: throw new IndexOutOfRangeException();
        }
      }
    }

    public bool IsValid
    {
      get
      {
        for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) if (!RhinoMath.IsValidDouble(this[i, j])) return false;
        return true;
      }
    }
    public bool IsIdentity => this == Identity;
    public bool IsZero
    {
      get
      {
        for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) if (this[i, j] != 0) return false;
        return true;
      }
    }
    public double Determinant
    {
      get
      {
        var m = ToArray();
        return Det4(m);
      }
    }
    public TransformSimilarityType SimilarityType
    {
      get
      {
        if (M30 != 0 || M31 != 0 || M32 != 0 || M33 != 1) return TransformSimilarityType.NotSimilarity;
        var x = new Vector3d(M00, M10, M20); var y = new Vector3d(M01, M11, M21); var z = new Vector3d(M02, M12, M22);
        double s = x.Length;
        if (s <= 0 || Math.Abs(y.Length - s) > 1e-9 * s || Math.Abs(z.Length - s) > 1e-9 * s) return TransformSimilarityType.NotSimilarity;
        if (Math.Abs(x * y) > 1e-9 * s * s || Math.Abs(y * z) > 1e-9 * s * s || Math.Abs(x * z) > 1e-9 * s * s) return TransformSimilarityType.NotSimilarity;
        return Determinant > 0 ? TransformSimilarityType.OrientationPreserving : TransformSimilarityType.OrientationReversing;
      }
    }

    public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);
    public static Transform Translation(double dx, double dy, double dz)
    {
      var t = Identity; t.M03 = dx; t.M13 = dy; t.M23 = dz; return t;
    }
    public static Transform Scale(Point3d anchor, double scaleFactor) => Scale(new Plane(anchor, Vector3d.XAxis, Vector3d.YAxis), scaleFactor, scaleFactor, scaleFactor);
    public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor)
    {
      var s = Identity; s.M00 = xScaleFactor; s.M11 = yScaleFactor; s.M22 = zScaleFactor;
      return ChangeBasis(plane, Plane.WorldXY) * s * ChangeBasis(Plane.WorldXY, plane);
    }
    public static Transform Rotation(double angleRadians, Point3d rotationCenter) => Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);
    public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) =>
      Rotation(Math.Sin(angleRadians), Math.Cos(angleRadians), rotationAxis, rotationCenter);
    public static Transform Rotation(double sinAngle, double cosAngle, Vector3d rotationAxis, Point3d rotationCenter)
    {
      var a = rotationAxis; a.Unitize();
      // Rhino kills the noise of a quarter or whole turn, so a full turn maps a point onto itself exactly.
      if (Math.Abs(sinAngle) >= 1 - RhinoMath.SqrtEpsilon && Math.Abs(cosAngle) <= RhinoMath.SqrtEpsilon) { cosAngle = 0; sinAngle = Math.Sign(sinAngle); }
      if (Math.Abs(cosAngle) >= 1 - RhinoMath.SqrtEpsilon && Math.Abs(sinAngle) <= RhinoMath.SqrtEpsilon) { cosAngle = Math.Sign(cosAngle); sinAngle = 0; }
      double c = cosAngle, s = sinAngle, t = 1 - c;
      var r = Identity;
      r.M00 = t * a.X * a.X + c; r.M01 = t * a.X * a.Y - s * a.Z; r.M02 = t * a.X * a.Z + s * a.Y;
      r.M10 = t * a.X * a.Y + s * a.Z; r.M11 = t * a.Y * a.Y + c; r.M12 = t * a.Y * a.Z - s * a.X;
      r.M20 = t * a.X * a.Z - s * a.Y; r.M21 = t * a.Y * a.Z + s * a.X; r.M22 = t * a.Z * a.Z + c;
      var o = rotationCenter;
      var ro = r * o;
      r.M03 = o.X - ro.X; r.M13 = o.Y - ro.Y; r.M23 = o.Z - ro.Z;
      return r;
    }
    /// <summary>The rotation that turns startDirection into endDirection about rotationCenter.</summary>
    public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter)
    {
      var a = startDirection; var b = endDirection;
      if (!a.Unitize() || !b.Unitize()) return Identity;
      var axis = Vector3d.CrossProduct(a, b);
      double s = axis.Length, c = a * b;
      if (s < 1e-12)
      {
        if (c > 0) return Identity;
        axis = new Vector3d(); axis.PerpendicularTo(a);
        return Rotation(0.0, -1.0, axis, rotationCenter);
      }
      return Rotation(s, c, axis, rotationCenter);
    }
    public static Transform Rotation(Vector3d x0, Vector3d y0, Vector3d z0, Vector3d x1, Vector3d y1, Vector3d z1) =>
      PlaneToPlane(new Plane(Point3d.Origin, x0, y0), new Plane(Point3d.Origin, x1, y1));
    public static Transform Mirror(Point3d pointOnMirrorPlane, Vector3d normalToMirrorPlane) => Mirror(new Plane(pointOnMirrorPlane, normalToMirrorPlane));
    public static Transform Mirror(Plane mirrorPlane)
    {
      var n = mirrorPlane.Normal; n.Unitize();
      var p = mirrorPlane.Origin;
      double d = n.X * p.X + n.Y * p.Y + n.Z * p.Z;
      var m = Identity;
      m.M00 = 1 - 2 * n.X * n.X; m.M01 = -2 * n.X * n.Y; m.M02 = -2 * n.X * n.Z; m.M03 = 2 * d * n.X;
      m.M10 = -2 * n.Y * n.X; m.M11 = 1 - 2 * n.Y * n.Y; m.M12 = -2 * n.Y * n.Z; m.M13 = 2 * d * n.Y;
      m.M20 = -2 * n.Z * n.X; m.M21 = -2 * n.Z * n.Y; m.M22 = 1 - 2 * n.Z * n.Z; m.M23 = 2 * d * n.Z;
      return m;
    }
    public static Transform PlanarProjection(Plane plane)
    {
      var n = plane.Normal; n.Unitize();
      var p = plane.Origin;
      double d = n.X * p.X + n.Y * p.Y + n.Z * p.Z;
      var m = Identity;
      m.M00 = 1 - n.X * n.X; m.M01 = -n.X * n.Y; m.M02 = -n.X * n.Z; m.M03 = d * n.X;
      m.M10 = -n.Y * n.X; m.M11 = 1 - n.Y * n.Y; m.M12 = -n.Y * n.Z; m.M13 = d * n.Y;
      m.M20 = -n.Z * n.X; m.M21 = -n.Z * n.Y; m.M22 = 1 - n.Z * n.Z; m.M23 = d * n.Z;
      return m;
    }
    /// <summary>Maps plane0 onto plane1 (origin to origin, axes to axes).</summary>
    public static Transform PlaneToPlane(Plane plane0, Plane plane1)
    {
      var f = Identity; // world -> plane1 frame
      f.M00 = plane1.XAxis.X; f.M01 = plane1.YAxis.X; f.M02 = plane1.ZAxis.X; f.M03 = plane1.Origin.X;
      f.M10 = plane1.XAxis.Y; f.M11 = plane1.YAxis.Y; f.M12 = plane1.ZAxis.Y; f.M13 = plane1.Origin.Y;
      f.M20 = plane1.XAxis.Z; f.M21 = plane1.YAxis.Z; f.M22 = plane1.ZAxis.Z; f.M23 = plane1.Origin.Z;
      var g = Identity; // plane0 frame coordinates
      var o = plane0.Origin;
      g.M00 = plane0.XAxis.X; g.M01 = plane0.XAxis.Y; g.M02 = plane0.XAxis.Z; g.M03 = -(plane0.XAxis * (Vector3d)o);
      g.M10 = plane0.YAxis.X; g.M11 = plane0.YAxis.Y; g.M12 = plane0.YAxis.Z; g.M13 = -(plane0.YAxis * (Vector3d)o);
      g.M20 = plane0.ZAxis.X; g.M21 = plane0.ZAxis.Y; g.M22 = plane0.ZAxis.Z; g.M23 = -(plane0.ZAxis * (Vector3d)o);
      return f * g;
    }
    /// <summary>Maps coordinates relative to plane0 to coordinates relative to plane1.</summary>
    public static Transform ChangeBasis(Plane plane0, Plane plane1) => PlaneToPlane(plane1, Plane.WorldXY) * PlaneToPlane(Plane.WorldXY, plane0);
    public static Transform Multiply(Transform a, Transform b) => a * b;

    public bool TryGetInverse(out Transform inverseTransform)
    {
      inverseTransform = Unset;
      var m = ToArray();
      double det = Det4(m);
      if (Math.Abs(det) < 1e-300) return false;
      var inv = new Transform();
      for (int i = 0; i < 4; i++)
        for (int j = 0; j < 4; j++)
        {
          var minor = new double[3, 3];
          for (int r = 0, mr = 0; r < 4; r++)
          {
            if (r == j) continue;
            for (int c = 0, mc = 0; c < 4; c++)
            {
              if (c == i) continue;
              minor[mr, mc++] = m[r, c];
            }
            mr++;
          }
          double cof = Det3(minor) * (((i + j) % 2 == 0) ? 1 : -1);
          inv[i, j] = cof / det;
        }
      inverseTransform = inv;
      return true;
    }
    public Transform Transpose()
    {
      var t = new Transform();
      for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) t[i, j] = this[j, i];
      return t;
    }
    public Point3d[] TransformList(IEnumerable<Point3d> points)
    {
      var list = new List<Point3d>();
      foreach (var p in points) list.Add(this * p);
      return list.ToArray();
    }

    private double[,] ToArray()
    {
      var m = new double[4, 4];
      for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) m[i, j] = this[i, j];
      return m;
    }
    private static double Det3(double[,] m) =>
      m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
    private static double Det4(double[,] m)
    {
      double det = 0;
      for (int c = 0; c < 4; c++)
      {
        var minor = new double[3, 3];
        for (int r = 1; r < 4; r++)
          for (int cc = 0, mc = 0; cc < 4; cc++)
          {
            if (cc == c) continue;
            minor[r - 1, mc++] = m[r, cc];
          }
        det += ((c % 2 == 0) ? 1 : -1) * m[0, c] * Det3(minor);
      }
      return det;
    }

    public static Transform operator *(Transform a, Transform b)
    {
      var r = new Transform();
      for (int i = 0; i < 4; i++)
        for (int j = 0; j < 4; j++)
          r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
      return r;
    }
    public static Point3d operator *(Transform m, Point3d p)
    {
      double x = m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03;
      double y = m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13;
      double z = m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23;
      double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
      if (w != 0 && w != 1) { x /= w; y /= w; z /= w; }
      return new Point3d(x, y, z);
    }
    public static Vector3d operator *(Transform m, Vector3d v)
    {
      v.Transform(m);
      return v;
    }
    public static bool operator ==(Transform a, Transform b)
    {
      for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) if (a[i, j] != b[i, j]) return false;
      return true;
    }
    public static bool operator !=(Transform a, Transform b) => !(a == b);
    public bool Equals(Transform other) => this == other;
    public override bool Equals(object obj) => obj is Transform t && this == t;
    public override int GetHashCode() => M00.GetHashCode() ^ M11.GetHashCode() ^ M22.GetHashCode() ^ M03.GetHashCode() ^ M13.GetHashCode() ^ M23.GetHashCode();
    public override string ToString() => $"R0=({M00},{M01},{M02},{M03}), R1=({M10},{M11},{M12},{M13}), R2=({M20},{M21},{M22},{M23}), R3=({M30},{M31},{M32},{M33})";
  }

  public enum TransformSimilarityType { OrientationReversing = -1, NotSimilarity = 0, OrientationPreserving = 1 }
}
