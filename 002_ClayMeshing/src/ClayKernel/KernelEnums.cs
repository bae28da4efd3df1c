/*
 * Enumerations shared across the kernel for mesh kinds, vertex kinds, ring directions, selection
 * modes, symmetry, visualization, delete, inset, revolve-axis and symmetry-selection choices. Many
 * members are aliases that share a numeric value with an earlier member, so a switch cannot hold
 * separate cases for them and ToString may report either name.
 */
using System;

namespace ClayKernel
{
	/// <summary>
	/// Members take 0, 1, 2 and 4, so RhinoMesh, NGons and Polylines can be combined; AllQuads is
	/// 0, the value with no bits set.
	/// </summary>
	[Flags]
	public enum ClayMeshType
	{
		AllQuads,
		RhinoMesh,
		NGons,
		Polylines = 4,
		// Other names the plug-in gives these values.
		HasOnlyQuads = AllQuads,
		HasTris = RhinoMesh,
		HasNonPlanarNgons = NGons
	}

	public enum ClayMeshVertexType
	{
		/// <summary>
		/// Starting at -1 makes SmoothVertex 0 and Round 1.
		/// </summary>
		CreaseVertex = -1,
		SmoothVertex,
		Round
	}

	public enum RingDirection
	{
		U,
		V,
		UV,
		Unset,
		// Other names the plug-in's ring selection gives these values.
		FromV = U,
		None = V,
		Bidirectional = UV,
		FromU2 = Unset
	}

	public enum SelectionMode
	{
		Object,
		Face,
		Edge,
		Vertex,
		// Other names the plug-in's commands give these values.
		None = Object,
		ClayObject = Object,
		Cage = Object,
		Solid = Object,
		InitialState = Object,
		Buildings = Object,
		Faces = Face,
		Piece = Face,
		Patch = Face,
		Edges = Edge,
		Naked = Edge,
		Loop = Edge,
		Single = Edge,
		kPoint = Edge,
		Complete = Edge,
		Point = Vertex,
		Recon = Vertex,
		Vertices = Vertex,
		Component = Vertex,
		kPolySurface = Vertex,
		Scene = Vertex,
		Partial = Vertex,
		Panel = Vertex
	}

	[Flags]
	public enum SymmetryAxis
	{
		/// <summary>
		/// X, Y and Z take bits 1, 2 and 4, so X | Y | Z is 7.
		/// </summary>
		none = 0,
		X,
		Y,
		Z = 4
	}

	public enum SymmetryMode
	{
		Axial,
		Symmetry = Axial,
		/// <summary>
		/// Symmetry equals Axial, which is 0, so Radial is 1.
		/// </summary>
		Radial
	}

	[Flags]
	public enum SymmetryType
	{
		X = 1,
		Y,
		Z = 4
	}

	public enum VisualizationMode
	{
		Basic,
		Cage,
		Smooth
	}
}

namespace ClayKernel.Operations
{
	public enum DeleteType
	{
		Faces,
		Edges,
		Vertices
	}

	public enum InsetMode
	{
		ByEdge,
		ByBisector,
		Individual
	}
}

namespace ClayKernel.Parameters
{
	public enum RevolveAxisMode
	{
		X,
		Y,
		Z,
		Custom
	}
}

namespace ClayKernel.Symmetry.Selection
{
	[Flags]
	public enum SymmetrySelectionType
	{
		/// <summary>
		/// Values are 0, 1 and 2, so MultipleSet and MultipleSetSymmetrycSelection occupy separate
		/// bits.
		/// </summary>
		SingleSet = 0,
		MultipleSet,
		MultipleSetSymmetrycSelection
	}
}
