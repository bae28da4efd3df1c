/*
 * Grasshopper component that insets chosen faces of a clay object and moves the resulting vertices
 * outward by a distance. GetInputParameters reads the object, face indices, mode and distance.
 * CheckInputParameters validates them, and ComputeInstance runs the kernel inset, offsets the
 * vertices it reports, and stores the new object. It also stores the kernel's index map as
 * _newIndices, which the inherited IO base publishes as the extra output.
 */
using Clay4Rhino.DocObjects;
using ClayKernel.Operations;
using Clayoo4Grasshopper.Parameters;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using LocalizationGlobal.Localization;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Clayoo4Grasshopper.Components.Edition
{
	public class ComponentClayInset : ComponentClayEditionBaseIO
    {
		const double c_defaultDistance = 0.1;
		const int c_defaultInsetMode= (int)InsetMode.Individual;

		/// <summary>
		/// Hides the base's int field of the same name: here it holds the clay object itself, while
		/// base._inClayObject is its input slot.
		/// </summary>
		ClayObject _inClayObject;
		double _distance;
		int _inFacesIndicesIndex;
		int _inInsetModeIndex;
		int _inDistanceIndex;
		List<int> _indicesFaces;
		int _insetMode;

        public ComponentClayInset()
			: base(Localize.sClay_Inset, Localize._ClayInset, Localize.sDescription_Component_Inset)
        {

        }

		public override Guid ComponentGuid {get { return new Guid("0675B07E-8D5C-405F-8664-BD10814D970B"); }}
		protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.CLAYOO_GH_Instet; }}

		protected override bool CheckInputParameters()
		{
			if(_inClayObject==null)
			{
				AddParameterError(Localize.sClay_Object);
				return false;
			}

			// Unlike the shell component, the face list is required; an empty list stops the
			// solve.
			if(!_indicesFaces.Any())
			{
				AddParameterError(Localize.sFaces_Indices);
				return false;
			}

			// Only 0, 1 and 2 pass, matching the three named values registered on the mode input.
			if(_insetMode<0 || _insetMode>2)
			{
				AddParameterError(Localize.sInset_Mode);
				return false;
			}

			return true;
		}

		protected override bool ComputeInstance()
		{
			InsetMode mode = (InsetMode)_insetMode;

			// The kernel also returns faceNormalsById, a map from vertex index in the result to a
			// direction vector used for the offset below.
			var result = ClayUtils.Insets.ClayUtils_Inset(_inClayObject.GetClay(), _indicesFaces, out var faceNormalsById, mode);

			if (result.FailedOperation)
			{
				AddComputeError(Name);
				return false;
			}

			var outGeom = result.ResultingObjects[0];

			// Each reported vertex gets a translation of its vector scaled by _distance; with
			// vector (0,0,1) and distance 0.1 the translation is (0,0,0.1).
			foreach (var kv in faceNormalsById)
			{
				outGeom.Vertices[kv.Key].Location.Transform(
					Transform.Translation(kv.Value * _distance));
			}

			_newClayObject = _inClayObject.GetNew(outGeom);

			// The kernel's index map becomes the "new indices" output written by the IO base.
			_newIndices = result.IndexesMap;

			return true;
		}

		protected override bool GetInputParameters(IGH_DataAccess DA)
		{
			// base._inClayObject is the slot index; the result lands in this class's ClayObject
			// field.
			if (!DA.GetData(base._inClayObject, ref _inClayObject))
				return false;

			if (!DA.GetDataList(_inFacesIndicesIndex, _indicesFaces))
				return false;

			if (!DA.GetData(_inInsetModeIndex, ref _insetMode))
				return false;

			if (!DA.GetData(_inDistanceIndex, ref _distance))
				return false;

			return true;
		}

		protected override void InitializeInputParameters()
		{
			_inClayObject = null;
			_indicesFaces = new List<int>();
			_distance = double.MinValue;
			_insetMode = 0;
		}

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			// Registers the clay object input first, so the face, mode and distance slots follow
			// it.
			base.RegisterInputParams(pManager);

			_inFacesIndicesIndex = pManager.AddIntegerParameter(
				Localize.sFaces_Indices,
				Localize.nFaces_Indices,
				Localize.sDescription_Parameter_Faces_Indices,
				GH_ParamAccess.list);

			_inInsetModeIndex = pManager.AddIntegerParameter(
				Localize.sInset_Mode,
				Localize.nInset_mode,
				Localize.sDescription_Parameter_Inset_Mode,
				GH_ParamAccess.item,
				c_defaultInsetMode);

			(pManager[_inInsetModeIndex] as Param_Integer).AddNamedValue(Localize.sBy_Edge, (int)InsetMode.ByEdge);
			(pManager[_inInsetModeIndex] as Param_Integer).AddNamedValue(Localize.sBy_Bisector, (int)InsetMode.ByBisector);
			(pManager[_inInsetModeIndex] as Param_Integer).AddNamedValue(Localize.sIndividual, (int)InsetMode.Individual);

			_inDistanceIndex = pManager.AddNumberParameter(
				Localize.sDistance,
				Localize.nDistance,
				Localize.sDescription_Parameter_Distance,
				GH_ParamAccess.item, c_defaultDistance);
		}
	}
}
