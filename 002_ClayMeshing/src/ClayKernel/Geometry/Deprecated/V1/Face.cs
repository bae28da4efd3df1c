using System;
using System.Collections.Generic;
using Rhino.Geometry;
using System.Linq;
using System.Drawing;

namespace ClayKernel.Geometry.Deprecated.V1 
{
  /// <summary>
  /// A Face is represented as an index list to the vertex 
  /// container of an mesh.
  /// </summary>
  [Serializable]
  [Obsolete("This class is from the old Clayoo 1.0")]
  public class Face
  {
		private Vector3d m_Normal;     
		private Point3d m_Center;
		private Vertexs m_Vertexs;

		/// <summary>
		/// star structure pointing to vertices (counter clockwise)
		/// </summary>
		public List<int> m_Vertex; 
		public List<int> m_Edges;
    public Color m_Color;

    #region constructors

    /// <summary>
    /// Shares the caller's vertex container, so the indices in m_Vertex point into it and into no
    /// copy.
    /// </summary>
    public Face(ref Vertexs vertices)
    {
      m_Normal = new Vector3d();
      m_Color = Color.BlanchedAlmond;
      m_Vertexs = vertices;
      m_Vertex = new List<int>();
      m_Edges = new List<int>();
    }

    public Face(List<int> vertex, ref Vertexs vertices)
    {
      m_Normal = new Vector3d();
      m_Color = Color.BlanchedAlmond;
      m_Vertexs = vertices;
      // Copies the list, so later changes to the caller's list do not alter this face.
      m_Vertex = new List<int>(vertex);
      m_Edges = new List<int>();
    }

    #endregion
    #region properties
    public List<int> Vertices
    {
      get { return m_Vertex; }
    }

		public int Count
		{
			get { return m_Vertex.Count(); }
		}

		public Vector3d Normal
		{
			get{ return m_Normal;}
		}

		public Point3d Center
		{
			// Recomputed on every read; the result is also cached in m_Center.
			get { return ComputeCenter(); }
		}

		public List<Point3d> Points
	  {
			get
			{
				List<Point3d> points = new List<Point3d>();
	      foreach(int vertIndex in m_Vertex)
	      {
	        // An out-of-range index yields the container's first vertex rather than throwing.
	        points.Add(m_Vertexs[vertIndex].m_Point);
	      }
	      return points;
	    }
	  }
    #endregion

		/// <summary>
		/// Determines if the face is a quad.
		/// </summary>
		public bool m_IsQuad
		{
			get
			{
				if (m_Vertex.Count == 4)
				{
					return true;
				}
				return false;
			}
		}


		/// <summary>
		/// Calculates the normal of the face.
		/// </summary>
		/// <param name="points">The points.</param>
    public static Vector3d ComputeNormal(List<Point3d> points)
    {
      // Only the first three points are used, so a quad's normal comes from corners 0, 1 and 2;
      // fewer than three points throws.
      Point3d a = points[0];
      Point3d b = points[1];
      Point3d c = points[2];

      Vector3d v0 = new Vector3d(b - a);
      Vector3d v1 = new Vector3d(c - a);
      Vector3d n = Vector3d.CrossProduct(v0, v1);
      n.Unitize();
      return n;
    }


    /// <summary>
    ///  computes the normal of the face
    /// </summary>
    public void ComputeNormal()
    {
      // Same rule as the static overload: the face needs at least three vertices, and any fourth
      // is ignored.
      Point3d a = m_Vertexs[m_Vertex[0]].m_Point;
      Point3d b = m_Vertexs[m_Vertex[1]].m_Point;
      Point3d c = m_Vertexs[m_Vertex[2]].m_Point;

      Vector3d v0 = new Vector3d(b - a);
      Vector3d v1 = new Vector3d(c - a);
      m_Normal = Vector3d.CrossProduct(v0, v1);
      m_Normal.Unitize();
    }

		/// <summary>
		/// Sets the specified edges.
		/// </summary>
		/// <param name="edges">The edges.</param>
		internal void SetEdges(List<int> edges)
		{
			// Stores a copy, so the caller's list stays independent of this face.
			m_Edges = new List<int>(edges);
		}



		/// <summary>
		/// Gets the edges.
		/// </summary>
    internal List<int> GetEdges()
    {
      // Returns a copy, so callers cannot change m_Edges through it.
      return new List<int>(m_Edges);
    }


		/// <summary>
		/// Center of Face.
		/// </summary>
    private Point3d ComputeCenter()
		{
			Point3d middle = new Point3d();
			for (int c = 0; c < m_Vertex.Count(); c++)
			{
				middle += m_Vertexs[m_Vertex[c]].m_Point;
			}
			// A face with no vertices divides by zero here and gets NaN coordinates.
			middle /= m_Vertex.Count();
			m_Center = middle;
			return middle;
		}
	}
}
