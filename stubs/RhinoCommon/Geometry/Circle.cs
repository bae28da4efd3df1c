// Stand-in for RhinoCommon (Rhino's SDK, not served): circles, ellipses, boxes, cylinders, rays, point
// clouds and extrusions, and the nearest point of a brep. NURBS and brep forms come from the served
// Rhino3dm package.
extern alias R3;
using System;
using System.Collections.Generic;
using System.Linq;
using R3G = R3::Rhino.Geometry;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Circle
  {
    public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
    public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.XAxis, Vector3d.YAxis), radius) { }
    public static Circle Unset => new Circle(Plane.Unset, RhinoMath.UnsetValue);

    public Plane Plane { get; set; }
    public double Radius { get; set; }
    public Point3d Center => Plane.Origin;
    public Vector3d Normal => Plane.ZAxis;
    public bool IsValid => Plane.IsValid && RhinoMath.IsValidDouble(Radius) && Radius > 0;

    public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
    /// <summary>The circle point nearest the test point; the centre itself has none and gives Unset.</summary>
    public Point3d ClosestPoint(Point3d testPoint)
    {
      Plane.ClosestParameter(testPoint, out double s, out double t);
      if (s == 0 && t == 0) return Point3d.Unset;
      return PointAt(Math.Atan2(t, s));
    }
    internal R3G.Circle ToR3() => new R3G.Circle(Plane.ToR3(), Radius);
    public NurbsCurve ToNurbsCurve() => IsValid ? Curve.Wrap(ToR3().ToNurbsCurve()) as NurbsCurve : null;
  }

  [Serializable]
  public struct Ellipse
  {
    public Ellipse(Plane plane, double radius1, double radius2) { Plane = plane; Radius1 = radius1; Radius2 = radius2; }
    public Plane Plane { get; set; }
    public double Radius1 { get; set; }
    public double Radius2 { get; set; }
    public NurbsCurve ToNurbsCurve() => Curve.Wrap(new R3G.Ellipse(Plane.ToR3(), Radius1, Radius2).ToNurbsCurve()) as NurbsCurve;
  }


  [Serializable]
  public struct Cylinder
  {
    public Cylinder(Circle baseCircle, double height) { BaseCircle = baseCircle; Height1 = 0; Height2 = height; }
    public Circle BaseCircle { get; set; }
    public double Height1 { get; set; }
    public double Height2 { get; set; }
    internal R3G.Cylinder ToR3() => new R3G.Cylinder(BaseCircle.ToR3(), Height2 - Height1);
    public Brep ToBrep(bool capBottom, bool capTop) => Brep.CreateFromCylinder(this, capBottom, capTop);
  }

  [Serializable]
  public struct Ray3d
  {
    public Ray3d(Point3d position, Vector3d direction) { Position = position; Direction = direction; }
    public Point3d Position { get; set; }
    public Vector3d Direction { get; set; }
    public Point3d PointAt(double t) => Position + t * Direction;
  }

  /// <summary>A set of points.</summary>
  public class PointCloud : GeometryBase
  {
    private readonly List<Point3d> m_points;
    public PointCloud() { m_points = new List<Point3d>(); }
    public PointCloud(IEnumerable<Point3d> points) { m_points = points.ToList(); }
    public int Count => m_points.Count;
    public PointCloudItem this[int index] => new PointCloudItem(m_points[index]);
    /// <summary>The index of the point nearest the test point; -1 for an empty cloud.</summary>
    public int ClosestPoint(Point3d testPoint) => m_points.Count == 0 ? -1 : Rhino.Collections.Point3dList.ClosestIndexInList(m_points, testPoint);
    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.PointSet;
    public override bool Transform(Transform xform) { for (int i = 0; i < m_points.Count; i++) m_points[i] = xform * m_points[i]; return true; }
    public override BoundingBox GetBoundingBox(bool accurate) => m_points.Count == 0 ? BoundingBox.Empty : new BoundingBox(m_points);
    public override GeometryBase Duplicate() => CopyUserData(new PointCloud(m_points));
  }

  public class PointCloudItem
  {
    internal PointCloudItem(Point3d location) { Location = location; }
    public Point3d Location { get; }
  }

  /// <summary>A profile curve extruded along a line, as read from a model.</summary>
  public class Extrusion : Surface
  {
    internal Extrusion(R3G.Extrusion native) : base(native) { }
    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Extrusion;
  }

  public partial class Brep
  {
    /// <summary>The nearest point over all faces (trims are not taken into account), with its face, surface
    /// parameters and outward normal; false when it is farther than a positive maximumDistance.</summary>
    public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
    {
      closestPoint = Point3d.Unset; ci = new ComponentIndex(ComponentIndexType.InvalidType, -1); s = t = RhinoMath.UnsetValue; normal = Vector3d.Unset;
      foreach (var face in Faces)
      {
        face.ClosestPoint(testPoint, out double u, out double v);
        var p = face.PointAt(u, v);
        if (closestPoint.IsValid && p.DistanceToSquared(testPoint) >= closestPoint.DistanceToSquared(testPoint)) continue;
        closestPoint = p; s = u; t = v;
        ci = new ComponentIndex(ComponentIndexType.BrepFace, face.FaceIndex);
        normal = face.NormalAt(u, v);
        if (face.OrientationIsReversed) normal.Reverse();
      }
      return closestPoint.IsValid && (maximumDistance <= 0 || closestPoint.DistanceTo(testPoint) <= maximumDistance);
    }
    public static Brep CreateFromCylinder(Cylinder cylinder, bool capBottom, bool capTop) => Wrap(R3G.Brep.CreateFromCylinder(cylinder.ToR3(), capBottom, capTop));
  }
}
