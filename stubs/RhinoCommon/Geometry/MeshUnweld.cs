// Stand-in for RhinoCommon (Rhino's SDK, not served): mesh unwelding, done here: a vertex is split
// between the fans of its faces that meet at a crease sharper than the angle tolerance.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public enum MeshType { Default = 0, Render = 1, Analysis = 2, Preview = 3, Any = 4 }

  public partial class Mesh
  {
    /// <summary>Splits each vertex between the groups of its faces joined across edges whose faces meet at no
    /// more than the angle tolerance; with modifyNormals the split vertices get their group's normal.</summary>
    public void Unweld(double angleToleranceRadians, bool modifyNormals)
    {
      if (m_faces.Count == 0) return;
      var faceNormals = m_faces.Select(f =>
      {
        Point3d a = m_vertices[f.A], b = m_vertices[f.B], c = m_vertices[f.C], d = m_vertices[f.D];
        var n = Vector3d.CrossProduct(c - a, d - b);
        n.Unitize();
        return n;
      }).ToArray();
      var incident = new List<int>[m_vertices.Count];
      for (int f = 0; f < m_faces.Count; f++)
        foreach (int v in m_faces[f].Corners) (incident[v] ?? (incident[v] = new List<int>())).Add(f);
      bool normals = m_normals.Count == m_vertices.Count, colors = m_colors.Count == m_vertices.Count, tcs = m_textureCoordinates.Count == m_vertices.Count;
      var groupNormals = new List<Tuple<int, Vector3d>>();
      int originalCount = m_vertices.Count;
      for (int v = 0; v < originalCount; v++)
      {
        var faces = incident[v];
        if (faces == null) continue;
        // union faces around v that share a second corner and meet smoothly
        var parent = faces.ToDictionary(f => f, f => f);
        Func<int, int> find = null;
        find = f => parent[f] == f ? f : (parent[f] = find(parent[f]));
        for (int i = 0; i < faces.Count; i++)
          for (int j = i + 1; j < faces.Count; j++)
          {
            int fi = faces[i], fj = faces[j];
            if (m_faces[fi].Corners.Intersect(m_faces[fj].Corners).Count() < 2) continue;
            if (Vector3d.VectorAngle(faceNormals[fi], faceNormals[fj]) <= angleToleranceRadians) parent[find(fi)] = find(fj);
          }
        bool first = true;
        foreach (var group in faces.GroupBy(find))
        {
          int index = v;
          if (!first)
          {
            index = m_vertices.Count;
            m_vertices.Add(m_vertices[v]);
            if (normals) m_normals.Add(m_normals[v]);
            if (colors) m_colors.Add(m_colors[v]);
            if (tcs) m_textureCoordinates.Add(m_textureCoordinates[v]);
            foreach (int f in group)
            {
              var c = m_faces[f];
              m_faces[f] = new MeshFace(c.A == v ? index : c.A, c.B == v ? index : c.B, c.C == v ? index : c.C, c.D == v ? index : c.D);
            }
          }
          first = false;
          var n = group.Aggregate(Vector3d.Zero, (s, f) => s + faceNormals[f]);
          n.Unitize();
          groupNormals.Add(Tuple.Create(index, n));
        }
      }
      if (modifyNormals)
      {
        if (m_normals.Count != m_vertices.Count) { m_normals.Clear(); m_normals.AddRange(Enumerable.Repeat(default(Vector3f), m_vertices.Count)); }
        foreach (var g in groupNormals) m_normals[g.Item1] = (Vector3f)g.Item2;
      }
      Changed();
    }
  }
}
