/*
 * Grasshopper component that shells a clay object, either whole or only at a chosen set of faces,
 * by a distance. Inputs are read in GetInputParameters and then validated in CheckInputParameters.
 * ComputeInstance builds a shell helper, runs it with the active Rhino document's tolerance, and
 * creates the new object from its first result. Unlike the inset component, it derives from
 * ComponentClayEditionBase directly, so it registers its own clay input and has no new-indices
 * output.
 */
using Clay4Rhino.DocObjects;
using ClayKernel.Operations;
using Clayoo4Grasshopper.Parameters;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using LocalizationGlobal.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

using CSH = ClayKernel.Symmetry.SymmetryInfoV2;

namespace Clayoo4Grasshopper.Components.Edition
{
    public class ComponentClayShell : ComponentClayEditionBase
    {
		const double c_defaultDistance = 1;
		const int c_defaultShellMode= (int)ShellMode.Regular;

		const int c_shellModeRegular= (int)ShellMode.Regular;
		const int c_shellModeBordersFilled = (int)ShellMode.BordersFilled;


		ClayObject _inClayObject;

		double _distance;


		int _inClayObjectIndex;
		int _inFacesIndicesIndex;
		int _inShellModeIndex;
		int _inDistanceIndex;

		List<int> _indicesFaces;
		int _shellMode;

		public ComponentClayShell()
			: base(Localize.sClay_Shell, Localize._ClayShell, Localize.sDescription_Component_Shell)
		{

        }

		public override Guid ComponentGuid {get { return new Guid("BAFB69F7-DD3E-4D03-816F-5D045614F726"); }}
		protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.CLAYOO_GH_Shell; }}

		protected override bool CheckInputParameters()
		{
			if(_inClayObject==null)
			{
				AddParameterError(Localize.sClay_Object);
				return false;
			}

			// Only null is rejected here; an empty list is allowed and selects the whole-object
			// shell in ComputeInstance.
			if (_indicesFaces == null)
			{
				AddParameterError(Localize.sFaces_Indices);
				return false;
			}

			// Accepts only 0 or 1, the two named shell modes.
			if (_shellMode<0 || _shellMode>1)
			{
				AddParameterError(Localize.sShellMode);
				return false;
			}

			return true;
		}

		protected override bool ComputeInstance()
		{

			// The whole-object branch is reached when the optional face list is left empty,
			// which CheckInputParameters allows.
			var shellHelper = _indicesFaces.Any() ?
				new ClayUtils.Shelled.ClayUtils_Shelled_Helper(_inClayObject.GetClay(), _indicesFaces) :
				new ClayUtils.Shelled.ClayUtils_Shelled_Helper(_inClayObject.GetClay());

			// The third argument is true only for the BordersFilled mode. The tolerance comes from
			// Rhino.RhinoDoc.ActiveDoc, so a document must be active.
			shellHelper.Shell(
				_distance,
				Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance,
				_shellMode==c_shellModeBordersFilled);

			// Checked after Shell runs; any invalid operation stops the component before
			// ResultClay is read.
			if (!shellHelper.AreValidOperations())
			{
				AddComputeError(Name);
				return false;
			}

			// The null is cast to CSH so the compiler picks the GetNew overload that takes
			// symmetry information.
			_newClayObject = _inClayObject.GetNew(shellHelper.ResultClay.ResultingObjects[0], (CSH)null);

			return true;
		}

		protected override bool GetInputParameters(IGH_DataAccess DA)
		{
			if (!DA.GetData(_inClayObjectIndex, ref _inClayObject))
				return false;

			// The face list is optional, so failing to read it does not stop the component.
			DA.GetDataList(_inFacesIndicesIndex, _indicesFaces);

			if (!DA.GetData(_inShellModeIndex, ref _shellMode))
			{
				return false;
            }

			if (!DA.GetData(_inDistanceIndex, ref _distance))
				return false;

			return true;
		}

		protected override void InitializeInputParameters()
		{
			_inClayObject = null;
			_indicesFaces = new List<int>();
			// -1 is outside the accepted range, so the mode fails CheckInputParameters unless
			// GetData assigns it.
			_shellMode = -1;
			_distance = double.MinValue;
		}

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			// No base call here, because this class keeps its own slot index in
			// _inClayObjectIndex.
			_inClayObjectIndex = pManager.AddParameter(new ParameterClayObject());

			_inFacesIndicesIndex = pManager.AddIntegerParameter(
				Localize.sFaces_Indices,
				Localize.nFaces_Indices,
				Localize.sDescription_Parameter_Faces_Indices,
				GH_ParamAccess.list);

			// Marking the list optional is what lets GetInputParameters ignore a failed read of
			// it.
			pManager[_inFacesIndicesIndex].Optional = true;

			_inShellModeIndex = pManager.AddIntegerParameter(
				Localize.sShellMode,
				Localize.nShell_Mode,
				Localize.sDescription_Parameter_ShellMode,
				GH_ParamAccess.item,c_defaultShellMode);

			(pManager[_inShellModeIndex] as Param_Integer).AddNamedValue(Localize.sRegular, c_shellModeRegular);
			(pManager[_inShellModeIndex] as Param_Integer).AddNamedValue(Localize.sBorders_Filled, c_shellModeBordersFilled);

			_inDistanceIndex = pManager.AddNumberParameter(
				Localize.sDistance,
				Localize.nDistance,
				Localize.sDescription_Parameter_Distance,
				GH_ParamAccess.item, c_defaultDistance);
		}
	}
}
