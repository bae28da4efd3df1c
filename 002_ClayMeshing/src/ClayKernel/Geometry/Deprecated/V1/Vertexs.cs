using System;
using System.Collections.Generic;
using Rhino.Geometry;
using System.Linq;

namespace ClayKernel.Geometry.Deprecated.V1 
{
  /// <summary>
  /// Vertex list plus two maps keyed by vertex index (faces per vertex, neighbouring vertices);
  /// keys must be kept in step with list positions.
  /// </summary>
  [Serializable]
  [Obsolete("This class is from the old Clayoo 1.0")]
  public class Vertexs : IDisposable
	{
		private List<Vertex> m_Vertexs;

    public Dictionary<int, List<int>> vertexFaces;
    public Dictionary<int, List<int>> connectedVertexs;
		public Vertexs()
    {
      m_Vertexs = new List<Vertex>();
      vertexFaces = new Dictionary<int, List<int>>();
      connectedVertexs = new Dictionary<int, List<int>>();
    }

    #region Properties
		/// <summary>
		/// Returns number of vertexs.
		/// </summary>
		public int Count
		{
			get { return m_Vertexs.Count; }
		}

		/// <summary>
		/// Indexer for access to vertices.
		/// </summary>
		/// <param name="vertexIndex">Index to vertex.</param>
		public Vertex this[int vertexIndex]
		{
			get
			{
				// An out-of-range read falls back to vertex 0; on an empty container the fallback
				// throws too.
				try
				{
					return m_Vertexs[vertexIndex];
				}
				catch
				{
					return m_Vertexs[0];
				}
			}
			set
			{
				// Out-of-range writes are silently dropped.
				try
				{
					m_Vertexs[vertexIndex] = value;
				}
				catch
				{
					// out of bound exception
				}
			}
		}

    #endregion
    public int Contains(Point3d point3d, double tolerance = 0)
    {
      // The tolerance is raised to at least the active document's absolute tolerance, so an open
      // Rhino document is required. The match is strict less-than and returns the first hit, or
      // -1.
      if (tolerance < Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
        tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

      List<Point3d> vertexs = GetAllVertexs();
      for (int p = 0; p < vertexs.Count; p++)
      {
        if (vertexs[p].DistanceTo(point3d) < tolerance)
          return p;
      }
      return -1;
    }

    public void Dispose()
    {
      m_Vertexs.Clear();
      vertexFaces.Clear();
      connectedVertexs.Clear();
    }

		/// <summary>
		/// Adds the new vertex.
		/// </summary>
		/// <param name="newVertex">The new vertex.</param>
		public int Add(Vertex newVertex)
    {
      m_Vertexs.Add(newVertex);
      return m_Vertexs.Count - 1;
    }

		/// <summary>
		/// Adds the newvertex (convenience method)
		/// </summary>
		/// <param name="newVertex">The new vertex.</param>
		/// <param name="addUnique">if set to <c>true</c> [add unique].</param>
		/// <param name="tolerance">The tolerance.</param>
    public int Add(Point3d newVertex, bool addUnique = false, double tolerance = 0)
    {
      if (addUnique)
      {
        // some points that need to be weeded out that are not exactly identical.
        if (tolerance < Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
          tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 2;
        int index = Contains(newVertex, tolerance);
        if (index != -1)
          return index;
      }

      m_Vertexs.Add(new Vertex(newVertex));
      return m_Vertexs.Count - 1;
    }

    /// <summary>
    /// No duplicate check and no indices returned; the points take indices Count to Count+n-1 in
    /// order.
    /// </summary>
    public void AddRange(List<Point3d> newVerts)
    {
      foreach (Point3d vert in newVerts)
      {
        m_Vertexs.Add(new Vertex(vert));
      }
    }

		/// <summary>
		/// Adds a range of unique vertexs.
		/// </summary>
		/// <param name="newVerts">The new vertexes.</param>
		/// <param name="tolerance">The tolerance.</param>
    public List<int> AddRangeUnique(List<Point3d> newVerts, double tolerance = 0)
    {
      List<int> unique = new List<int>();
      if (newVerts == null || newVerts.Count == 0)
        return unique;

      foreach (Point3d vert in newVerts)
      {
        // Each point is also checked against points added earlier from this same list, so the
        // result matches the input order and may repeat indices.
        int index = Add(vert, true, tolerance);
        unique.Add(index);
      }
      return unique;
    }

		/// <summary>
		/// Adds unique verts from one cloud to another. Weeds out vertexs from the list of new verts that are shared by old vertexs
		/// Helper method to speed up joining meshes.
		/// </summary>
		/// <param name="newVerts">List of new verts from the mesh being added.</param>
		/// <param name="oldVerts">list of unique verts from the previous mesh</param>
    internal List<int> AddRangeFlagged(List<Point3d> newVerts, List<Point3d> oldVerts)
    {
      List<int> unique = new List<int>();
      if (newVerts == null || newVerts.Count == 0)
        return unique;

      foreach (Point3d vert in newVerts)
      {
        int index;
        // Exact equality decides whether the tolerance search runs; a point not exactly in
        // oldVerts is appended without any search.
        if (oldVerts.Contains(vert)) // is the new vertex is found in the old vertexs. speeds it up
          index = Add(vert, true);
        else
          index = Add(vert);

        unique.Add(index);
      }
      return unique;
    }

    public List<Point3d> GetAllVertexs()
    {
      if (m_Vertexs.Count == 0)
        return new List<Point3d>();

      List<Point3d> vertexs = new List<Point3d>();

      foreach (Vertex pointI in m_Vertexs)
        vertexs.Add(pointI.m_Point);

      return vertexs;
    }

		

		/// <summary>
		/// Removes the vertex.
		/// </summary>
		/// <param name="vertexIndex">Index of the vertex.</param>
		internal void RemoveVertex(int vertexIndex)
    {
      // RemoveAt shifts every later vertex down one, so keys and neighbour indices above
      // vertexIndex are decremented and the removed one dropped. Example: removing 3 turns key 5
      // into 4.
      vertexFaces.Remove(vertexIndex);
      connectedVertexs.Remove(vertexIndex);
      m_Vertexs.RemoveAt(vertexIndex);

      Dictionary<int, List<int>> newConnect = new Dictionary<int, List<int>>();
      foreach (var item in connectedVertexs)
      {
        List<int> newL = new List<int>();
        foreach (int IndexConnec in item.Value)
        {
          if (IndexConnec < vertexIndex)
            newL.Add(IndexConnec);
          else if (IndexConnec > vertexIndex)
            newL.Add(IndexConnec - 1);
        }

        int newv = -1;
        if (item.Key > vertexIndex)
          newv = item.Key - 1;
        else if (item.Key < vertexIndex)
          newv = item.Key;

        if (newv != -1)
          newConnect.Add(newv, newL);
      }

      connectedVertexs = new Dictionary<int, List<int>>(newConnect);

      Dictionary<int, List<int>> newVFaces = new Dictionary<int, List<int>>();
      foreach (KeyValuePair<int, List<int>> item in vertexFaces)
      {
        if (item.Key != vertexIndex)
        {
          // Only keys are shifted; face indices in the values stay as they are.
          int newv = 0;
          if (item.Key > vertexIndex)
            newv = item.Key - 1;
          else
            newv = item.Key;

          newVFaces.Add(newv, new List<int>(item.Value));
        }
      }

      vertexFaces = new Dictionary<int, List<int>>(newVFaces);
    }

		/// <summary>
		/// Removes the vertex.
		/// </summary>
		/// <param name="vertexIndexes">Index of the vertex.</param>
		internal void RemoveVertices(List<int> vertexIndexes)
    {
			// Removing from highest to lowest keeps the indices still to be removed valid, e.g.
			// [2,5] removes 5 then 2. The caller's list is sorted in place.
			vertexIndexes.Sort();
			vertexIndexes.Reverse();
			foreach (var index in vertexIndexes)
        RemoveVertex(index);
    }

		/// <summary>
		/// Merges the specified vertex indexes.
		/// </summary>
		/// <param name="vertexIndex1">The vertex index1.</param>
		/// <param name="vertexIndex2">The vertex index2.</param>
		/// <param name="remove">The remove.</param>
		/// <param name="new1">The new1.</param>
    internal bool CollapseEdge(int vertexIndex1, int vertexIndex2, out int remove, out int new1)
    {
      remove = -1;
      new1 = -1;
      if (vertexIndex1 >= m_Vertexs.Count || vertexIndex2 >= m_Vertexs.Count || vertexIndex2 == vertexIndex1 || vertexIndex2 < 0 || vertexIndex1 < 0)
        return false;

      // vertexIndex1 must have an entry in connectedVertexs; vertices already connected are not
      // merged.
      if (connectedVertexs[vertexIndex1].Contains(vertexIndex2))
        return false; // they are connected. so ignore the merge. 

      // The higher index is always the one dropped, the lower one survives.
      if (vertexIndex1 > vertexIndex2)
      {
        remove = vertexIndex1;
        new1 = vertexIndex2;
      }
      else
      {
        remove = vertexIndex2;
        new1 = vertexIndex1;
      }

      Dictionary<int, List<int>> newConnec = new Dictionary<int, List<int>>();
      foreach (KeyValuePair<int, List<int>> item in connectedVertexs)
      {
        // The dropped vertex keeps an empty neighbour list and stays in the vertex list; it is not
        // removed here.
        if (item.Key == remove)
        {
          newConnec.Add(item.Key, new List<int>());
          continue;
        }

        List<int> newl = new List<int>();
        foreach (int IndexConnec in item.Value)
        {
          if (IndexConnec == remove)
            newl.Add(new1);
          else
            newl.Add(IndexConnec);
        }

        // The survivor inherits the dropped vertex's neighbours, appended without removing
        // duplicates.
        if (item.Key == new1)
          newl.AddRange(connectedVertexs[remove]);

        newConnec.Add(item.Key, newl);
      }

      connectedVertexs = newConnec;

      // Both indices need entries in vertexFaces; faces are merged without duplicates.
      foreach (var item in vertexFaces[remove])
      {
        if (!vertexFaces[new1].Contains(item))
          vertexFaces[new1].Add(item);
      }

      vertexFaces[remove].Clear();
      return true;
    }

    internal void SetPoints(List<Point3d> points)
    {
      // points needs at least Count entries; extra ones are ignored.
      for (int i = 0; i < m_Vertexs.Count; i++)
      {
        m_Vertexs[i].m_Point = points[i];
      }
    }

    internal void SetPoints(Rhino.Geometry.Collections.MeshVertexList points)
    {
      for (int i = 0; i < m_Vertexs.Count; i++)
      {
        m_Vertexs[i].m_Point = new Point3d(points[i].X,points[i].Y,points[i].Z);
      }
    }


	}
}
