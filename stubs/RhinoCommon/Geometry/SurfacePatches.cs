// Stand-in for RhinoCommon (Rhino's SDK, not served): NURBS surfaces from control points and breps
// gathered from patches. The served Rhino3dm package holds them; it has no join, merge, boolean or
// edge surface, so joining appends and the others give no result.
extern alias R3;
using System.Collections.Generic;
using System.Linq;
using R3G = R3::Rhino.Geometry;

namespace Rhino.Geometry
{
  public partial class NurbsSurface
  {
    /// <summary>A clamped uniform surface on the uCount × vCount control points, point (u, v) at u * vCount + v.</summary>
    public static NurbsSurface CreateFromPoints(IEnumerable<Point3d> points, int uCount, int vCount, int uDegree, int vDegree)
    {
      var pts = points.ToArray();
      var native = R3G.NurbsSurface.Create(3, false, uDegree + 1, vDegree + 1, uCount, vCount);
      for (int u = 0; u < uCount; u++)
        for (int v = 0; v < vCount; v++)
          native.Points.SetPoint(u, v, pts[u * vCount + v].ToR3());
      native.KnotsU.CreateUniformKnots(1.0);
      native.KnotsV.CreateUniformKnots(1.0);
      return new NurbsSurface(native);
    }
  }

  public partial class Brep
  {
    public void Append(Brep other) => m_native.Append(other.m_native);

    /// <summary>
    /// Joining is a Rhino algorithm that Rhino3dm does not serve: the breps (nulls skipped) are
    /// appended as faces of one brep, their shared edges left unmerged. Empty when there is none.
    /// </summary>
    public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
    {
      Brep joined = null;
      foreach (var brep in brepsToJoin.Where(b => b != null))
      {
        if (joined == null) joined = brep.DuplicateBrep();
        else joined.Append(brep);
      }
      return joined == null ? new Brep[0] : new[] { joined };
    }

    /// <summary>Merging is a Rhino algorithm that no package serves: no result.</summary>
    public static Brep MergeBreps(IEnumerable<Brep> brepsToMerge, double tolerance) => null;
    /// <summary>Booleans are a Rhino algorithm that no package serves: no result.</summary>
    public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance) => null;
    /// <summary>Edge surfaces are a Rhino algorithm that no package serves: no result.</summary>
    public static Brep CreateEdgeSurface(IEnumerable<Curve> curves) => null;
  }
}
