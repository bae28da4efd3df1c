/*
 * Labels each face of the input clay with its index at the face centre. ComputeInstance rebuilds
 * the base class's position and normal lists, one entry per face, using the clay's own
 * GetFaceCenter and GetFaceNormal. The face normal drives the base class's camera-facing test, so
 * faces turned away from the viewer get no label.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using LocalizationGlobal.Localization;
using Rhino.Geometry;
using ImageResources = Clayoo4Grasshopper.Properties.Resources;

namespace Clayoo4Grasshopper.Components.Decompose
{
	public class ComponentDrawFaces : ComponentDrawBase
	{
		#region Constructors

		public ComponentDrawFaces()
			: base(Localize.sClay_Draw_Faces, Localize._ClayDrawFaces, Localize.sDescription_Component_Draw_Faces, Localize.nFace)
		{
		}
		#endregion

		#region Overridden ComponentBase Methods

		public override Guid ComponentGuid
		{
			get { return new Guid(ClayMeshing.StringTable.GetString(3969)); }
		}

		protected override System.Drawing.Bitmap Icon
		{
			get { return ImageResources.CLAYOO_GH_Faces_Indices; }
		}

		protected override bool ComputeInstance()
		{

			ClayKernel.Geometry.Clay localClayObj = _inputClayObject.GetClay();

			// The lists are rebuilt on every compute, so they always match the current face count.
			_normals = new List<Vector3d>(localClayObj.Faces.Length);
			_positions = new List<Point3d>(localClayObj.Faces.Length);
			// A single stamp is shared by all centre and normal queries in this loop.
			uint visitStamp = localClayObj.NextVisitStamp();
			for (int i = 0; i < localClayObj.Faces.Length; i++)
			{
				_positions.Add((Point3d)localClayObj.GetFaceCenter(i, visitStamp));
				_normals.Add((Vector3d)localClayObj.GetFaceNormal(i, visitStamp, false));
			}

			return true;
		}

		
		#endregion
	}
}
