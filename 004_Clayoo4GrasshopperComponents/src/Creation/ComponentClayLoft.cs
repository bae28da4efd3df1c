/*
 * Lofts a list of profile curves into a clay solid. The component reads the curves, the segment
 * counts, the cap settings and the closed flag. It checks that there are at least two curves, that
 * both counts are positive and that both caps are within the cap range. It packs these values into
 * a CurveSequence, passes that to ClayFactory.BuildLoftedSolid, and wraps the first resulting clay
 * into _clayObject, which the base class sends to the output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Clayoo4Grasshopper.Parameters;
using static Clay4Rhino.App.Settings;

using ClayKernel;

using ClayKernel.Geometry;
using ClayMeshing;

using Grasshopper.Kernel;

using LocalizationGlobal.Localization;

using Rhino.Geometry;

namespace Clayoo4Grasshopper.Components.Creation
{    /// <summary>Component <c>Component_ClayLoft</c> generates a <see cref="Clay"/> loft which connects curves throug profiles. </summary>
    public class ComponentClayLoft : ComponentClayCreationBase
    {
        // Constants
        private const Int32 defaultNumFacets = 0;
        /// <summary>
        /// Default for the Segments input that feeds numFacets. Its value of 3 passes the
        /// positive-count check in CheckInputParameters.
        /// </summary>
        private const Int32 defaultSegmentsAround = 3;
        /// <summary>
        /// Default for the Segments Along input that feeds segmentsAlong.
        /// </summary>
        private const Int32 defaultSegmetsAlong = 6;
        private const Boolean defaultClosed = false;


        // Input
        private Int32 capTop;
        private Int32 capBottom;
        private Int32 numFacets;
        private Int32 segmentsAlong;
        private Boolean closed;
        private List<Curve> curves;

        private int _input_indCurves;
        private int _input_indSegments;
        private int _input_indSegmentsAlong;
        private int _input_indCapTop;
        private int _input_indCapBottom;
        private int _input_indClosed;


        /// <summary>
        /// Each implementation of GH_Component must provide a public constructor without any arguments.
        /// Category represents the Tab in which the component will appear, Subcategory the panel. 
        /// If you use non-existing tab or panel names, new tabs/panels will automatically be created.
        /// </summary>
        public ComponentClayLoft() : base(Localize.sName_Component_Loft, Localize._ClayLoft, Localize.sDescription_Component_Loft)
        {
        }

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("C266E9BE-EB29-49D3-BEB3-E5747CBC2790");


        /// <inheritdoc/>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.CLAYOO_GH_Loft;


        /// <inheritdoc/>
        protected override Boolean CheckInputParameters()
        {
            // A loft needs at least two curves, so an empty list or a single curve is rejected
            // here.
            if(curves == null || curves.Count < 2)
            {
                AddParameterError(Localize.sCurves);
                return false;
            }

            // Zero and negative counts are rejected. The zero left by InitializeInputParameters
            // also fails here if the input never set the value.
            if (numFacets <= 0)
            {
                AddParameterError(Localize.sSegments);
                return false;
            }

            if (segmentsAlong <= 0)
            {
                AddParameterError(Localize.sSegments_Along);
                return false;
            }

            // MINIMUM_CAP and MAXIMUM_CAP come from the imported settings class. Any cap value
            // outside that range stops the solve before the cap value is mapped in
            // ComputeInstance.
            if (capTop < MINIMUM_CAP || capTop > MAXIMUM_CAP)
            {
                AddParameterError(Localize.sCap_Top);
                return false;
            }

            if (capBottom < MINIMUM_CAP || capBottom > MAXIMUM_CAP)
            {
                AddParameterError(Localize.sCap_Bottom);
                return false;
            }

            return true;
        }


        /// <inheritdoc/>
        protected override Boolean ComputeInstance()
        {
            // Cap inputs are translated as 0 → -1, 1 → 1, 2 → 0. For example, capTop = 2 sets
            // CapAtEnd = 0. The top cap input (capTop) drives CapAtEnd, and the bottom cap input
            // (capBottom) drives CapAtStart.
            var creator = new CurveSequence(curves)
            {
                LastIndex = capTop == 0 ? -1 : (capTop == 1 ? 1 : 0),
                FirstIndex = capBottom == 0 ? -1 : (capBottom == 1 ? 1 : 0),
                MaxPointCount = numFacets,
                DefaultSampleCount = segmentsAlong,
                IsClosed = closed
            };

            // The factory reports failure through HasError rather than by throwing. When it fails,
            // _clayObject is not assigned in this method.
            var result = ClayFactory.BuildLoftedSolid(creator);
            if (result.HasError)
            {
                AddComputeError(Name);
                return false;
            }

            // Only the first clay in the result is turned into the output object, and any further
            // clays are not used.
            _clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(result.Clays[0], VisualizationMode.Basic, ClaySettings.SmoothLevel);
            return true;
        }


        /// <inheritdoc/>
        protected override Boolean GetInputParameters(IGH_DataAccess DA)
        {
            // Inputs are read in a fixed order and the first GetData that returns false ends the
            // read. This includes the optional cap and closed inputs, so a false from any of them
            // also stops the method. The curve list filled here is the one created in
            // InitializeInputParameters.
            if (!DA.GetDataList(_input_indCurves, curves)) { return false; }
            if (!DA.GetData(_input_indSegments, ref numFacets)) { return false; }
            if (!DA.GetData(_input_indSegmentsAlong, ref segmentsAlong)) { return false; }
            if (!DA.GetData(_input_indCapTop, ref capTop)) { return false; }
            if (!DA.GetData(_input_indCapBottom, ref capBottom)) { return false; }
            if (!DA.GetData(_input_indClosed, ref closed)) { return false; }

            return true;
        }


        /// <inheritdoc/>
        protected override void InitializeInputParameters()
        {
            // A new list is created so that GetDataList fills an empty collection for each solve.
            curves = new List<Curve>();
            // Zero is the reset value. For numFacets and segmentsAlong, a value that is not
            // overwritten by the input then fails the positive-count checks.
            capTop = capBottom = numFacets = segmentsAlong = 0;
            closed = false;
        }


        /// <inheritdoc/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Each returned index is stored so that GetInputParameters reads the matching input.
            // Curves use list access because the loft needs several profiles.
            _input_indCurves = pManager.AddCurveParameter(Localize.sCurves, Localize.nCurves, Localize.sDescription_Parameter_Curves, GH_ParamAccess.list);
            _input_indSegments = pManager.AddIntegerParameter(Localize.sSegments, Localize.nSegments, Localize.sDescription_Parameter_Segments, GH_ParamAccess.item, defaultSegmentsAround);
            _input_indSegmentsAlong = pManager.AddIntegerParameter(Localize.sSegments_Along, Localize.nSegmentsAlong, Localize.sDescription_Parameter_Segments_Along, GH_ParamAccess.item, defaultSegmetsAlong);
            _input_indCapTop = pManager.AddParameter(new ParameterCapTop());
            // The cap inputs use custom parameter types and are marked optional, so they can stay
            // unconnected in the component.
            pManager[_input_indCapTop].Optional = true;
            _input_indCapBottom = pManager.AddParameter(new ParameterCapBottom());
            pManager[_input_indCapBottom].Optional = true;
            _input_indClosed = pManager.AddBooleanParameter(Localize.sClosed, Localize.nClosed, Localize.sDescription_Parameter_Closed_Loft, GH_ParamAccess.item, defaultClosed);
            pManager[_input_indClosed].Optional = true;
        }
    }
}
