// Stand-in for RhinoCommon (Rhino's SDK, not served): polygon meshes with their vertices, faces,
// normals and topology, computed here for real, as are closest points, naked edges, orientation,
// welding, spheres, grids of untrimmed brep faces and fans of trimmed ones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  [Serializable]
  public struct MeshFace : IEquatable<MeshFace>
  {
    public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
    public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
    public int A { get; set; }
    public int B { get; set; }
    public int C { get; set; }
    public int D { get; set; }
    public static MeshFace Unset => new MeshFace(-1, -1, -1, -1);
    public bool IsTriangle => C == D;
    public bool IsQuad => C != D;
    public bool IsValid() => A >= 0 && B >= 0 && C >= 0 && D >= 0 && A != B && B != C && C != A && (IsTriangle || (D != A && D != B));
    public bool IsValid(int vertexCount) => IsValid() && A < vertexCount && B < vertexCount && C < vertexCount && D < vertexCount;
    public int this[int index]
    {
      get { switch (index) { case 0: return A; case 1: return B; case 2: return C; case 3: return D; default: throw new IndexOutOfRangeException(); } }
      set { switch (index) { case 0: A = value; break; case 1: B = value; break; case 2: C = value; break; case 3: D = value; break; default: throw new IndexOutOfRangeException(); } }
    }
    /// <summary>Reverses the winding: a quad ABCD becomes ADCB, a triangle ABC becomes ACB.</summary>
    public MeshFace Flip() => IsQuad ? new MeshFace(A, D, C, B) : new MeshFace(A, C, B);
    /// <summary>The corners in order: three for a triangle, four for a quad.</summary>
    internal int[] Corners => IsQuad ? new[] { A, B, C, D } : new[] { A, B, C };
    public static bool operator ==(MeshFace a, MeshFace b) => a.A == b.A && a.B == b.B && a.C == b.C && a.D == b.D;
    public static bool operator !=(MeshFace a, MeshFace b) => !(a == b);
    public bool Equals(MeshFace other) => this == other;
    public override bool Equals(object obj) => obj is MeshFace f && this == f;
    public override int GetHashCode() => A ^ (B << 8) ^ (C << 16) ^ (D << 24);
    public override string ToString() => IsQuad ? $"Q({A}, {B}, {C}, {D})" : $"T({A}, {B}, {C})";
  }

  [Serializable]
  public struct IndexPair
  {
    public IndexPair(int i, int j) { I = i; J = j; }
    public int I { get; set; }
    public int J { get; set; }
    public int this[int index] => index == 0 ? I : J;
  }

  public class MeshingParameters
  {
    public MeshingParameters() { }
    /// <summary>
    /// The density is ignored in this stub; RhinoCommon's constructor derives its meshing settings
    /// from it. With a minimum edge length, only that length is kept here.
    /// </summary>
    public MeshingParameters(double density) { }
    public MeshingParameters(double density, double minimumEdgeLength) { MinimumEdgeLength = minimumEdgeLength; }
    public static MeshingParameters Default => new MeshingParameters();
    /// <summary>
    /// Default and Smooth give the same blank settings in this stub, unlike RhinoCommon, where they
    /// are different presets.
    /// </summary>
    public static MeshingParameters Smooth => new MeshingParameters();
    public double MinimumEdgeLength { get; set; }
    public double Tolerance { get; set; }
  }

  [Serializable]
  public partial class Mesh : GeometryBase
  {
    internal readonly List<Point3f> m_vertices = new List<Point3f>();
    internal readonly List<MeshFace> m_faces = new List<MeshFace>();
    internal readonly List<Vector3f> m_normals = new List<Vector3f>();
    internal readonly List<Vector3f> m_faceNormals = new List<Vector3f>();
    internal readonly List<System.Drawing.Color> m_colors = new List<System.Drawing.Color>();
    internal readonly List<Point2f> m_textureCoordinates = new List<Point2f>();
    [NonSerialized] private MeshTopology m_topology;

    public Mesh() { }

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Mesh;
    public override bool IsValid => m_vertices.Count > 0 && m_faces.Count > 0 && m_faces.All(f => f.IsValid(m_vertices.Count));

    public MeshVertexList Vertices => new MeshVertexList(this);
    public MeshFaceList Faces => new MeshFaceList(this);
    public MeshVertexNormalList Normals => new MeshVertexNormalList(this);
    public MeshFaceNormalList FaceNormals => new MeshFaceNormalList(this);
    public MeshTextureCoordinateList TextureCoordinates => new MeshTextureCoordinateList(this);
    public MeshTopologyVertexList TopologyVertices => new MeshTopologyVertexList(Topology, this);
    public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(Topology, this);

    internal MeshTopology Topology => m_topology ?? (m_topology = new MeshTopology(this));
    internal void Changed() { m_topology = null; }

    /// <summary>True when every topology edge borders exactly two faces.</summary>
    public bool IsClosed
    {
      get
      {
        if (m_faces.Count == 0) return false;
        var t = Topology;
        for (int e = 0; e < t.EdgeFaces.Count; e++) if (t.EdgeFaces[e].Count != 2) return false;
        return true;
      }
    }

    public Mesh DuplicateMesh()
    {
      var m = new Mesh();
      m.m_vertices.AddRange(m_vertices);
      m.m_faces.AddRange(m_faces);
      m.m_normals.AddRange(m_normals);
      m.m_faceNormals.AddRange(m_faceNormals);
      m.m_colors.AddRange(m_colors);
      m.m_textureCoordinates.AddRange(m_textureCoordinates);
      return CopyUserData(m);
    }
    public override GeometryBase Duplicate() => DuplicateMesh();

    public void Append(Mesh other)
    {
      if (other == null) return;
      int offset = m_vertices.Count;
      bool normals = m_normals.Count == m_vertices.Count && other.m_normals.Count == other.m_vertices.Count;
      m_vertices.AddRange(other.m_vertices);
      if (normals) m_normals.AddRange(other.m_normals); else m_normals.Clear();
      foreach (var f in other.m_faces) m_faces.Add(new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset));
      m_faceNormals.Clear();
      m_colors.Clear();
      m_textureCoordinates.Clear();
      Changed();
    }
    public void Append(IEnumerable<Mesh> meshes)
    {
      foreach (var m in meshes) Append(m);
    }

    /// <summary>Drops invalid faces and the vertices that no face uses.</summary>
    public bool Compact()
    {
      var faces = m_faces.Where(f => f.IsValid(m_vertices.Count)).ToList();
      var used = new bool[m_vertices.Count];
      foreach (var f in faces) foreach (var i in f.Corners) used[i] = true;
      var map = new int[m_vertices.Count];
      var vertices = new List<Point3f>();
      var normals = new List<Vector3f>();
      bool hasNormals = m_normals.Count == m_vertices.Count;
      for (int i = 0; i < m_vertices.Count; i++)
      {
        map[i] = -1;
        if (!used[i]) continue;
        map[i] = vertices.Count;
        vertices.Add(m_vertices[i]);
        if (hasNormals) normals.Add(m_normals[i]);
      }
      m_vertices.Clear(); m_vertices.AddRange(vertices);
      m_normals.Clear(); m_normals.AddRange(normals);
      m_faces.Clear();
      foreach (var f in faces) m_faces.Add(new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D]));
      m_faceNormals.Clear();
      m_colors.Clear();
      m_textureCoordinates.Clear();
      Changed();
      return true;
    }

    /// <summary>Reverses face winding (and normals) where asked.</summary>
    public void Flip(bool vertexNormals, bool faceNormals, bool faceOrientation)
    {
      if (faceOrientation) for (int i = 0; i < m_faces.Count; i++) m_faces[i] = m_faces[i].Flip();
      if (vertexNormals) for (int i = 0; i < m_normals.Count; i++) m_normals[i] = -m_normals[i];
      if (faceNormals) for (int i = 0; i < m_faceNormals.Count; i++) m_faceNormals[i] = -m_faceNormals[i];
      Changed();
    }

    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < m_vertices.Count; i++) m_vertices[i] = (Point3f)(xform * (Point3d)m_vertices[i]);
      for (int i = 0; i < m_normals.Count; i++) { var n = (Vector3d)m_normals[i]; n.Transform(xform); n.Unitize(); m_normals[i] = (Vector3f)n; }
      for (int i = 0; i < m_faceNormals.Count; i++) { var n = (Vector3d)m_faceNormals[i]; n.Transform(xform); n.Unitize(); m_faceNormals[i] = (Vector3f)n; }
      return true;
    }
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(m_vertices.Select(p => (Point3d)p));

    /// <summary>The nearest point on the faces (quads as two triangles); Point3d.Unset for a mesh without faces.</summary>
    public Point3d ClosestPoint(Point3d testPoint)
    {
      var best = Point3d.Unset;
      double d = double.MaxValue;
      foreach (var f in m_faces)
      {
        if (!f.IsValid(m_vertices.Count)) continue;
        for (int k = 0; k < (f.IsQuad ? 2 : 1); k++)
        {
          var q = ClosestOnTriangle(testPoint, m_vertices[f.A], m_vertices[k == 0 ? f.B : f.C], m_vertices[k == 0 ? f.C : f.D]);
          double dq = q.DistanceToSquared(testPoint);
          if (dq < d) { d = dq; best = q; }
        }
      }
      return best;
    }
    /// <summary>Closest point on triangle abc by its Voronoi regions (Ericson, Real-Time Collision Detection 5.1.5).</summary>
    private static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
    {
      Vector3d ab = b - a, ac = c - a, ap = p - a;
      double d1 = ab * ap, d2 = ac * ap;
      if (d1 <= 0 && d2 <= 0) return a;
      var bp = p - b;
      double d3 = ab * bp, d4 = ac * bp;
      if (d3 >= 0 && d4 <= d3) return b;
      double vc = d1 * d4 - d3 * d2;
      if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
      var cp = p - c;
      double d5 = ab * cp, d6 = ac * cp;
      if (d6 >= 0 && d5 <= d6) return c;
      double vb = d5 * d2 - d1 * d6;
      if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
      double va = d3 * d6 - d5 * d4;
      if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
      double den = va + vb + vc;
      if (!(Math.Abs(den) > 0)) return a;
      return a + ab * (vb / den) + ac * (vc / den);
    }

    /// <summary>+1 when the edge of face f that ends at its corner k runs from the lower to the higher topology vertex, else -1.</summary>
    private int EdgeDirection(int f, int k)
    {
      var c = m_faces[f].Corners;
      var ti = Topology.TopologyIndex;
      return ti[c[(k + c.Length - 1) % c.Length]] < ti[c[k]] ? 1 : -1;
    }

    /// <summary>The naked edges (those of a single face) chained into polylines that follow their
    /// faces' direction; null when there are none.</summary>
    public Polyline[] GetNakedEdges()
    {
      var t = Topology;
      var next = new Dictionary<int, List<int[]>>();  // from topology vertex -> {to, edge}
      var targets = new HashSet<int>();
      for (int f = 0; f < m_faces.Count; f++)
        for (int k = 0; k < t.FaceEdges[f].Length; k++)
        {
          int e = t.FaceEdges[f][k];
          if (t.EdgeFaces[e].Count != 1) continue;
          var pair = t.Edges[e];
          int from = EdgeDirection(f, k) > 0 ? pair.I : pair.J, to = from == pair.I ? pair.J : pair.I;
          if (!next.TryGetValue(from, out var list)) next[from] = list = new List<int[]>();
          list.Add(new[] { to, e });
          targets.Add(to);
        }
      if (next.Count == 0) return null;
      var used = new HashSet<int>();
      var result = new List<Polyline>();
      Func<int, Point3d> at = v => m_vertices[t.VertexGroups[v][0]];
      foreach (var start in next.Keys.OrderBy(v => targets.Contains(v) ? 1 : 0).ToList())
        while (next[start].Any(x => !used.Contains(x[1])))
        {
          var line = new Polyline { at(start) };
          int v = start;
          while (next.TryGetValue(v, out var list) && list.FirstOrDefault(x => !used.Contains(x[1])) is int[] step)
          {
            used.Add(step[1]);
            v = step[0];
            line.Add(at(v));
          }
          result.Add(line);
        }
      return result.ToArray();
    }

    /// <summary>+1 for a closed, consistently oriented mesh whose normals point outwards, -1 when
    /// they point inwards, 0 otherwise.</summary>
    public int SolidOrientation()
    {
      if (!IsClosed) return 0;
      var t = Topology;
      var sum = new int[t.Edges.Count];
      for (int f = 0; f < m_faces.Count; f++)
        for (int k = 0; k < t.FaceEdges[f].Length; k++) sum[t.FaceEdges[f][k]] += EdgeDirection(f, k);
      if (sum.Any(s => s != 0)) return 0;
      var center = GetBoundingBox(false).Center;
      double volume = 0;
      foreach (var f in m_faces)
      {
        var c = f.Corners;
        for (int k = 1; k + 1 < c.Length; k++)
          volume += ((Point3d)m_vertices[c[0]] - center) * Vector3d.CrossProduct((Point3d)m_vertices[c[k]] - center, (Point3d)m_vertices[c[k + 1]] - center);
      }
      return volume > 0 ? 1 : volume < 0 ? -1 : 0;
    }

    /// <summary>Flips faces so that neighbours run along their shared edges in opposite directions;
    /// in each connected piece the orientation most faces already have is kept. Returns the number
    /// of faces flipped.</summary>
    public int UnifyNormals()
    {
      var t = Topology;
      var flip = new bool[m_faces.Count];
      var seen = new bool[m_faces.Count];
      int flipped = 0;
      for (int seed = 0; seed < m_faces.Count; seed++)
      {
        if (seen[seed]) continue;
        var piece = new List<int> { seed };
        seen[seed] = true;
        for (int n = 0; n < piece.Count; n++)
        {
          int f = piece[n];
          for (int k = 0; k < t.FaceEdges[f].Length; k++)
          {
            int e = t.FaceEdges[f][k], dir = EdgeDirection(f, k) * (flip[f] ? -1 : 1);
            foreach (int g in t.EdgeFaces[e])
            {
              if (seen[g]) continue;
              int kg = Array.IndexOf(t.FaceEdges[g], e);
              flip[g] = EdgeDirection(g, kg) == dir;
              seen[g] = true;
              piece.Add(g);
            }
          }
        }
        bool invert = piece.Count(f => flip[f]) * 2 > piece.Count;
        foreach (int f in piece)
        {
          if (flip[f] == invert) continue;
          m_faces[f] = m_faces[f].Flip();
          if (m_faceNormals.Count == m_faces.Count) m_faceNormals[f] = -m_faceNormals[f];
          flipped++;
        }
      }
      if (flipped > 0)
      {
        Changed();
        if (m_normals.Count == m_vertices.Count) Normals.ComputeNormals();
      }
      return flipped;
    }

    /// <summary>Faces that share an edge share its vertices when their normals differ by less than
    /// the angle, and have vertices of their own along it otherwise. Vertex normals are recomputed.</summary>
    public void Weld(double angleToleranceRadians)
    {
      var t = Topology;
      var normals = m_faces.Select(f => MeshVertexNormalList.FaceNormalOf(m_vertices, f, true)).ToArray();
      // Union-find over face corners (face * 4 + corner).
      var parent = Enumerable.Range(0, m_faces.Count * 4).ToArray();
      Func<int, int> root = null;
      root = x => parent[x] == x ? x : (parent[x] = root(parent[x]));
      Func<int, int, int> corner = (f, v) => { var c = m_faces[f].Corners; for (int k = 0; k < c.Length; k++) if (t.TopologyIndex[c[k]] == v) return f * 4 + k; return -1; };
      for (int e = 0; e < t.Edges.Count; e++)
      {
        var faces = t.EdgeFaces[e];
        for (int i = 0; i < faces.Count; i++)
          for (int j = i + 1; j < faces.Count; j++)
          {
            if (faces[i] == faces[j] || Vector3d.VectorAngle(normals[faces[i]], normals[faces[j]]) >= angleToleranceRadians) continue;
            foreach (int v in new[] { t.Edges[e].I, t.Edges[e].J })
            {
              int a = corner(faces[i], v), b = corner(faces[j], v);
              if (a >= 0 && b >= 0) parent[root(a)] = root(b);
            }
          }
      }
      var index = new Dictionary<int, int>();
      var vertices = new List<Point3f>();
      var colors = new List<System.Drawing.Color>();
      var coordinates = new List<Point2f>();
      bool hasColors = m_colors.Count == m_vertices.Count, hasCoordinates = m_textureCoordinates.Count == m_vertices.Count;
      for (int f = 0; f < m_faces.Count; f++)
      {
        var face = m_faces[f];
        var c = face.Corners;
        for (int k = 0; k < c.Length; k++)
        {
          int r = root(f * 4 + k);
          if (!index.TryGetValue(r, out int n))
          {
            index[r] = n = vertices.Count;
            vertices.Add(m_vertices[c[k]]);
            if (hasColors) colors.Add(m_colors[c[k]]);
            if (hasCoordinates) coordinates.Add(m_textureCoordinates[c[k]]);
          }
          face[k] = n;
        }
        if (c.Length == 3) face.D = face.C;
        m_faces[f] = face;
      }
      m_vertices.Clear(); m_vertices.AddRange(vertices);
      m_colors.Clear(); m_colors.AddRange(colors);
      m_textureCoordinates.Clear(); m_textureCoordinates.AddRange(coordinates);
      Changed();
      Normals.ComputeNormals();
    }

    /// <summary>A sphere of xCount faces around and yCount from pole to pole: quads, and triangles
    /// at the single pole vertices, facing outwards, with exact normals.</summary>
    public static Mesh CreateFromSphere(Sphere sphere, int xCount, int yCount)
    {
      xCount = Math.Max(3, xCount); yCount = Math.Max(2, yCount);
      var mesh = new Mesh();
      Action<Point3d> add = p =>
      {
        mesh.m_vertices.Add((Point3f)p);
        var n = p - sphere.m_plane.Origin; n.Unitize();
        mesh.m_normals.Add((Vector3f)n);
      };
      add(sphere.PointAt(0, -Math.PI / 2));
      for (int j = 1; j < yCount; j++)
        for (int i = 0; i < xCount; i++) add(sphere.PointAt(2 * Math.PI * i / xCount, -Math.PI / 2 + Math.PI * j / yCount));
      add(sphere.PointAt(0, Math.PI / 2));
      int north = mesh.m_vertices.Count - 1;
      Func<int, int, int> ring = (j, i) => 1 + (j - 1) * xCount + i % xCount;
      for (int i = 0; i < xCount; i++)
      {
        mesh.m_faces.Add(new MeshFace(0, ring(1, i + 1), ring(1, i)));
        for (int j = 1; j + 1 < yCount; j++) mesh.m_faces.Add(new MeshFace(ring(j, i), ring(j, i + 1), ring(j + 1, i + 1), ring(j + 1, i)));
        mesh.m_faces.Add(new MeshFace(ring(yCount - 1, i), ring(yCount - 1, i + 1), north));
      }
      return mesh;
    }

    /// <summary>One mesh per face: a grid on an untrimmed face, a fan from the middle of the outer
    /// loop on a trimmed one (whole for a convex trim, as a cap's circle); a face reversed to the
    /// brep is flipped.</summary>
    public static Mesh[] CreateFromBrep(Brep brep)
    {
      if (brep == null || brep.Faces.Count == 0) return null;
      var meshes = new List<Mesh>();
      foreach (var face in brep.Faces)
      {
        var loop = face.IsSurface ? null : face.OuterLoopPoints(32);
        if (loop != null)
        {
          var fan = new Mesh();
          fan.m_vertices.Add((Point3f)face.PointAt(loop.Average(p => p.X), loop.Average(p => p.Y)));
          foreach (var p in loop) fan.m_vertices.Add((Point3f)face.PointAt(p.X, p.Y));
          for (int i = 0; i < loop.Length; i++) fan.m_faces.Add(new MeshFace(0, 1 + i, 1 + (i + 1) % loop.Length));
          if (face.OrientationIsReversed) fan.Flip(false, false, true);
          fan.Normals.ComputeNormals();
          meshes.Add(fan);
          continue;
        }
        Interval du = face.Domain(0), dv = face.Domain(1);
        int nu = Math.Min(64, face.SpanCount(0) * (face.Degree(0) > 1 ? 8 : 1)), nv = Math.Min(64, face.SpanCount(1) * (face.Degree(1) > 1 ? 8 : 1));
        var mesh = new Mesh();
        for (int j = 0; j <= nv; j++)
          for (int i = 0; i <= nu; i++) mesh.m_vertices.Add((Point3f)face.PointAt(du.ParameterAt(i / (double)nu), dv.ParameterAt(j / (double)nv)));
        for (int j = 0; j < nv; j++)
          for (int i = 0; i < nu; i++)
          {
            int a = j * (nu + 1) + i;
            mesh.m_faces.Add(new MeshFace(a, a + 1, a + nu + 2, a + nu + 1));
          }
        if (face.OrientationIsReversed) mesh.Flip(false, false, true);
        mesh.Normals.ComputeNormals();
        meshes.Add(mesh);
      }
      return meshes.ToArray();
    }

    /// <summary>A box mesh with the given number of faces along each side, outward facing.</summary>
    public static Mesh CreateFromBox(BoundingBox box, int xCount, int yCount, int zCount)
    {
      if (!box.IsValid) return null;
      return CreateFromBox(box.GetCorners(), xCount, yCount, zCount);
    }
    /// <summary>Corners in BoundingBox.GetCorners order: bottom face counter-clockwise, then the top face.</summary>
    public static Mesh CreateFromBox(IEnumerable<Point3d> corners, int xCount, int yCount, int zCount)
    {
      var c = corners.ToArray();
      if (c.Length != 8) return null;
      xCount = Math.Max(1, xCount); yCount = Math.Max(1, yCount); zCount = Math.Max(1, zCount);
      var mesh = new Mesh();
      // Each side: origin corner, u corner, v corner and its divisions, wound to face outward.
      AddGrid(mesh, c[0], c[3], c[1], yCount, xCount);  // bottom
      AddGrid(mesh, c[4], c[5], c[7], xCount, yCount);  // top
      AddGrid(mesh, c[0], c[1], c[4], xCount, zCount);  // front
      AddGrid(mesh, c[1], c[2], c[5], yCount, zCount);  // right
      AddGrid(mesh, c[2], c[3], c[6], xCount, zCount);  // back
      AddGrid(mesh, c[3], c[0], c[7], yCount, zCount);  // left
      mesh.Vertices.CombineIdentical(true, true);
      mesh.Normals.ComputeNormals();
      return mesh;
    }
    private static void AddGrid(Mesh mesh, Point3d o, Point3d u, Point3d v, int uCount, int vCount)
    {
      int start = mesh.m_vertices.Count;
      var du = (u - o) / uCount; var dv = (v - o) / vCount;
      for (int j = 0; j <= vCount; j++)
        for (int i = 0; i <= uCount; i++)
          mesh.m_vertices.Add((Point3f)(o + du * i + dv * j));
      for (int j = 0; j < vCount; j++)
        for (int i = 0; i < uCount; i++)
        {
          int a = start + j * (uCount + 1) + i;
          mesh.m_faces.Add(new MeshFace(a, a + 1, a + uCount + 2, a + uCount + 1));
        }
      mesh.Changed();
    }
  }

  /// <summary>Topology of a mesh: coincident vertices grouped, unique edges between the groups, and
  /// for every face the edges that end at each of its corners.</summary>
  internal sealed class MeshTopology
  {
    public readonly List<int[]> VertexGroups = new List<int[]>();      // topology vertex -> mesh vertices
    public readonly int[] TopologyIndex;                                // mesh vertex -> topology vertex
    public readonly List<IndexPair> Edges = new List<IndexPair>();      // topology vertices of each edge, I < J
    public readonly List<List<int>> EdgeFaces = new List<List<int>>();  // faces of each edge
    public readonly List<int[]> FaceEdges = new List<int[]>();          // face -> edges; edge k ends at corner k
    private readonly Dictionary<long, int> m_edgeIndex = new Dictionary<long, int>();

    public MeshTopology(Mesh mesh)
    {
      var vertices = mesh.m_vertices;
      TopologyIndex = new int[vertices.Count];
      var groups = new Dictionary<Point3f, int>();
      var members = new List<List<int>>();
      for (int i = 0; i < vertices.Count; i++)
      {
        if (!groups.TryGetValue(vertices[i], out int g))
        {
          g = members.Count;
          groups.Add(vertices[i], g);
          members.Add(new List<int>());
        }
        members[g].Add(i);
        TopologyIndex[i] = g;
      }
      foreach (var m in members) VertexGroups.Add(m.ToArray());

      for (int f = 0; f < mesh.m_faces.Count; f++)
      {
        var corners = mesh.m_faces[f].Corners;
        var edges = new int[corners.Length];
        for (int k = 0; k < corners.Length; k++)
        {
          int from = TopologyIndex[corners[(k + corners.Length - 1) % corners.Length]];
          int to = TopologyIndex[corners[k]];
          edges[k] = EdgeIndex(from, to, true);
          EdgeFaces[edges[k]].Add(f);
        }
        FaceEdges.Add(edges);
      }
    }

    private static long Key(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;

    public int EdgeIndex(int topologyVertexA, int topologyVertexB, bool add = false)
    {
      long key = Key(topologyVertexA, topologyVertexB);
      if (m_edgeIndex.TryGetValue(key, out int e)) return e;
      if (!add) return -1;
      e = Edges.Count;
      m_edgeIndex.Add(key, e);
      Edges.Add(new IndexPair(Math.Min(topologyVertexA, topologyVertexB), Math.Max(topologyVertexA, topologyVertexB)));
      EdgeFaces.Add(new List<int>());
      return e;
    }
  }
}

namespace Rhino.Geometry.Collections
{
  public sealed class MeshVertexList : IEnumerable<Point3f>
  {
    private readonly Mesh m_mesh;
    internal MeshVertexList(Mesh mesh) { m_mesh = mesh; }
    private List<Point3f> V => m_mesh.m_vertices;

    public int Count
    {
      get => V.Count;
      set
      {
        while (V.Count > value) V.RemoveAt(V.Count - 1);
        while (V.Count < value) V.Add(new Point3f());
        m_mesh.Changed();
      }
    }
    public Point3f this[int index]
    {
      get => V[index];
      set { V[index] = value; m_mesh.Changed(); }
    }
    public int Add(float x, float y, float z) => Add(new Point3f(x, y, z));
    public int Add(double x, double y, double z) => Add(new Point3f((float)x, (float)y, (float)z));
    public int Add(Point3f vertex) { V.Add(vertex); m_mesh.Changed(); return V.Count - 1; }
    public int Add(Point3d vertex) => Add((Point3f)vertex);
    public void AddVertices(IEnumerable<Point3f> vertices) { V.AddRange(vertices); m_mesh.Changed(); }
    public void AddVertices(IEnumerable<Point3d> vertices) { V.AddRange(vertices.Select(p => (Point3f)p)); m_mesh.Changed(); }
    public Point3d[] ToPoint3dArray() => V.Select(p => (Point3d)p).ToArray();
    public Point3f[] ToPoint3fArray() => V.ToArray();
    public float[] ToFloatArray() => V.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray();
    public void Clear() { V.Clear(); m_mesh.m_normals.Clear(); m_mesh.Changed(); }

    /// <summary>Merges vertices at the same location (and with the same normal unless ignored);
    /// faces are re-indexed and the vertex list shrinks.</summary>
    public bool CombineIdentical(bool ignoreNormals, bool ignoreAdditional)
    {
      var normals = m_mesh.m_normals;
      bool hasNormals = normals.Count == V.Count;
      var map = new int[V.Count];
      var keep = new Dictionary<Tuple<Point3f, Vector3f>, int>();
      var vertices = new List<Point3f>();
      var newNormals = new List<Vector3f>();
      for (int i = 0; i < V.Count; i++)
      {
        var key = Tuple.Create(V[i], ignoreNormals || !hasNormals ? Vector3f.Zero : normals[i]);
        if (!keep.TryGetValue(key, out int k))
        {
          k = vertices.Count;
          keep.Add(key, k);
          vertices.Add(V[i]);
          if (hasNormals) newNormals.Add(normals[i]);
        }
        map[i] = k;
      }
      bool changed = vertices.Count != V.Count;
      V.Clear(); V.AddRange(vertices);
      normals.Clear(); normals.AddRange(newNormals);
      var faces = m_mesh.m_faces;
      for (int f = 0; f < faces.Count; f++)
      {
        var face = faces[f];
        faces[f] = new MeshFace(map[face.A], map[face.B], map[face.C], map[face.D]);
      }
      m_mesh.m_colors.Clear();
      m_mesh.m_textureCoordinates.Clear();
      m_mesh.Changed();
      return changed;
    }

    public IEnumerator<Point3f> GetEnumerator() => V.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public sealed class MeshFaceList : IEnumerable<MeshFace>
  {
    private readonly Mesh m_mesh;
    internal MeshFaceList(Mesh mesh) { m_mesh = mesh; }
    private List<MeshFace> F => m_mesh.m_faces;

    public int Count => F.Count;
    public int TriangleCount => F.Count(f => f.IsTriangle);
    public int QuadCount => F.Count(f => f.IsQuad);
    public MeshFace this[int index]
    {
      get => F[index];
      set { F[index] = value; m_mesh.Changed(); }
    }
    public int AddFace(int a, int b, int c) => AddFace(new MeshFace(a, b, c));
    public int AddFace(int a, int b, int c, int d) => AddFace(new MeshFace(a, b, c, d));
    public int AddFace(MeshFace face) { F.Add(face); m_mesh.m_faceNormals.Clear(); m_mesh.Changed(); return F.Count - 1; }
    public int[] AddFaces(IEnumerable<MeshFace> faces) => faces.Select(AddFace).ToArray();
    public MeshFace GetFace(int index) => F[index];
    public void Clear() { F.Clear(); m_mesh.m_faceNormals.Clear(); m_mesh.Changed(); }

    public int DeleteFaces(IEnumerable<int> faceIndexes) => DeleteFaces(faceIndexes, true);
    public int DeleteFaces(IEnumerable<int> faceIndexes, bool compact)
    {
      var remove = new HashSet<int>(faceIndexes.Where(i => i >= 0 && i < F.Count));
      var kept = F.Where((f, i) => !remove.Contains(i)).ToList();
      F.Clear(); F.AddRange(kept);
      m_mesh.m_faceNormals.Clear();
      m_mesh.Changed();
      if (compact) m_mesh.Compact();
      return remove.Count;
    }

    public Point3d GetFaceCenter(int faceIndex)
    {
      var c = F[faceIndex].Corners;
      var sum = new Point3d();
      foreach (var i in c) sum += (Point3d)m_mesh.m_vertices[i];
      return sum / c.Length;
    }

    /// <summary>Splits every quad along its shorter diagonal.</summary>
    public bool ConvertQuadsToTriangles()
    {
      var v = m_mesh.m_vertices;
      var result = new List<MeshFace>();
      bool any = false;
      foreach (var f in F)
      {
        if (f.IsTriangle) { result.Add(f); continue; }
        any = true;
        if (v[f.A].DistanceTo(v[f.C]) <= v[f.B].DistanceTo(v[f.D]))
        {
          result.Add(new MeshFace(f.A, f.B, f.C)); result.Add(new MeshFace(f.A, f.C, f.D));
        }
        else
        {
          result.Add(new MeshFace(f.A, f.B, f.D)); result.Add(new MeshFace(f.B, f.C, f.D));
        }
      }
      F.Clear(); F.AddRange(result);
      m_mesh.m_faceNormals.Clear();
      m_mesh.Changed();
      return any;
    }

    /// <summary>Joins pairs of neighbouring triangles into quads when their normals differ by no
    /// more than the angle tolerance and the quad's shorter diagonal is at least the ratio times
    /// its longer one.</summary>
    public bool ConvertTrianglesToQuads(double angleToleranceRadians, double minimumDiagonalLengthRatio)
    {
      var v = m_mesh.m_vertices;
      var topology = m_mesh.Topology;
      var merged = new bool[F.Count];
      var replacement = new MeshFace?[F.Count];
      bool any = false;
      for (int f = 0; f < F.Count; f++)
      {
        if (merged[f] || !F[f].IsTriangle) continue;
        var corners = F[f].Corners;
        var edges = topology.FaceEdges[f];
        int best = -1; MeshFace bestQuad = default(MeshFace); double bestRatio = -1;
        for (int k = 0; k < 3; k++)
        {
          var adjacent = topology.EdgeFaces[edges[k]];
          if (adjacent.Count != 2) continue;
          int g = adjacent[0] == f ? adjacent[1] : adjacent[0];
          if (g == f || merged[g] || !F[g].IsTriangle) continue;
          // Edge k runs from corner k-1 to corner k; the quad inserts the other triangle's free corner there.
          int from = corners[(k + 2) % 3], to = corners[k], opposite = corners[(k + 1) % 3];
          int free = F[g].Corners.FirstOrDefault(i => topology.TopologyIndex[i] != topology.TopologyIndex[from] && topology.TopologyIndex[i] != topology.TopologyIndex[to]);
          var n1 = Normal(v[corners[0]], v[corners[1]], v[corners[2]]);
          var gc = F[g].Corners;
          var n2 = Normal(v[gc[0]], v[gc[1]], v[gc[2]]);
          double angle = Vector3d.VectorAngle(n1, n2);
          if (!(angle <= angleToleranceRadians)) continue;
          double d1 = v[from].DistanceTo(v[to]), d2 = v[opposite].DistanceTo(v[free]);
          double ratio = Math.Min(d1, d2) / Math.Max(d1, d2);
          if (ratio < minimumDiagonalLengthRatio - 1e-6) continue;
          if (ratio > bestRatio) { bestRatio = ratio; best = g; bestQuad = new MeshFace(opposite, from, free, to); }
        }
        if (best < 0) continue;
        merged[f] = merged[best] = true;
        replacement[f] = bestQuad;
        any = true;
      }
      if (!any) return false;
      var result = new List<MeshFace>();
      for (int f = 0; f < F.Count; f++)
      {
        if (replacement[f].HasValue) result.Add(replacement[f].Value);
        else if (!merged[f]) result.Add(F[f]);
      }
      F.Clear(); F.AddRange(result);
      m_mesh.m_faceNormals.Clear();
      m_mesh.Changed();
      return true;
    }

    private static Vector3d Normal(Point3f a, Point3f b, Point3f c) => Vector3d.CrossProduct((Point3d)b - (Point3d)a, (Point3d)c - (Point3d)a);

    public IEnumerator<MeshFace> GetEnumerator() => F.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public sealed class MeshVertexNormalList : IEnumerable<Vector3f>
  {
    private readonly Mesh m_mesh;
    internal MeshVertexNormalList(Mesh mesh) { m_mesh = mesh; }
    private List<Vector3f> N => m_mesh.m_normals;
    public int Count
    {
      get => N.Count;
      set { while (N.Count > value) N.RemoveAt(N.Count - 1); while (N.Count < value) N.Add(Vector3f.Zero); }
    }
    public Vector3f this[int index] { get => N[index]; set => N[index] = value; }
    public int Add(Vector3f normal) { N.Add(normal); return N.Count - 1; }
    public int Add(Vector3d normal) => Add((Vector3f)normal);
    public int Add(float x, float y, float z) => Add(new Vector3f(x, y, z));
    public bool SetNormal(int index, Vector3f normal) { N[index] = normal; return true; }
    public bool SetNormal(int index, Vector3d normal) => SetNormal(index, (Vector3f)normal);
    public void Clear() => N.Clear();

    /// <summary>Each vertex normal is the unitized sum of the area weighted normals of its faces.</summary>
    public bool ComputeNormals()
    {
      var v = m_mesh.m_vertices;
      if (v.Count == 0) return false;
      var sums = new Vector3d[v.Count];
      foreach (var f in m_mesh.m_faces)
      {
        if (!f.IsValid(v.Count)) continue;
        var n = FaceNormalOf(v, f, false);
        foreach (var i in f.Corners) sums[i] += n;
      }
      N.Clear();
      foreach (var s in sums) { var n = s; n.Unitize(); N.Add((Vector3f)n); }
      return true;
    }
    public void Flip() { for (int i = 0; i < N.Count; i++) N[i] = -N[i]; }
    public Vector3f[] ToArray() => N.ToArray();

    /// <summary>Newell's normal of a face; area weighted unless unitized.</summary>
    internal static Vector3d FaceNormalOf(List<Point3f> v, MeshFace f, bool unitize)
    {
      var c = f.Corners;
      var n = new Vector3d();
      for (int k = 0; k < c.Length; k++)
      {
        Point3d p = v[c[k]], q = v[c[(k + 1) % c.Length]];
        n.X += (p.Y - q.Y) * (p.Z + q.Z);
        n.Y += (p.Z - q.Z) * (p.X + q.X);
        n.Z += (p.X - q.X) * (p.Y + q.Y);
      }
      if (unitize) n.Unitize(); else n *= 0.5;
      return n;
    }

    public IEnumerator<Vector3f> GetEnumerator() => N.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public sealed class MeshFaceNormalList : IEnumerable<Vector3f>
  {
    private readonly Mesh m_mesh;
    internal MeshFaceNormalList(Mesh mesh) { m_mesh = mesh; }
    private List<Vector3f> N => m_mesh.m_faceNormals;
    public int Count => N.Count;
    public Vector3f this[int index] { get => N[index]; set => N[index] = value; }
    public bool ComputeFaceNormals()
    {
      N.Clear();
      foreach (var f in m_mesh.m_faces) N.Add((Vector3f)MeshVertexNormalList.FaceNormalOf(m_mesh.m_vertices, f, true));
      return N.Count > 0;
    }
    public void Clear() => N.Clear();
    public IEnumerator<Vector3f> GetEnumerator() => N.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public sealed class MeshTextureCoordinateList : IEnumerable<Point2f>
  {
    private readonly Mesh m_mesh;
    internal MeshTextureCoordinateList(Mesh mesh) { m_mesh = mesh; }
    private List<Point2f> T => m_mesh.m_textureCoordinates;
    public int Count => T.Count;
    public Point2f this[int index] { get => T[index]; set => T[index] = value; }
    public int Add(Point2f tc) { T.Add(tc); return T.Count - 1; }
    public int Add(double s, double t) => Add(new Point2f(s, t));
    public bool SetTextureCoordinates(Point2f[] textureCoordinates) { T.Clear(); T.AddRange(textureCoordinates); return true; }
    /// <summary>Sets every vertex's coordinates from the mapping, evaluated at the vertex and its normal.</summary>
    public bool SetTextureCoordinates(Render.TextureMapping mapping)
    {
      if (mapping == null || m_mesh.m_vertices.Count == 0) return false;
      if (m_mesh.m_normals.Count != m_mesh.m_vertices.Count) m_mesh.Normals.ComputeNormals();
      var tcs = new Point2f[m_mesh.m_vertices.Count];
      for (int i = 0; i < tcs.Length; i++)
      {
        if (!mapping.Evaluate(m_mesh.m_vertices[i], m_mesh.m_normals[i], out Point3d t)) return false;
        tcs[i] = new Point2f(t.X, t.Y);
      }
      return SetTextureCoordinates(tcs);
    }
    public void Clear() => T.Clear();
    public IEnumerator<Point2f> GetEnumerator() => T.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public sealed class MeshTopologyVertexList
  {
    private readonly MeshTopology m_topology;
    private readonly Mesh m_mesh;
    internal MeshTopologyVertexList(MeshTopology topology, Mesh mesh) { m_topology = topology; m_mesh = mesh; }
    public int Count => m_topology.VertexGroups.Count;
    /// <summary>The location of the topology vertex, that of its first mesh vertex.</summary>
    public Point3f this[int topologyVertexIndex] => m_mesh.m_vertices[m_topology.VertexGroups[topologyVertexIndex][0]];
    public int[] MeshVertexIndices(int topologyVertexIndex) => (int[])m_topology.VertexGroups[topologyVertexIndex].Clone();
    public int TopologyVertexIndex(int vertexIndex) => m_topology.TopologyIndex[vertexIndex];
    /// <summary>The topology vertices of a face's corners, four for a quad and three for a triangle.</summary>
    public int[] IndicesFromFace(int faceIndex)
    {
      var edges = m_topology.FaceEdges[faceIndex];
      var result = new int[edges.Length];
      for (int k = 0; k < edges.Length; k++)
      {
        var e = m_topology.Edges[edges[k]];
        var next = m_topology.Edges[edges[(k + 1) % edges.Length]];
        result[k] = e.I == next.I || e.I == next.J ? e.I : e.J;
      }
      return result;
    }
    public int[] ConnectedFaces(int topologyVertexIndex)
    {
      var faces = new SortedSet<int>();
      for (int e = 0; e < m_topology.Edges.Count; e++)
      {
        var pair = m_topology.Edges[e];
        if (pair.I == topologyVertexIndex || pair.J == topologyVertexIndex) faces.UnionWith(m_topology.EdgeFaces[e]);
      }
      return faces.ToArray();
    }
  }

  public sealed class MeshTopologyEdgeList
  {
    private readonly MeshTopology m_topology;
    private readonly Mesh m_mesh;
    internal MeshTopologyEdgeList(MeshTopology topology, Mesh mesh) { m_topology = topology; m_mesh = mesh; }
    public int Count => m_topology.Edges.Count;
    public IndexPair GetTopologyVertices(int topologyEdgeIndex) => m_topology.Edges[topologyEdgeIndex];
    /// <summary>The face's edges, edge k ending at the face's corner k (so edge 0 runs from the last corner to corner 0).</summary>
    public int[] GetEdgesForFace(int faceIndex) => (int[])m_topology.FaceEdges[faceIndex].Clone();
    public int GetEdgeIndex(int topologyVertex1, int topologyVertex2) => m_topology.EdgeIndex(topologyVertex1, topologyVertex2);
    public int[] GetConnectedFaces(int topologyEdgeIndex) => m_topology.EdgeFaces[topologyEdgeIndex].ToArray();
    public Line EdgeLine(int topologyEdgeIndex)
    {
      var e = m_topology.Edges[topologyEdgeIndex];
      return new Line(m_mesh.m_vertices[m_topology.VertexGroups[e.I][0]], m_mesh.m_vertices[m_topology.VertexGroups[e.J][0]]);
    }
  }
}
