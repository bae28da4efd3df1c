// Stand-in for RhinoCommon (Rhino's SDK, not served): point objects and space morphs.
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public class Point : GeometryBase
  {
    public Point(Point3d location) { Location = location; }
    public Point3d Location { get; set; }
    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Point;
    public override bool IsValid => Location.IsValid;
    public override bool Transform(Transform xform) { Location = xform * Location; return true; }
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
    public override GeometryBase Duplicate() => CopyUserData(new Point(Location));
  }

  /// <summary>A deformation of space, applied point by point.</summary>
  public abstract class SpaceMorph
  {
    public abstract Point3d MorphPoint(Point3d point);
    public double Tolerance { get; set; }
  }
}
