// Stand-in for RhinoCommon (Rhino's SDK, not served): conversions to and from the served Rhino3dm
// package, which does the NURBS evaluation behind the stand-in's curves and surfaces.
extern alias R3;
using R3G = R3::Rhino.Geometry;

namespace Rhino.Geometry
{
  internal static class Native
  {
    public static R3G.Point3d ToR3(this Point3d p) => new R3G.Point3d(p.X, p.Y, p.Z);
    public static Point3d ToRh(this R3G.Point3d p) => new Point3d(p.X, p.Y, p.Z);
    public static R3G.Vector3d ToR3(this Vector3d v) => new R3G.Vector3d(v.X, v.Y, v.Z);
    public static Vector3d ToRh(this R3G.Vector3d v) => new Vector3d(v.X, v.Y, v.Z);
    public static R3G.Interval ToR3(this Interval i) => new R3G.Interval(i.T0, i.T1);
    public static Interval ToRh(this R3G.Interval i) => new Interval(i.T0, i.T1);
    public static R3G.Point4d ToR3(this Point4d p) => new R3G.Point4d(p.X, p.Y, p.Z, p.W);
    public static Point4d ToRh(this R3G.Point4d p) => new Point4d(p.X, p.Y, p.Z, p.W);
    public static R3G.Plane ToR3(this Plane p) => new R3G.Plane(p.Origin.ToR3(), p.XAxis.ToR3(), p.YAxis.ToR3());
    public static Plane ToRh(this R3G.Plane p) => new Plane(p.Origin.ToRh(), p.XAxis.ToRh(), p.YAxis.ToRh());
    public static BoundingBox ToRh(this R3G.BoundingBox b) => new BoundingBox(b.Min.ToRh(), b.Max.ToRh());
    public static R3G.Line ToR3(this Line l) => new R3G.Line(l.From.ToR3(), l.To.ToR3());
    public static R3G.Continuity ToR3(this Continuity c) => (R3G.Continuity)(int)c;
    public static R3G.Transform ToR3(this Transform t)
    {
      var r = new R3G.Transform();
      for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) r[i, j] = t[i, j];
      return r;
    }
  }
}
