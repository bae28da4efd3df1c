// Stand-in for RhinoCommon (Rhino's SDK, not served): a box given by a plane and three intervals
// along its axes.
using System;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Box
  {
    public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
    {
      Plane = basePlane; X = xSize; Y = ySize; Z = zSize;
    }

    public static Box Unset => new Box(Plane.Unset, Interval.Unset, Interval.Unset, Interval.Unset);
    public Plane Plane { get; set; }
    public Interval X { get; set; }
    public Interval Y { get; set; }
    public Interval Z { get; set; }
    public bool IsValid => Plane.IsValid && X.IsValid && Y.IsValid && Z.IsValid;
    public Point3d Center => Plane.PointAt(X.Mid, Y.Mid, Z.Mid);
    public Point3d PointAt(double x, double y, double z) => Plane.PointAt(X.ParameterAt(x), Y.ParameterAt(y), Z.ParameterAt(z));
    public Point3d[] GetCorners()
    {
      var b = this;
      return new[] { 0, 1 }.SelectMany(k => new[] { b.PointAt(0, 0, k), b.PointAt(1, 0, k), b.PointAt(1, 1, k), b.PointAt(0, 1, k) }).ToArray();
    }
    public BoundingBox BoundingBox => IsValid ? new BoundingBox(GetCorners()) : BoundingBox.Unset;
    /// <summary>Moves the box's plane by the transform: right for rotations and translations.</summary>
    public bool Transform(Transform xform)
    {
      var plane = Plane;
      if (!plane.Transform(xform)) return false;
      Plane = plane;
      return true;
    }
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Box ({0}, {1}, {2}) at {3}", X.Length, Y.Length, Z.Length, Center);
  }
}
