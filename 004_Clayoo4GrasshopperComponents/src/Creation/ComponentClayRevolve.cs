/*
 * Revolves one profile curve around an axis taken from an input plane to build a clay solid.
 * BeforeSolveInstance first records whether the angle input is set to degrees. GetInputParameters
 * then reads the inputs and converts a radian angle to degrees. CheckInputParameters validates the
 * curve, the plane, the angle, the counts and the caps. ComputeInstance maps these values onto
 * RevolveParameters with a custom axis, calls ClayFactory.RevolveProfile, and stores the first
 * clay in _clayObject for the base output.
 */
using System;

using Clayoo4Grasshopper.Parameters;
using static Clay4Rhino.App.Settings;

using ClayKernel;
using ClayKernel.Geometry;

using ClayMeshing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

using LocalizationGlobal.Localization;

using Rhino.Geometry;

using ClayKernel.Parameters;

namespace Clayoo4Grasshopper.Components.Creation
{
    /// <summary>Component <c>Component_ClayRevolve</c> generates a <see cref="Clay"/> revolve from a curve profile. </summary>
    public class ComponentClayRevolve : ComponentClayCreationBase
    {
        // Constants
        private const double defaultAngle = Math.PI * 2;
        private const Int32 defaultNumFacets = 0;
        /// <summary>
        /// Default number of steps around the axis, which is passed to StepCount through the
        /// segments field.
        /// </summary>
        private const Int32 defaultNumFacetsAround = 12;
        /// <summary>
        /// Default for the Segments Z input, which is passed to PointCount through the wraps field.
        /// </summary>
        private const Int32 defaultWrapsAlong = 3;


        // Input
        private Double angle;
        private Int32 capTop;
        private Int32 capBottom;
        private Int32 segments;
        private Int32 wraps;
        private Curve curve;
        private Plane plane;
        /// <summary>
        /// Overwritten in BeforeSolveInstance from the angle parameter, so GetInputParameters sees
        /// the current unit setting.
        /// </summary>
        private Boolean useDegrees = false;

        private int _input_indCurve;
        private int _input_indSegments;
        private int _input_indSegmentsZ;
        private int _input_indCapTop;
        private int _input_indCapBottom;
        private int _input_indPlane;
        private int _input_indAngle;


        /// <summary>
        /// Each implementation of GH_Component must provide a public constructor without any arguments.
        /// Category represents the Tab in which the component will appear, Subcategory the panel. 
        /// If you use non-existing tab or panel names, new tabs/panels will automatically be created.
        /// </summary>
        public ComponentClayRevolve() : base(Localize.sClay_Revolve, Localize._ClayRevolve, Localize.sDescription_Component_Revolve)
        {
        }

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("11567F7A-859E-424A-AE0B-34A1E34C5B33");


        /// <inheritdoc/>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.CLAYOO_GH_Revolve;


        /// <inheritdoc/>
        protected override void BeforeSolveInstance()
        {
            // We need to know if it's use degrees
            useDegrees = ((Params.Input[_input_indAngle] as Param_Number)).UseDegrees;
        }


        /// <inheritdoc/>
        protected override Boolean CheckInputParameters()
        {
            // The curve is checked before the plane, so only the first invalid input is reported.
            if (!curve.IsValid)
            {
                AddParameterError(Localize.sCurve);
                return false;
            }

            // Plane.Unset from InitializeInputParameters fails this check if no plane was read.
            // The registered input defaults to WorldXY.
            if (!plane.IsValid)
            {
                AddParameterError(Localize.sPlane);
                return false;
            }

            // Degree conversion does not change the sign of the angle, so zero or negative angles
            // are rejected in either unit.
            if (angle <= 0)
            {
                AddParameterError(Localize.sAngle_to_Fill);
                return false;
            }

            // segments becomes StepCount and must be at least 1.
            if (segments <= 0)
            {
                AddParameterError(Localize.sSegments_Around);
                return false;
            }

            // wraps becomes PointCount and must be at least 1.
            if (wraps <= 0)
            {
                AddParameterError(Localize.sSegments_Z);
                return false;
            }

            // Both caps must lie within the MINIMUM_CAP to MAXIMUM_CAP range from the imported
            // settings before they are mapped to indices.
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
            // RevolveAxisMode.Custom makes the revolve use the axis from the supplied plane. Caps
            // map as 0 to -1, 1 to 1 and anything else to 0. For example, capTop = 2 gives
            // EndIndex = 0. The top cap drives EndIndex and the bottom cap drives StartIndex.
            // SweepAngle receives the angle in degrees.
            var creator = new RevolveParameters(curve, plane)
            {
                SweepAngle = angle,
                Axis = RevolveAxisMode.Custom,
                EndIndex = capTop == 0 ? -1 : (capTop == 1 ? 1 : 0),
                StartIndex = capBottom == 0 ? -1 : (capBottom == 1 ? 1 : 0),
                PointCount = wraps,
                StepCount = segments
            };

            // Failure is signalled through HasError. The component then reports an error under its
            // own Name and returns false without assigning _clayObject here.
            var result = ClayFactory.RevolveProfile(creator);
            if (result.HasError)
            {
                AddComputeError(Name);
                return false;
            }

            // Only the first clay in the result is wrapped into the output object.
            _clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(result.Clays[0], VisualizationMode.Basic, ClaySettings.SmoothLevel);
            return true;
        }


        /// <inheritdoc/>
        protected override Boolean GetInputParameters(IGH_DataAccess DA)
        {
            // Inputs are read in a fixed order, and the first GetData that returns false ends the
            // read before the angle is converted.
            if (!DA.GetData(_input_indCurve, ref curve)) { return false; }
            if (!DA.GetData(_input_indPlane, ref plane)) { return false; }
            if (!DA.GetData(_input_indAngle, ref angle)) { return false; }
            if (!DA.GetData(_input_indSegments, ref segments)) { return false; }
            if (!DA.GetData(_input_indSegmentsZ, ref wraps)) { return false; }
            if (!DA.GetData(_input_indCapTop, ref capTop)) { return false; }
            if (!DA.GetData(_input_indCapBottom, ref capBottom)) { return false; }
            
            // Convert, if we need to
            if (!useDegrees)
            {
                // The angle is converted only when the parameter is not in degree mode, so
                // SweepAngle always gets degrees. For example, the default angle of 2π becomes
                // 360.
                angle = Rhino.RhinoMath.ToDegrees(angle);
            }

            return true;
        }


        /// <inheritdoc/>
        protected override void InitializeInputParameters()
        {
            // The reset values make CheckInputParameters reject any input that was not read: the
            // plane is unset, the counts are zero and the angle is zero.
            curve = null;
            plane = Plane.Unset;
            capTop = capBottom = wraps = segments = 0;
            angle = 0.0;
        }


        /// <inheritdoc/> 
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The stored indices link each registered input to its GetData call.
            // BeforeSolveInstance also uses the angle index to find that input's Param_Number.
            _input_indCurve = pManager.AddCurveParameter(Localize.sCurve, Localize.nCurve, Localize.sDescription_Parameter_Curve, GH_ParamAccess.item);
            _input_indPlane = pManager.AddPlaneParameter(Localize.sPlane, Localize.nPlane, Localize.sDescription_Parameter_Plane, GH_ParamAccess.item, Plane.WorldXY);
            // Registered as an angle parameter so that its UseDegrees flag can be read. The
            // default is 2π, which is a full turn.
            _input_indAngle = pManager.AddAngleParameter(Localize.sAngle_to_Fill, Localize.nAngle, Localize.sDescription_Parameter_Angle, GH_ParamAccess.item, defaultAngle);
            _input_indSegments = pManager.AddIntegerParameter(Localize.sSegments_Around, Localize.nSegments, Localize.sDescription_Parameter_Segments_Around, GH_ParamAccess.item, defaultNumFacetsAround);
            _input_indSegmentsZ = pManager.AddIntegerParameter(Localize.sSegments_Z, Localize.nSegmentsZ, Localize.sDescription_Parameter_Segments_Z, GH_ParamAccess.item, defaultWrapsAlong);
            _input_indCapTop = pManager.AddParameter(new ParameterCapTop());
            // The cap inputs are optional custom parameters, so the component can be used without
            // connecting them.
            pManager[_input_indCapTop].Optional = true;
            _input_indCapBottom = pManager.AddParameter(new ParameterCapBottom());
            pManager[_input_indCapBottom].Optional = true;
        }
    }
}
