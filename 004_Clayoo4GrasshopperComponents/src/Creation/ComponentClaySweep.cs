/*
 * Builds a clay object in Grasshopper by sweeping a list of profile curves along one rail, or
 * between two rails when the optional second rail input is supplied. The methods share state
 * through the private fields: the registered parameter indices locate the inputs,
 * GetInputParameters copies the input data into the fields, and CheckInputParameters reports the
 * first bad value. ComputeInstance then reads those same fields to configure a sweep operation and
 * converts its first result into _clayObject.
 */
namespace Clayoo4Grasshopper.Components.Creation
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using Clayoo4Grasshopper.Properties;
    using Clay4Rhino.Operations;
    using Clay4Rhino.Extensions;
    using Grasshopper.Kernel;
    using LocalizationGlobal.Localization;
    using Rhino.Geometry;

    public class ComponentClaySweep : ComponentClayCreationBase
    {
        private List<Curve> Profiles;
        private Curve Rail1;
        private Curve Rail2;
        private int SegmentsAround;
        private int SegmentsAlong;
        /// <summary>
        /// Slot indices returned by pManager when the inputs are registered; GetInputParameters
        /// reads each input through them.
        /// </summary>
        private int indexInputParamProfiles;
        private int indexInputParamRail1;
        private int indexInputParamRail2;
        private int indexInputParamSegmentsAlong;
        private int indexInputParamSegmentsAround;

        /// <summary>
        /// Defaults given to the integer inputs at registration, used when those inputs are left
        /// unconnected.
        /// </summary>
        private const int DEF_SEGMENTS_AROUND = 5;
        private const int DEF_SEGMENTS_ALONG = 10;

        public ComponentClaySweep() : base(Localize.sClay_Sweep, Localize._ClaySweep, Localize.sDescription_Component_Sweep)
        {
        }

        public override Guid ComponentGuid => new Guid("8376643F-F6DA-4C80-B9B1-171848DF0728");

        protected override Bitmap Icon => Resources.CLAYOO_GH_Sweep;

        protected override bool CheckInputParameters()
        {
            // Reports the named parameter as an error and returns false, so each check below can
            // fail in one statement.
            Func<String, bool> error = delegate (String s)
            {
                AddParameterError(s);
                return false;
            };
            if (!Rail1.IsValid) return error(Localize.sRail1);
            if (SegmentsAround <= 0) return error(Localize.sSegments_Around);
            if (SegmentsAlong <= 0) return error(Localize.sSegments_Along);
            if (Profiles.Count <= 0) return error(Localize.sProfiles);
            // A single null entry rejects the whole profile list.
            foreach(var profile in Profiles)
            {
                if(profile == null) return error(Localize.sProfiles);
            }
            // A null Rail2 is allowed and means a one-rail sweep, so it is validated only when
            // present.
            if (Rail2 != null && !Rail2.IsValid) return error(Localize.sRail2);

            return true;
        }

        protected override bool ComputeInstance()
        {
            OperationSweepV2 operation;
            // The operation type is chosen here, and the same choice decides below which compute
            // method runs.
            if(Rail2 == null)
            {

                operation = new OperationSweepV2(Rail1);
            }
            else
            {
                operation = new OperationSweepV3(Rail1, Rail2);
            }
            operation.SegmentsAlong = SegmentsAlong;
            operation.SegmentsAround = SegmentsAround;
            operation.Profiles.AddRange(Profiles);
            OperationResultSweep result = null;
            if (operation is OperationSweepV3)
            {
                // The two-rail operation computes through ComputeV3CombinedDivision instead of the
                // Compute used for one rail.
                result = (operation as OperationSweepV3).ComputeV3CombinedDivision();
            }
            else
            {
                result = operation.Compute();
            }
            // A missing result or one with errors reports the component Name as the error and
            // leaves _clayObject unset.
            if (result is null || result.HasErrors)
            {
                AddComputeError(Name);
                return false;
            }
            // Only the first interface of the result is converted, using basic visualization and
            // the global smooth level.
            _clayObject = result.ClayInterfaces[0].ToClayObject(ClayKernel.VisualizationMode.Basic,
                Clay4Rhino.App.Settings.ClaySettings.SmoothLevel);
            return true;
        }

        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            // Each required input stops the read with false when no data arrives.
            if (!DA.GetData<Curve>(indexInputParamRail1, ref Rail1)) return false;
            if (!DA.GetData<int>(indexInputParamSegmentsAround, ref SegmentsAround)) return false;
            if (!DA.GetData<int>(indexInputParamSegmentsAlong, ref SegmentsAlong)) return false;
            if (!DA.GetDataList(indexInputParamProfiles, Profiles)) return false;

            // The return value is ignored because Rail2 is optional, so Rail2 keeps whatever value
            // it held before this call.
            DA.GetData(indexInputParamRail2, ref Rail2);
            return true;
        }

        protected override void InitializeInputParameters()
        {
            // Starts both rails and both counts empty, so a value left over from earlier data is
            // not reused.
            Rail2 = Rail1 = null;
            Profiles = new List<Curve>();
            SegmentsAlong = SegmentsAround = 0;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            indexInputParamProfiles = pManager.AddCurveParameter(Localize.sProfiles, Localize.nProfiles, Localize.sDescription_Parameter_Profiles, GH_ParamAccess.list);
            indexInputParamRail1 = pManager.AddCurveParameter(Localize.sRail1, Localize.nRail1, Localize.sDescription_Parameter_Rail1, GH_ParamAccess.item);
            indexInputParamRail2 = pManager.AddCurveParameter(Localize.sRail2, Localize.nRail2, Localize.sDescription_Parameter_Rail2, GH_ParamAccess.item);
            // Marked optional so the component can run with only Rail1.
            pManager[indexInputParamRail2].Optional = true;

            indexInputParamSegmentsAround = pManager.AddIntegerParameter(Localize.sSegments_Around, Localize.nSegments, Localize.sDescription_Parameter_Segments_Around, GH_ParamAccess.item, DEF_SEGMENTS_AROUND);
            indexInputParamSegmentsAlong = pManager.AddIntegerParameter(Localize.sSegments_Along, Localize.nSegmentsAlong, Localize.sDescription_Parameter_Segments_Along, GH_ParamAccess.item, DEF_SEGMENTS_ALONG);
        }
    }


}
