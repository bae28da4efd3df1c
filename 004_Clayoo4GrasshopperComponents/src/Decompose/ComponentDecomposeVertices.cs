/*
 * Sorts every vertex of the input clay into index lists by two properties: the adjacency of its
 * edges, and its valence. getNakedNNIndex makes one pass over the edges and produces naked and
 * non-manifold flags and an edge count for each vertex. ComputeInstance reads those per vertex to
 * fill six lists. Naked and non-manifold are separate flags, so a vertex can appear in both lists,
 * while inner means neither flag is set. SetOutputParameters writes each list to the slot recorded
 * in RegisterOutputParams.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ClayKernel.Geometry;
using Grasshopper.Kernel;
using LocalizationGlobal.Localization;
using ImageResources = Clayoo4Grasshopper.Properties.Resources;

namespace Clayoo4Grasshopper.Components.Decompose
{
	public class ComponentDecomposeVertices : ComponentDecomposeBase
	{
		#region Private Members

		#region Constructor Input

		#endregion

		#region Compute Input

		#endregion

		#region Constructor Output
		/// <summary>
		/// Output slot positions returned by AddIntegerParameter, consumed by SetOutputParameters.
		/// </summary>
		private int _allVertInd;
		private int _nonmanVertInd;
		private int _nakedVertInd;
		private int _innerVertInd;
		private int _regVertInd;
		private int _starVertInd;
		#endregion

		#region Compute Output
		/// <summary>
		/// Filled by ComputeInstance and null until it first runs.
		/// </summary>
		private List<int> _allVertInds;
		private List<int> _nakedVertInds;
		private List<int> _innerVertInds;
		private List<int> _nonmanVertInds;
		private List<int> _regVertInds;
		private List<int> _starVertInds;
		#endregion
		#endregion

		#region Constructors

		public ComponentDecomposeVertices()
			: base(Localize.sClay_Decompose_Vertices, Localize._ClayDecomposeVertices, Localize.sDescription_Component_Decompose_Vertices)
		{
		}
		#endregion

		#region Overridden ComponentBase Methods

		public override Guid ComponentGuid
		{
			get { return new Guid(ClayMeshing.StringTable.GetString(3808)); }
		}

		protected override System.Drawing.Bitmap Icon
		{
			get { return ImageResources.CLAYOO_GH_Vertex_Decompose; }
		}

		protected override bool ComputeInstance()
		{
			Clay localClayObj = _inputClayObject.GetClay();

			BitArray isNonManifold, isNaked;
			int[] valence;
			// The three arrays are all indexed by vertex position and sized to the vertex count.
			// The loop below relies on that to read them with i.
			getNakedNNIndex(localClayObj, out isNonManifold, out isNaked, out valence);

			_allVertInds = new List<int>(localClayObj.Vertices.Length);
			_nakedVertInds = new List<int>(localClayObj.Vertices.Length);
			_regVertInds = new List<int>(localClayObj.Vertices.Length);
			_starVertInds = new List<int>(localClayObj.Vertices.Length);
			_nonmanVertInds = new List<int>(localClayObj.Vertices.Length);
			_innerVertInds = new List<int>(localClayObj.Vertices.Length);
			for (int i = 0; i < localClayObj.Vertices.Length; i++)
			{
				_allVertInds.Add(i);
				// These two tests are independent, so a vertex touching both a one-face edge and a
				// three-face edge is listed as both naked and non-manifold.
				if (isNaked[i])
					_nakedVertInds.Add(i);
				if(isNonManifold[i])
					_nonmanVertInds.Add(i);
				if(!isNaked[i] && !isNonManifold[i])
					_innerVertInds.Add(i);
				// Valence alone decides regular versus star, whatever the vertex's naked state. A
				// border vertex with four edges counts as regular, and a corner with two counts as
				// star. A vertex that belongs to no edge has valence 0, no flags set, and so lands
				// in the inner and star lists.
				if (valence[i] == 4)
					_regVertInds.Add(i);
				else
					_starVertInds.Add(i);

			}
			return true;
		}
			
		#region Draw Viewport
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			_allVertInd = pManager.AddIntegerParameter(Localize.sAll_Vertices, Localize.nAll_Vertices, Localize.sDescription_Parameter_All_Vertices, GH_ParamAccess.list);
			_nonmanVertInd = pManager.AddIntegerParameter(Localize.sNon_Manifold_Vertices, Localize.nNon_Manifold_Vertices, Localize.sDescription_Parameter_Non_Manifold_Vertices, GH_ParamAccess.list);
			_nakedVertInd = pManager.AddIntegerParameter(Localize.sNaked_Vertices, Localize.nNaked_Vertices, Localize.sDescription_Parameter_Naked_Vertices, GH_ParamAccess.list);
			_innerVertInd = pManager.AddIntegerParameter(Localize.sInner_Vertices, Localize.nInner_Vertices, Localize.sDescription_Parameter_Inner_Vertices, GH_ParamAccess.list);
			_regVertInd = pManager.AddIntegerParameter(Localize.sRegular_Vertices, Localize.nRegular_Vertices, Localize.sDescription_Parameter_Regular_Vertices, GH_ParamAccess.list);
			_starVertInd = pManager.AddIntegerParameter(Localize.sStar_Vertices, Localize.nStar_Vertices, Localize.sDescription_Parameter_Star_Vertices, GH_ParamAccess.list);
		}

		protected override void SetOutputParameters(IGH_DataAccess DA)
		{
			DA.SetDataList(_allVertInd, _allVertInds);
			DA.SetDataList(_nonmanVertInd, _nonmanVertInds);
			DA.SetDataList(_nakedVertInd, _nakedVertInds);
			DA.SetDataList(_innerVertInd, _innerVertInds);
			DA.SetDataList(_regVertInd, _regVertInds);
			DA.SetDataList(_starVertInd, _starVertInds);
		}
		#endregion
		#endregion

		/// <summary>
		/// Valence counts the edges meeting at a vertex: a vertex that is the end of four edges
		/// gets 4. A vertex is naked if any of its edges has one adjacent face, and non-manifold
		/// if one has three or more.
		/// </summary>
		private void getNakedNNIndex(Clay model, out BitArray isNonManifold, out BitArray isNaked, out int[] valence)
		{
			// BitArray and int[] start all false and zero, so a vertex touched by no edge keeps no
			// flags and valence 0.
			isNonManifold = new BitArray(model.Vertices.Length);
			isNaked = new BitArray(model.Vertices.Length);
			valence = new int[model.Vertices.Length];

			foreach (Edge edge in model.Edges)
			{
				// Each edge adds one to both of its end vertices. For example, edges (0,1), (1,2)
				// and (1,3) give vertex 1 a valence of 3. Edge.I and Edge.J must be valid vertex
				// indices, or these writes go out of range.
				valence[edge.I]++;
				valence[edge.J]++;

				// Edges with exactly two adjacent faces, or with zero, set no flag. Flags are only
				// ever set to true, so one qualifying edge is enough to mark a vertex.
				if (edge.FacesAdj == 1)
				{
					isNaked[edge.I] = true;
					isNaked[edge.J] = true;
				}
				else if (edge.FacesAdj >= 3)
				{
					isNonManifold[edge.I] = true;
					isNonManifold[edge.J] = true;
				}
			}
		}
	}
}
