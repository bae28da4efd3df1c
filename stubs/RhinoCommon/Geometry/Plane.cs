// Stand-in for RhinoCommon (Rhino's SDK, not served): an oriented plane.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Plane : IEquatable<Plane>
  {
    private Point3d m_origin;
    private Vector3d m_xaxis, m_yaxis, m_zaxis;

    public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
    {
      m_origin = origin;
      m_xaxis = xDirection; m_xaxis.Unitize();
      m_yaxis = yDirection - (yDirection * m_xaxis) * m_xaxis; m_yaxis.Unitize();
      m_zaxis = Vector3d.CrossProduct(m_xaxis, m_yaxis); m_zaxis.Unitize();
    }
    public Plane(Point3d origin, Vector3d normal)
    {
      m_origin = origin;
      m_zaxis = normal; m_zaxis.Unitize();
      m_xaxis = new Vector3d(); m_xaxis.PerpendicularTo(m_zaxis); m_xaxis.Unitize();
      m_yaxis = Vector3d.CrossProduct(m_zaxis, m_xaxis); m_yaxis.Unitize();
    }
    public Plane(Point3d origin, Point3d xPoint, Point3d yPoint)
    {
      this = new Plane(origin, xPoint - origin, yPoint - origin);
    }
    public Plane(double a, double b, double c, double d)
    {
      var n = new Vector3d(a, b, c);
      double len2 = n * n;
      var origin = len2 > 0 ? new Point3d(-d * a / len2, -d * b / len2, -d * c / len2) : Point3d.Origin;
      this = new Plane(origin, n);
    }
    public Plane(Plane other) { this = other; }

    public Point3d Origin { get => m_origin; set => m_origin = value; }
    public double OriginZ { get => m_origin.Z; set => m_origin.Z = value; }
    public Vector3d XAxis { get => m_xaxis; set => m_xaxis = value; }
    public Vector3d YAxis { get => m_yaxis; set => m_yaxis = value; }
    public Vector3d ZAxis { get => m_zaxis; set => m_zaxis = value; }
    public Vector3d Normal => m_zaxis;

    public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
    public static Plane WorldYZ => new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis);
    public static Plane WorldZX => new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis);
    public static Plane Unset
    {
      get
      {
        var p = new Plane();
        p.m_origin = Point3d.Unset; p.m_xaxis = Vector3d.Unset; p.m_yaxis = Vector3d.Unset; p.m_zaxis = Vector3d.Unset;
        return p;
      }
    }

    /// <summary>
    /// Checks unit lengths and X·Y orthogonality only. RhinoCommon's IsValid also requires the
    /// three axes to form a right-handed orthonormal frame, so here a skewed or reversed ZAxis
    /// still passes.
    /// </summary>
    public bool IsValid =>
      m_origin.IsValid && m_zaxis.IsValid && Math.Abs(m_xaxis.Length - 1) < 1e-6 && Math.Abs(m_yaxis.Length - 1) < 1e-6 &&
      Math.Abs(m_zaxis.Length - 1) < 1e-6 && Math.Abs(m_xaxis * m_yaxis) < 1e-6;

    public Point3d PointAt(double u, double v) => m_origin + u * m_xaxis + v * m_yaxis;
    public Point3d PointAt(double u, double v, double w) => m_origin + u * m_xaxis + v * m_yaxis + w * m_zaxis;
    public bool ClosestParameter(Point3d testPoint, out double s, out double t)
    {
      var v = testPoint - m_origin;
      s = v * m_xaxis; t = v * m_yaxis;
      return true;
    }
    public Point3d ClosestPoint(Point3d testPoint) => ClosestParameter(testPoint, out double s, out double t) ? PointAt(s, t) : Point3d.Unset;
    public double DistanceTo(Point3d testPoint) => (testPoint - m_origin) * m_zaxis;
    public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
    {
      var v = ptSample - m_origin;
      ptPlane = new Point3d(v * m_xaxis, v * m_yaxis, v * m_zaxis);
      return true;
    }

    public void Flip()
    {
      var x = m_xaxis; m_xaxis = m_yaxis; m_yaxis = x; m_zaxis = -m_zaxis;
    }
    public bool Transform(Transform xform)
    {
      var o = xform * m_origin;
      var px = xform * (m_origin + m_xaxis);
      var py = xform * (m_origin + m_yaxis);
      var p = new Plane(o, px - o, py - o);
      if (!p.IsValid) return false;
      this = p;
      return true;
    }
    public bool Translate(Vector3d delta) { m_origin += delta; return true; }
    public bool Rotate(double angle, Vector3d axis) => Rotate(angle, axis, m_origin);
    public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation) => Transform(Geometry.Transform.Rotation(angle, axis, centerOfRotation));
    public bool Rotate(double sinAngle, double cosAngle, Vector3d axis) => Rotate(Math.Atan2(sinAngle, cosAngle), axis);

    public bool EpsilonEquals(Plane other, double epsilon) =>
      m_origin.EpsilonEquals(other.m_origin, epsilon) && m_xaxis.EpsilonEquals(other.m_xaxis, epsilon) &&
      m_yaxis.EpsilonEquals(other.m_yaxis, epsilon) && m_zaxis.EpsilonEquals(other.m_zaxis, epsilon);
    public Plane Clone() => this;

    /// <summary>Least squares plane through the points: the normal is the eigenvector of the
    /// smallest eigenvalue of their covariance matrix (Jacobi iteration).</summary>
    public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane) => FitPlaneToPoints(points, out plane, out double _);
    public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane, out double maximumDeviation)
    {
      plane = Unset; maximumDeviation = 0;
      var pts = points?.ToList();
      if (pts == null || pts.Count < 3) return PlaneFitResult.Failure;
      double cx = pts.Average(p => p.X), cy = pts.Average(p => p.Y), cz = pts.Average(p => p.Z);
      var a = new double[3, 3];
      foreach (var p in pts)
      {
        double[] d = { p.X - cx, p.Y - cy, p.Z - cz };
        for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) a[i, j] += d[i] * d[j];
      }
      var v = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
      for (int sweep = 0; sweep < 50; sweep++)
      {
        double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
        if (off < 1e-15) break;
        for (int p = 0; p < 2; p++)
          for (int q = p + 1; q < 3; q++)
          {
            if (Math.Abs(a[p, q]) < 1e-300) continue;
            double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
            double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
            if (theta == 0) t = 1;
            double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
            for (int k = 0; k < 3; k++)
            {
              double akp = a[k, p], akq = a[k, q];
              a[k, p] = c * akp - s * akq; a[k, q] = s * akp + c * akq;
            }
            for (int k = 0; k < 3; k++)
            {
              double apk = a[p, k], aqk = a[q, k];
              a[p, k] = c * apk - s * aqk; a[q, k] = s * apk + c * aqk;
            }
            for (int k = 0; k < 3; k++)
            {
              double vkp = v[k, p], vkq = v[k, q];
              v[k, p] = c * vkp - s * vkq; v[k, q] = s * vkp + c * vkq;
            }
          }
      }
      int min = 0;
      for (int i = 1; i < 3; i++) if (a[i, i] < a[min, min]) min = i;
      var normal = new Vector3d(v[0, min], v[1, min], v[2, min]);
      if (!normal.Unitize()) return PlaneFitResult.Failure;
      plane = new Plane(new Point3d(cx, cy, cz), normal);
      double dev = 0;
      foreach (var p in pts) dev = Math.Max(dev, Math.Abs(plane.DistanceTo(p)));
      maximumDeviation = dev;
      return dev <= RhinoMath.ZeroTolerance ? PlaneFitResult.Success : PlaneFitResult.Inconclusive;
    }

    public static bool operator ==(Plane a, Plane b) => a.m_origin == b.m_origin && a.m_xaxis == b.m_xaxis && a.m_yaxis == b.m_yaxis && a.m_zaxis == b.m_zaxis;
    public static bool operator !=(Plane a, Plane b) => !(a == b);
    public bool Equals(Plane other) => this == other;
    public override bool Equals(object obj) => obj is Plane p && this == p;
    public override int GetHashCode() => m_origin.GetHashCode() ^ m_xaxis.GetHashCode() ^ m_yaxis.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Origin={0} XAxis={1}, YAxis={2}, ZAxis={3}", m_origin, m_xaxis, m_yaxis, m_zaxis);
  }

  public enum PlaneFitResult { Failure = -1, Success = 0, Inconclusive = 1 }
}
