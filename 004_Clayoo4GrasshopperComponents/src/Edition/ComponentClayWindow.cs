/*
 * Grasshopper component that turns chosen faces of a clay object into openings. It does this in
 * two kernel steps: an inset of the faces, then a window operation on the inset result. The inset
 * part repeats ComponentClayInset, offsetting the reported vertices by the distance before the
 * window step. The inset's index map is passed to the window call rather than output, because the
 * class derives from ComponentClayEditionBase.
 */
using Clay4Rhino.DocObjects;
using ClayKernel.Operations;
using Clayoo4Grasshopper.Parameters;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Clayoo4Grasshopper.Components.Edition
{
    /// <summary>
    /// Holds its own clay input slot in _inClayObjectIndex and exposes no new-indices output.
    /// </summary>
    public class ComponentClayWindow : ComponentClayEditionBase
    {
		const double c_defaultDistance = 0.1;

		ClayObject _inClayObject;
		double _distance;
		int _inClayObjectIndex;
		int _inFacesIndicesIndex;
		int _inWindowModeIndex;
		int _inDistanceIndex;
		List<int> _indicesFaces;
		int _windowMode;

        public ComponentClayWindow()
			: base(Localize.sClay_Window, Localize._ClayWindow, Localize.sDescription_Component_Window)
        { }

		public override Guid ComponentGuid { get { return new Guid("9DFD94CA-D24E-423A-9ADF-F089225D6A4C"); } }
		protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.CLAYOO_GH_Window; } }

		protected override bool CheckInputParameters()
		{
			if (_inClayObject == null)
			{
				// Input problems here are reported through AddComputeError, whereas the inset and
				// shell components use AddParameterError.
				AddComputeError(Localize.sClay_Object);
				return false;
			}

			if (!_indicesFaces.Any())
			{
				AddComputeError(Localize.sFaces_Indices);
				return false;
			}

			// Only 0, 1 and 2 pass, the three InsetMode values registered on the mode input.
			if (_windowMode < 0 || _windowMode > 2)
			{
				AddComputeError(Localize.sWindow_Mode);
				return false;
			}

			return true;
		}

		protected override bool ComputeInstance()
		{
			// The window mode is the inset mode of the first step; there is no separate window
			// enum.
			InsetMode mode = (InsetMode)_windowMode;

			var result = ClayUtils.Insets.ClayUtils_Inset(_inClayObject.GetClay(), _indicesFaces, out var faceNormalsById, mode);

			if (result.FailedOperation)
			{
				AddComputeError(Name);
				return false;
			}

			var outGeom = result.ResultingObjects[0];

			// With direction (0,1,0) and distance 0.1, a vertex is translated by (0,0.1,0) before
			// the window step.
			foreach (var kv in faceNormalsById)
			{
				outGeom.Vertices[kv.Key].Location.Transform(
					Transform.Translation(kv.Value * _distance));
			}

			// Works on the offset geometry and takes the inset's IndexesMap, the same map that
			// ComponentClayInset outputs as new indices.
			var resultWindow = ClayUtils.Windows.ClayUtils_Window(
				outGeom, result.IndexesMap);

			// A failure in either kernel step reports the component name and leaves _newClayObject
			// unassigned by this solve.
			if (resultWindow.FailedOperation)
			{
				AddComputeError(Name);
				return false;
			}

			_newClayObject = _inClayObject.GetNew(resultWindow.ResultingObjects[0]);

			return true;
		}

		protected override bool GetInputParameters(IGH_DataAccess DA)
		{
			if (!DA.GetData(_inClayObjectIndex, ref _inClayObject))
				return false;

			if (!DA.GetDataList(_inFacesIndicesIndex, _indicesFaces))
				return false;

			if (!DA.GetData(_inWindowModeIndex, ref _windowMode))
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
			// 0 passes the range check, but GetData must still succeed for the solve to continue.
			_windowMode = 0;
		}

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			_inClayObjectIndex = pManager.AddParameter(new ParameterClayObject());

			_inFacesIndicesIndex = pManager.AddIntegerParameter(
				Localize.sFaces_Indices,
				Localize.nFaces_Indices,
				Localize.sDescription_Parameter_Faces_Indices,
				GH_ParamAccess.list);

			// The default of Individual matches the default of the inset component.
			_inWindowModeIndex = pManager.AddIntegerParameter(
				Localize.sWindow_Mode,
				Localize.nWindow_Mode,
				Localize.sDescription_Parameter_Window_Mode,
				GH_ParamAccess.item,
				(int)ClayKernel.Operations.InsetMode.Individual);

			(pManager[_inWindowModeIndex] as Param_Integer).AddNamedValue(Localize.sBy_Edge, (int)InsetMode.ByEdge);
			(pManager[_inWindowModeIndex] as Param_Integer).AddNamedValue(Localize.sBy_Bisector, (int)InsetMode.ByBisector);
			(pManager[_inWindowModeIndex] as Param_Integer).AddNamedValue(Localize.sIndividual, (int)InsetMode.Individual);

			_inDistanceIndex = pManager.AddNumberParameter(
				Localize.sDistance,
				Localize.nDistance,
				Localize.sDescription_Parameter_Distance,
				GH_ParamAccess.item, c_defaultDistance);
		}
	}
}
