// Stand-in for RhinoCommon (Rhino's SDK, not served): texture mappings, which the served Rhino3dm
// package builds and evaluates.
extern alias R3;
using Rhino.Geometry;
using R3G = R3::Rhino.Geometry;
using R3R = R3::Rhino.Render;

namespace Rhino.Render
{
  public class TextureMapping
  {
    private readonly R3R.TextureMapping m_native;
    private TextureMapping(R3R.TextureMapping native) { m_native = native; }
    private static TextureMapping Wrap(R3R.TextureMapping native) => native == null ? null : new TextureMapping(native);

    public static TextureMapping CreatePlaneMapping(Plane plane, Interval dx, Interval dy, Interval dz) =>
      Wrap(R3R.TextureMapping.CreatePlaneMapping(plane.ToR3(), dx.ToR3(), dy.ToR3(), dz.ToR3()));
    public static TextureMapping CreateBoxMapping(Plane plane, Interval dx, Interval dy, Interval dz, bool capped) =>
      Wrap(R3R.TextureMapping.CreateBoxMapping(plane.ToR3(), dx.ToR3(), dy.ToR3(), dz.ToR3(), capped));
    public static TextureMapping CreateSphereMapping(Sphere sphere) =>
      Wrap(R3R.TextureMapping.CreateSphereMapping(new R3G.Sphere(sphere.m_plane.ToR3(), sphere.m_radius)));

    /// <summary>The texture coordinates of the point with the normal.</summary>
    internal bool Evaluate(Point3d point, Vector3d normal, out Point3d textureCoordinate)
    {
      int rc = m_native.Evaluate(point.ToR3(), normal.ToR3(), out R3G.Point3d t);
      textureCoordinate = t.ToRh();
      return rc != 0;
    }
  }
}
