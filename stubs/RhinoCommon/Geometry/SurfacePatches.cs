// Stand-in for RhinoCommon (Rhino's SDK, not served): NURBS surfaces from control points and breps
// gathered from patches. The served Rhino3dm package holds them; it has no join, merge, boolean or
// edge surface: joining and merging append, edge surfaces are Coons patches made here, booleans
// give no result.
extern alias R3;
using System;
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

    /// <summary>Merging gives one brep with the faces of all, as joining does here; null when there is none.</summary>
    public static Brep MergeBreps(IEnumerable<Brep> brepsToMerge, double tolerance) => JoinBreps(brepsToMerge, tolerance).FirstOrDefault();
    /// <summary>Booleans are a Rhino algorithm that no package serves: no result.</summary>
    public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance) => null;
    /// <summary>
    /// The surface through two to four sides: two are ruled; three or four, taken round in the given
    /// order (each turned to run on to the next), are a Coons patch, three closed by a fourth side of
    /// no length at the first corner. Straight sides give the bilinear patch of their corners; curved
    /// ones a degree 1 surface on 17 × 17 points of the patch.
    /// </summary>
    public static Brep CreateEdgeSurface(IEnumerable<Curve> curves)
    {
      var sides = curves.Select(c => c.DuplicateCurve()).ToList();
      if (sides.Count == 2) return CreateFromSurface(NurbsSurface.CreateRuledSurface(sides[0], sides[1]));
      for (int i = 0; i < sides.Count; i++)
      {
        Curve side = sides[i], next = sides[(i + 1) % sides.Count];
        Func<Point3d, double> gap = p => Math.Min(p.DistanceTo(next.PointAtStart), p.DistanceTo(next.PointAtEnd));
        if (gap(side.PointAtStart) < gap(side.PointAtEnd)) side.Reverse();
      }
      // Side i at share s of its run; a missing fourth side stays at the first corner.
      Func<int, double, Point3d> at = (i, s) => i < sides.Count ? sides[i].PointAt(sides[i].Domain.ParameterAt(s)) : sides[0].PointAtStart;
      Point3d p00 = at(0, 0), p10 = at(1, 0), p11 = at(2, 0), p01 = at(3, 0);
      int g = sides.All(c => c.IsLinear()) ? 1 : 16;
      var points = new List<Point3d>();
      for (int a = 0; a <= g; a++)
        for (int b = 0; b <= g; b++)
        {
          double u = a / (double)g, v = b / (double)g;
          points.Add((1 - v) * at(0, u) + v * at(2, 1 - u) + (1 - u) * at(3, 1 - v) + u * at(1, v)
            + -1 * ((1 - u) * (1 - v) * p00 + u * (1 - v) * p10 + (1 - u) * v * p01 + u * v * p11));
        }
      return CreateFromSurface(NurbsSurface.CreateFromPoints(points, g + 1, g + 1, 1, 1));
    }
  }
}
