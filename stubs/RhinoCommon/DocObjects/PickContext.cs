// Stand-in for RhinoCommon (Rhino's SDK, not served): the pick context that objects test against when
// the user picks in a view. The tests are done for real in pick coordinates (see
// RhinoViewport.GetPickTransform): the pick region spans -1..1 in x and y, the frustum -1 (far) to 1
// (near) in z. Depth is that z, so larger is nearer; distance is measured from the centre of the region.
using System;
using System.Collections.Generic;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public enum PickStyle { None = 0, PointPick = 1, WindowPick = 2, CrossingPick = 3 }
  public enum PickMode { Wireframe = 1, Shaded = 2 }

  public class PickContext : IDisposable
  {
    public enum MeshPickStyle { WireframePicking = 0, ShadedModePicking = 1 }
    public enum MeshHitFlag { Invalid = -1, Vertex = 0, Edge = 1, Face = 2 }

    private Transform m_xform = Transform.Identity;

    public RhinoView View { get; set; }
    public PickStyle PickStyle { get; set; }
    public PickMode PickMode { get; set; }
    public Line PickLine { get; set; }
    public bool SubObjectSelectionEnabled { get; set; }
    public bool PickGroupsEnabled { get; set; }

    public void SetPickTransform(Transform transform) => m_xform = transform;
    /// <summary>The document has no clipping planes here, so there is nothing to update.</summary>
    public void UpdateClippingPlanes() { }

    private static bool Inside(Point3d p) => Math.Abs(p.X) <= 1 && Math.Abs(p.Y) <= 1 && Math.Abs(p.Z) <= 1;
    private static double Distance(Point3d p) => Math.Sqrt(p.X * p.X + p.Y * p.Y);

    public bool PickFrustumTest(Point3d point, out double depth, out double distance)
    {
      var p = m_xform * point;
      depth = p.Z; distance = Distance(p);
      return Inside(p);
    }

    /// <summary>The point inside the frustum nearest the centre of the pick region (the nearer one on a tie).</summary>
    public bool PickFrustumTest(Point3d[] points, out int pointIndex, out double depth, out double distance)
    {
      pointIndex = -1; depth = double.NaN; distance = double.NaN;
      for (int i = 0; i < points.Length; i++)
      {
        if (!PickFrustumTest(points[i], out double d, out double r)) continue;
        if (pointIndex < 0 || r < distance || (r == distance && d > depth)) { pointIndex = i; depth = d; distance = r; }
      }
      return pointIndex >= 0;
    }

    /// <summary>The point of the line inside the frustum nearest the centre of the pick region, as a line parameter.</summary>
    public bool PickFrustumTest(Line line, out double t, out double depth, out double distance)
    {
      t = depth = distance = double.NaN;
      Point3d a = m_xform * line.From, b = m_xform * line.To;
      double t0 = 0, t1 = 1;
      for (int axis = 0; axis < 3; axis++)
      {
        double pa = a[axis], d = b[axis] - a[axis];
        if (Math.Abs(d) < 1e-300) { if (Math.Abs(pa) > 1) return false; continue; }
        double u0 = (-1 - pa) / d, u1 = (1 - pa) / d;
        if (u0 > u1) { var s = u0; u0 = u1; u1 = s; }
        t0 = Math.Max(t0, u0); t1 = Math.Min(t1, u1);
        if (t0 > t1) return false;
      }
      double dx = b.X - a.X, dy = b.Y - a.Y, dd = dx * dx + dy * dy;
      t = dd > 0 ? RhinoMath.Clamp(-(a.X * dx + a.Y * dy) / dd, t0, t1) : t0;
      var p = a + t * (b - a);
      depth = p.Z; distance = Distance(p);
      return true;
    }

    /// <summary>True when the box reaches into the frustum; tells whether it lies wholly inside.</summary>
    public bool PickFrustumTest(BoundingBox box, out bool boxCompletelyInFrustum)
    {
      boxCompletelyInFrustum = false;
      if (!box.IsValid) return false;
      var clip = new BoundingBox(m_xform.TransformList(box.GetCorners()));
      boxCompletelyInFrustum = Inside(clip.Min) && Inside(clip.Max);
      return clip.Max.X >= -1 && clip.Min.X <= 1 && clip.Max.Y >= -1 && clip.Min.Y <= 1 && clip.Max.Z >= -1 && clip.Min.Z <= 1;
    }

    /// <summary>
    /// Shaded picking hits the nearest face that the centre of the pick region crosses (hitIndex a face
    /// index); wireframe picking the vertex inside the region nearest its centre, else the topology edge
    /// nearest its centre (hitIndex a vertex or topology edge index).
    /// </summary>
    public bool PickFrustumTest(Mesh mesh, MeshPickStyle pickStyle, out Point3d hitPoint, out double depth, out double distance, out MeshHitFlag hitFlag, out int hitIndex)
    {
      hitPoint = Point3d.Unset; depth = distance = double.NaN; hitFlag = MeshHitFlag.Invalid; hitIndex = -1;
      if (mesh == null) return false;
      var world = mesh.Vertices.ToPoint3dArray();
      var clip = m_xform.TransformList(world);
      if (pickStyle == MeshPickStyle.ShadedModePicking)
      {
        for (int f = 0; f < mesh.Faces.Count; f++)
        {
          var face = mesh.Faces[f];
          foreach (var tri in face.IsQuad ? new[] { new[] { face.A, face.B, face.C }, new[] { face.A, face.C, face.D } } : new[] { new[] { face.A, face.B, face.C } })
          {
            if (!HitTriangle(clip[tri[0]], clip[tri[1]], clip[tri[2]], out double z, out var w) || (hitIndex >= 0 && z <= depth)) continue;
            hitIndex = f; depth = z; distance = 0; hitFlag = MeshHitFlag.Face;
            hitPoint = new Point3d(w.X * (Vector3d)world[tri[0]] + w.Y * (Vector3d)world[tri[1]] + w.Z * (Vector3d)world[tri[2]]);
          }
        }
        return hitIndex >= 0;
      }
      if (PickFrustumTest(world, out int vertex, out depth, out distance))
      {
        hitIndex = vertex; hitFlag = MeshHitFlag.Vertex; hitPoint = world[vertex];
        return true;
      }
      for (int e = 0; e < mesh.TopologyEdges.Count; e++)
      {
        var line = mesh.TopologyEdges.EdgeLine(e);
        if (!PickFrustumTest(line, out double t, out double d, out double r)) continue;
        if (hitIndex >= 0 && (r > distance || (r == distance && d <= depth))) continue;
        hitIndex = e; depth = d; distance = r; hitFlag = MeshHitFlag.Edge; hitPoint = line.PointAt(t);
      }
      return hitIndex >= 0;
    }

    /// <summary>Whether the centre axis of the pick region crosses the triangle inside the frustum, with the
    /// depth there and the barycentric weights.</summary>
    private static bool HitTriangle(Point3d a, Point3d b, Point3d c, out double z, out Vector3d weights)
    {
      z = double.NaN; weights = Vector3d.Unset;
      double det = (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y);
      if (Math.Abs(det) < 1e-300) return false;
      double wb = (-a.X * (c.Y - a.Y) + (c.X - a.X) * a.Y) / det;
      double wc = (-(b.X - a.X) * a.Y + a.X * (b.Y - a.Y)) / det;
      double wa = 1 - wb - wc;
      if (wa < 0 || wb < 0 || wc < 0) return false;
      z = wa * a.Z + wb * b.Z + wc * c.Z;
      weights = new Vector3d(wa, wb, wc);
      return Math.Abs(z) <= 1;
    }

    public void Dispose() { }
  }
}
