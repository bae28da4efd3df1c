using System;
using Rhino.Geometry;
using System.Drawing;
using System.Linq;

namespace ClayKernel.Geometry.Deprecated.V1 
{
  /// <summary>
  /// Stores information about an individual vertex.
  /// </summary>
  [Serializable]
  [Obsolete("This class is from the old Clayoo 1.0")]
  public class Vertex
	{
		/// <summary>
		/// Position of the vertex.
		/// </summary>
		public Point3d m_Point;

		/// <summary>
		/// The normal of the vertex.
		/// </summary>
		public Vector3d m_Normal;

		/// <summary>
		/// The color of the vertex.
		/// </summary>
		public Color m_Color;



		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="Vertex"/> class.
		/// </summary>
		/// <param name="n">The n.</param>
		public Vertex(Point3d n)
		{
			// Only the position is set; m_Normal stays the zero vector and m_Color stays
			// Color.Empty.
			m_Point = n;
		}

    #endregion
	}
}
