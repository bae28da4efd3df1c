// Stand-in for RhinoCommon (Rhino's SDK, not served): arcs (held by the served Rhino3dm package),
// spheres and rectangles.
extern alias R3;
using System;
using R3G = R3::Rhino.Geometry;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Arc
  {
    internal R3G.Arc m_native;
    /// <summary>The arc from startPoint through pointOnInterior to endPoint; invalid when they are collinear.</summary>
    public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint) { m_native = new R3G.Arc(startPoint.ToR3(), pointOnInterior.ToR3(), endPoint.ToR3()); }
    /// <summary>The part of the circle over the angle interval, in radians from its plane's x axis.</summary>
    public Arc(Circle circle, Interval angleIntervalRadians) { m_native = new R3G.Arc(circle.ToR3(), angleIntervalRadians.ToR3()); }
    public NurbsCurve ToNurbsCurve() => m_native.IsValid ? Curve.Wrap(m_native.ToNurbsCurve()) as NurbsCurve : null;
  }

  [Serializable]
  public struct Sphere
  {
    internal Plane m_plane;
    internal double m_radius;
    public Sphere(Plane equatorialPlane, double radius) { m_plane = equatorialPlane; m_radius = radius; }
    public Sphere(Point3d center, double radius) : this(new Plane(center, Vector3d.XAxis, Vector3d.YAxis), radius) { }

    internal Point3d PointAt(double longitudeRadians, double latitudeRadians) =>
      m_plane.PointAt(m_radius * Math.Cos(latitudeRadians) * Math.Cos(longitudeRadians), m_radius * Math.Cos(latitudeRadians) * Math.Sin(longitudeRadians), m_radius * Math.Sin(latitudeRadians));

    /// <summary>Longitude in [0, 2π) about the equatorial plane's z axis from its x axis, latitude
    /// in [-π/2, π/2]; false for the centre.</summary>
    public bool ClosestParameter(Point3d testPoint, out double longitudeRadians, out double latitudeRadians)
    {
      m_plane.RemapToPlaneSpace(testPoint, out Point3d p);
      longitudeRadians = Math.Atan2(p.Y, p.X);
      if (longitudeRadians < 0) longitudeRadians += 2 * Math.PI;
      latitudeRadians = Math.Atan2(p.Z, Math.Sqrt(p.X * p.X + p.Y * p.Y));
      return !((Vector3d)p).IsZero;
    }

    /// <summary>Moves the equatorial plane and scales the radius as the transform scales its x axis (a similarity is assumed).</summary>
    public bool Transform(Transform xform)
    {
      var o = xform * m_plane.Origin;
      double scale = (xform * (m_plane.Origin + m_plane.XAxis) - o).Length;
      if (!m_plane.Transform(xform)) return false;
      m_radius *= scale;
      return true;
    }
  }

  [Serializable]
  public struct Rectangle3d
  {
    private Plane m_plane;
    private Interval m_x, m_y;
    public Rectangle3d(Plane plane, Interval width, Interval height) { m_plane = plane; m_x = width; m_y = height; }

    /// <summary>Corner 0 at (x.T0, y.T0), then (x.T1, y.T0), (x.T1, y.T1) and (x.T0, y.T1).</summary>
    internal Point3d Corner(int index) => m_plane.PointAt(index == 0 || index == 3 ? m_x.T0 : m_x.T1, index < 2 ? m_y.T0 : m_y.T1);

    /// <summary>Moves the plane; the extents scale as the transform scales the plane's axes (rectangles cannot be skewed).</summary>
    public bool Transform(Transform xform)
    {
      var o = xform * m_plane.Origin;
      Vector3d x = xform * (m_plane.Origin + m_plane.XAxis) - o, y = xform * (m_plane.Origin + m_plane.YAxis) - o;
      var plane = new Plane(o, x, y);
      if (!plane.IsValid) return false;
      m_plane = plane; m_x *= x.Length; m_y *= y.Length;
      return true;
    }

    /// <summary>The four corners and the first again.</summary>
    public Polyline ToPolyline() => new Polyline(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });
  }
}
