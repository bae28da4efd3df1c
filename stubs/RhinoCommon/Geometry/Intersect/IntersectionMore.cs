// Stand-in for RhinoCommon (Rhino's SDK, not served): ray and plane intersections with meshes, done
// here. Brep and plane intersection is a Rhino algorithm that no package serves: it finds nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
  public static partial class Intersection
  {
    /// <summary>The ray parameter of the first face hit (a point at Position + t Direction); negative when the ray misses.</summary>
    public static double MeshRay(Mesh mesh, Ray3d ray)
    {
      if (mesh == null || ray.Direction.IsZero) return -1.0;
      double best = double.MaxValue;
      var v = mesh.m_vertices;
      // a segment long enough to pass the whole mesh, then scaled back to ray parameters
      var box = mesh.GetBoundingBox(false);
      double reach = (box.Max - box.Min).Length + box.Center.DistanceTo(ray.Position) + 1;
      double scale = reach / ray.Direction.Length;
      var end = ray.PointAt(scale);
      foreach (var face in mesh.m_faces)
        if (SegmentTriangle(ray.Position, end, v[face.A], v[face.B], v[face.C], 0, out double t, out _, out _) ||
            (face.IsQuad && SegmentTriangle(ray.Position, end, v[face.A], v[face.C], v[face.D], 0, out t, out _, out _)))
          if (t >= 0) best = Math.Min(best, t * scale);
      return best == double.MaxValue ? -1.0 : best;
    }

    /// <summary>The polylines where the plane cuts the mesh, each chained from the triangle crossings; null when none.</summary>
    public static Polyline[] MeshPlane(Mesh mesh, Plane plane)
    {
      if (mesh == null || !plane.IsValid) return null;
      var segments = new List<Line>();
      var v = mesh.m_vertices;
      foreach (var face in mesh.m_faces)
        foreach (var tri in face.IsQuad ? new[] { new[] { face.A, face.B, face.C }, new[] { face.A, face.C, face.D } } : new[] { new[] { face.A, face.B, face.C } })
        {
          var pts = new List<Point3d>();
          for (int k = 0; k < 3; k++)
          {
            Point3d a = v[tri[k]], b = v[tri[(k + 1) % 3]];
            double da = plane.DistanceTo(a), db = plane.DistanceTo(b);
            if (da == 0) pts.Add(a);
            if ((da < 0 && db > 0) || (da > 0 && db < 0)) pts.Add(a + da / (da - db) * (b - a));
          }
          if (pts.Count == 2 && pts[0].DistanceTo(pts[1]) > 0) segments.Add(new Line(pts[0], pts[1]));
        }
      if (segments.Count == 0) return null;
      double tol = 1e-9 * (mesh.GetBoundingBox(false).Diagonal.Length + 1);
      // an edge lying in the plane is found from both its faces: keep it once
      for (int i = 0; i < segments.Count; i++)
        for (int j = segments.Count - 1; j > i; j--)
          if ((segments[i].From.DistanceTo(segments[j].From) <= tol && segments[i].To.DistanceTo(segments[j].To) <= tol) ||
              (segments[i].From.DistanceTo(segments[j].To) <= tol && segments[i].To.DistanceTo(segments[j].From) <= tol))
            segments.RemoveAt(j);
      var result = new List<Polyline>();
      while (segments.Count > 0)
      {
        var chain = new Polyline { segments[0].From, segments[0].To };
        segments.RemoveAt(0);
        for (bool grown = true; grown;)
        {
          grown = false;
          for (int i = 0; i < segments.Count; i++)
          {
            var s = segments[i];
            Point3d head = chain[0], tail = chain[chain.Count - 1];
            if (s.From.DistanceTo(tail) <= tol) chain.Add(s.To);
            else if (s.To.DistanceTo(tail) <= tol) chain.Add(s.From);
            else if (s.To.DistanceTo(head) <= tol) chain.Insert(0, s.From);
            else if (s.From.DistanceTo(head) <= tol) chain.Insert(0, s.To);
            else continue;
            segments.RemoveAt(i--);
            grown = true;
          }
        }
        result.Add(chain);
      }
      return result.ToArray();
    }

    /// <summary>Brep and plane intersection is a Rhino algorithm that no package serves: nothing is found.</summary>
    public static bool BrepPlane(Brep brep, Plane plane, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
    {
      intersectionCurves = new Curve[0];
      intersectionPoints = new Point3d[0];
      return false;
    }
  }
}
