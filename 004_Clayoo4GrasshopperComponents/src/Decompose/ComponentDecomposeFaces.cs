/*
 * Sorts every face of the input clay into index lists in two independent ways. The first is by
 * vertex count: triangle, quad, or anything else. The second is by whether the face touches a
 * naked edge, which makes it a border face, or not, which makes it an inner face. ComputeInstance
 * fills six lists, and SetOutputParameters writes each one to the slot recorded in
 * RegisterOutputParams. The face's edge list holds indices into the clay's Edges array, which
 * supplies the adjacency counts for the border test.
 */
using System;
using System.Collections.Generic;
using ClayKernel.Geometry;
using Grasshopper.Kernel;
using LocalizationGlobal.Localization;
using ImageResources = Clayoo4Grasshopper.Properties.Resources;

namespace Clayoo4Grasshopper.Components.Decompose
{
	public class ComponentDecomposeFaces : ComponentDecomposeBase
	{
		#region Private Members

		#region Constructor Input

		#endregion

		#region Compute Input

		#endregion

		#region Constructor Output
		/// <summary>
		/// Output slot positions returned by AddIntegerParameter, used by SetOutputParameters to
		/// pair each list with its output.
		/// </summary>
		private int _faceInd;
		private int _triInd;
		private int _quadInd;
		private int _nGonInd;
		private int _borderInd;
		private int _innerInd;
		#endregion

		#region Compute Output
		/// <summary>
		/// Filled by ComputeInstance, so they stay null until the first compute.
		/// </summary>
		private List<int> _faceInds;
		private List<int> _triInds;
		private List<int> _quadInds;
		private List<int> _nGonInds;
		private List<int> _borderInds;
		private List<int> _innerInds;
		#endregion
		#endregion

		#region Constructors

		public ComponentDecomposeFaces()
			: base(Localize.sClay_Decompose_Faces, Localize._ClayDecomposeFaces, Localize.sDescription_Component_Decompose_Faces)
		{
		}
		#endregion

		#region Overridden ComponentBase Methods

		public override Guid ComponentGuid
		{
			get { return new Guid(ClayMeshing.StringTable.GetString(3735)); }
		}

		protected override System.Drawing.Bitmap Icon
		{
			get { return ImageResources.CLAYOO_GH_Faces_Decompose; }
		}


		protected override bool ComputeInstance()
		{
			Clay localClayObj = _inputClayObject.GetClay();
			// The capacity is the face count, enough for any one list.
			_faceInds = new List<int>(localClayObj.Faces.Length);
			_triInds = new List<int>(localClayObj.Faces.Length);
			_quadInds = new List<int>(localClayObj.Faces.Length);
			_nGonInds = new List<int>(localClayObj.Faces.Length);
			_borderInds = new List<int>(localClayObj.Faces.Length);
			_innerInds = new List<int>(localClayObj.Faces.Length);
			int i = 0;
			foreach (Face clayFace in localClayObj.Faces)
			{
				_faceInds.Add(i);

				// Any face whose vertex count is neither 3 nor 4 goes to the n-gon list, including
				// a count below 3.
				if (clayFace.Vertices.Length == 3)
					_triInds.Add(i);
				else if (clayFace.Vertices.Length == 4)
					_quadInds.Add(i);
				else
					_nGonInds.Add(i);

				// The search stops at the first edge with a single adjacent face. For a quad whose
				// edges have FacesAdj [2,2,1,2], the third edge ends the search, and the face goes
				// into both the quad and border lists.
				bool edgeOnBorder = false;
				foreach (int edgeInd in clayFace.Edges)
				{
					if (localClayObj.Edges[edgeInd].FacesAdj == 1)
					{
						edgeOnBorder = true;
						break;
					}
				}
				// A face counts as inner whenever no edge is naked, even if some of its edges are
				// non-manifold. Every face therefore lands in exactly one of the border or inner
				// lists.
				if (edgeOnBorder)
					_borderInds.Add(i);
				else
					_innerInds.Add(i);

				// i stays equal to the face's position in Faces because the foreach walks the
				// array in order.
				i += 1;
			}
			return true;
		}
			
		#region Draw Viewport
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			_faceInd = pManager.AddIntegerParameter(Localize.sAll_Faces, Localize.nAll_Faces, Localize.sDescription_Parameter_All_Faces, GH_ParamAccess.list);
			_triInd = pManager.AddIntegerParameter(Localize.sTriangular_Faces, Localize.nTriangular_Faces, Localize.sDescription_Parameter_Triangular_Faces, GH_ParamAccess.list);
			_quadInd = pManager.AddIntegerParameter(Localize.sQuad_Faces, Localize.nQuad_Faces, Localize.sDescription_Parameter_Quad_Faces, GH_ParamAccess.list);
			_nGonInd = pManager.AddIntegerParameter(Localize.sNgon_Faces, Localize.nNgon_Faces, Localize.sDescription_Parameter_Ngon_Faces, GH_ParamAccess.list);
			_borderInd = pManager.AddIntegerParameter(Localize.sBorder_Faces, Localize.nBorder_Faces, Localize.sDescription_Parameter_Border_Faces, GH_ParamAccess.list);
			_innerInd = pManager.AddIntegerParameter(Localize.sInner_Faces, Localize.nInner_Faces, Localize.sDescription_Parameter_Inner_Faces, GH_ParamAccess.list);
		}

		protected override void SetOutputParameters(IGH_DataAccess DA)
		{
			DA.SetDataList(_faceInd, _faceInds);
			DA.SetDataList(_triInd, _triInds);
			DA.SetDataList(_quadInd, _quadInds);
			DA.SetDataList(_nGonInd, _nGonInds);
			DA.SetDataList(_borderInd, _borderInds);
			DA.SetDataList(_innerInd, _innerInds);
		}
		#endregion
		#endregion
	}
}
