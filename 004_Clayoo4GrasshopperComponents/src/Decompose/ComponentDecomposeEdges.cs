/*
 * Sorts every edge of the input clay into index lists by how many faces meet at it: one face gives
 * a naked edge, two an inner edge, and any other count a non-manifold edge. ComputeInstance builds
 * four integer lists from the edge array. SetOutputParameters then sends each list to the output
 * slot that RegisterOutputParams recorded.
 */
using System;
using System.Collections.Generic;
using ClayKernel.Geometry;
using Grasshopper.Kernel;
using LocalizationGlobal.Localization;
using ImageResources = Clayoo4Grasshopper.Properties.Resources;

namespace Clayoo4Grasshopper.Components.Decompose
{
	public class ComponentDecomposeEdges : ComponentDecomposeBase
	{
		#region Private Members

		#region Constructor Input

		#endregion

		#region Compute Input

		#endregion

		#region Constructor Output
		/// <summary>
		/// Output slot positions returned by AddIntegerParameter. SetOutputParameters uses them to
		/// route each list to its own output.
		/// </summary>
		private int _edgeInd;
		private int _nakedInd;
		private int _innerInd;
		private int _nonmInd;
		#endregion

		#region Compute Output
		/// <summary>
		/// Filled by ComputeInstance and read by SetOutputParameters, so they are null until the
		/// first compute.
		/// </summary>
		private List<int> _edgeInds;
		private List<int> _nakedInds;
		private List<int> _innerInds;
		private List<int> _nonmInds;
		#endregion
		#endregion

		#region Constructors

		public ComponentDecomposeEdges()
			: base(Localize.sClay_Decompose_Edges, Localize._ClayDecomposeEdges, Localize.sDescription_Component_Decompose_Edges)
		{
		}
		#endregion

		#region Overridden ComponentBase Methods

		public override Guid ComponentGuid
		{
			get { return new Guid(ClayMeshing.StringTable.GetString(3662)); }
		}

		protected override System.Drawing.Bitmap Icon
		{
			get { return ImageResources.CLAYOO_GH_Edges_Decompose; }
		}

		protected override bool ComputeInstance()
		{
			Clay localClayObj = _inputClayObject.GetClay();

			// The capacity is the edge count, the most any one list can hold.
			_edgeInds = new List<int>(localClayObj.Edges.Length);
			_nakedInds = new List<int>(localClayObj.Edges.Length);
			_innerInds = new List<int>(localClayObj.Edges.Length);
			_nonmInds = new List<int>(localClayObj.Edges.Length);
			int i = 0;
			// The counter i follows the array order of the foreach, so each stored number is the
			// edge's index in Edges.
			foreach (Edge clayEdge in localClayObj.Edges)
			{
				// Each edge lands in exactly one category list. For example, FacesAdj values
				// [1,2,3,0] give naked [0], inner [1] and non-manifold [2,3]. An edge with zero
				// adjacent faces falls into the non-manifold list too, and every index also goes
				// into the all-edges list.
				if (clayEdge.FacesAdj == 1)
					_nakedInds.Add(i);
				else if (clayEdge.FacesAdj == 2)
					_innerInds.Add(i);
				else
					_nonmInds.Add(i);
				_edgeInds.Add(i);
				i += 1;
			}
			return true;
		}
			
		#region Draw Viewport
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			_edgeInd = pManager.AddIntegerParameter(Localize.sAll_edges, Localize.nAll_edges, Localize.sDescription_Parameter_All_edges, GH_ParamAccess.list);
			_nakedInd = pManager.AddIntegerParameter(Localize.sNaked_Edges, Localize.nNaked_Edges, Localize.sDescription_Parameter_Naked_edges, GH_ParamAccess.list);
			_innerInd = pManager.AddIntegerParameter(Localize.sInner_Edges, Localize.nInner_Edges, Localize.sDescription_Parameter_Inner_Edges, GH_ParamAccess.list);
			_nonmInd = pManager.AddIntegerParameter(Localize.sNon_Manifold_Edges, Localize.nNon_Manifold_Edges, Localize.sDescription_Parameter_Non_Manifold_Edges, GH_ParamAccess.list);
		}

		protected override void SetOutputParameters(IGH_DataAccess DA)
		{
			DA.SetDataList(_edgeInd, _edgeInds);
			DA.SetDataList(_nakedInd, _nakedInds);
			DA.SetDataList(_innerInd, _innerInds);
			DA.SetDataList(_nonmInd, _nonmInds);
		}
		#endregion
		#endregion
	}
}
