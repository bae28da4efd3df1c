using System;
using System.Runtime.Serialization;

namespace ClayKernel.Symmetry
{
	/// <summary>
	/// Stores a given symmetry map containing information about the symmetry between the two polyline networks.
	/// The map records arrays whose elements are numbers indicating the 
	/// index of the face, the edge or the vertex, contained in one network, which is opposite to each given face, 
	/// each edge or each vertex of the other network. Additionally, numbers of faces, edges and vertices of the 
	/// whole mesh are recorded.
	/// </summary>
	[DataContract]
	class SymmetryMap
	{
		#region Constructors

		/// <summary>
		/// Class constructor
		/// </summary>
		internal SymmetryMap() {}

		/// <summary>
		/// Class copy constructor
		/// </summary>
		internal SymmetryMap(SymmetryMap other)
		{
			// Null is the default and means no map was recorded; the blocks below replace it only
			// when the source has an array.
			FacesMap = null;
			EdgesMap = null;
			VerticesMap = null;
			FacesCount = other.FacesCount;
			EdgesCount = other.EdgesCount;
			VerticesCount = other.VerticesCount;

			if (other.FacesMap != null)
			{
				// Copies into a fresh array so later edits to this map never change the source
				// map's array; a null source array stays null here.
				var count = other.FacesMap.Length;
				FacesMap = new int[count];
				Array.Copy(other.FacesMap, FacesMap, count);
			}
			if (other.EdgesMap != null)
			{
				var count = other.EdgesMap.Length;
				EdgesMap = new int[count];
				Array.Copy(other.EdgesMap, EdgesMap, count);
			}
			if (other.VerticesMap != null)
			{
				var count = other.VerticesMap.Length;
				VerticesMap = new int[count];
				Array.Copy(other.VerticesMap, VerticesMap, count);
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// Each element holds the index of the opposite face; the Count fields hold whole-mesh
		/// totals, not array lengths.
		/// </summary>
		[DataMember] 
		internal int[] FacesMap;
		[DataMember] 
		internal int[] EdgesMap;
		[DataMember] 
		internal int[] VerticesMap;
		[DataMember] 
		internal int FacesCount;
		[DataMember] 
		internal int EdgesCount;
		[DataMember] 
		internal int VerticesCount;

		#endregion
	}
}
