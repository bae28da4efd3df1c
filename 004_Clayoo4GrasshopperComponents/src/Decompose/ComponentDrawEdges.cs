/*
 * Labels each edge of the input clay with its index at the midpoint of its two end vertices.
 * ComputeInstance rebuilds the base class's position and normal lists, one entry per edge in edge
 * order. The normal used for the camera-facing test is the unitized sum of the normals of the
 * faces adjacent to the edge. The base class's DrawViewportWires then draws the labels from these
 * lists.
 */
using System;
using System.Collections.Generic;
using ClayKernel.Geometry;
using Grasshopper.Kernel;
using LocalizationGlobal.Localization;
using Rhino.Geometry;
using ImageResources = Clayoo4Grasshopper.Properties.Resources;

namespace Clayoo4Grasshopper.Components.Decompose
{
	public class ComponentDrawEdges : ComponentDrawBase
	{
		#region Private Members

		#region Constructor Input

		#endregion

		#region Compute Input

		#endregion

		#region Constructor Output

		#endregion

		#region Compute Output

		#endregion
		#endregion

		#region Constructors

		public ComponentDrawEdges()
			: base(Localize.sClay_Draw_Edges, Localize._ClayDrawEdges, Localize.sDescription_Component_Draw_Edges, Localize.nEdge)
		{
		}
		#endregion

		#region Overridden ComponentBase Methods

		public override Guid ComponentGuid
		{
			get { return new Guid(ClayMeshing.StringTable.GetString(3896)); }
		}

		protected override System.Drawing.Bitmap Icon
		{
			get { return ImageResources.CLAYOO_GH_Edges_Indices; }
		}

		protected override bool ComputeInstance()
		{
			
			Clay localClayObj = _inputClayObject.GetClay();

			// The lists are replaced rather than appended to, so labels from a previous input do
			// not remain.
			_normals = new List<Vector3d>(localClayObj.Edges.Length);
			_positions = new List<Point3d>(localClayObj.Edges.Length);
			// One stamp from NextVisitStamp is taken per compute and passed to every GetFaceNormal
			// call in this pass.
			uint visitStamp = localClayObj.NextVisitStamp();
			for (int i = 0; i < localClayObj.Edges.Length; i++)
			{
				Edge clayEdge = localClayObj.Edges[i];
				_normals.Add(avgNormal(localClayObj, clayEdge, visitStamp));
				_positions.Add(avgPosition(localClayObj, clayEdge));
			}
			return true;
		}

		private Point3d avgPosition(Clay localClayObj, Edge clayEdge)
		{
			Point3d p1 = new Point3d(localClayObj.Vertices[clayEdge.I].Location);
			Point3d p2 = new Point3d(localClayObj.Vertices[clayEdge.J].Location);

			// For example, end points (0,0,0) and (2,4,0) give a label position of (1,2,0).
			return (p1+p2)/2;
		}

		private Vector3d avgNormal(Clay localClayObj, Edge clayEdge, uint visitStamp)
		{
			Vector3d avg = new Vector3d(0, 0, 0);
			// Only the first FacesAdj entries of Faces are read. For example, face normals (0,0,1)
			// and (1,0,0) sum to (1,0,1), which unitizes to about (0.707,0,0.707).
			for (int i = 0; i < clayEdge.FacesAdj; i++)
			{
				avg += (Vector3d)localClayObj.GetFaceNormal(clayEdge.Faces[i], visitStamp, false);
			}
			// With no adjacent faces the sum stays zero, because Unitize cannot scale a zero
			// vector.
			avg.Unitize();
			return avg;
		}
		#endregion
	}
}
