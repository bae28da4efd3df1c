/*
 * Builds a Grasshopper component that turns a reference plane, a mode choice, one radius and two
 * segment counts into a clay sphere. RegisterInputParams records each input's index in the access
 * fields. GetInputParameters reads through those indices into the temp fields.
 * CheckInputParameters rejects invalid values one at a time. ComputeInstance hands the fields to
 * the clay primitive builder and keeps the first created object in _clayObject.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace Clayoo4Grasshopper.Components.Primitives
{
    /// <summary>
    /// Clay4Rhino Grasshopper component representing a clay sphere
    /// </summary>
    public class ComponentClaySphere : ComponentPrimitiveBase
    {
        #region constants
        // Default values
        private const double DEFAULT_RADIUS = 4.0;

        /// <summary>
        /// Default for the around count, which reaches the builder as segmentsX; DEFAULT_SEGz is
        /// the default for the Z count, which reaches it as segmentsY.
        /// </summary>
        private const int DEFAULT_SEG = 2;
        private const int DEFAULT_SEGz = 8;
        #endregion
        
        // Id of the input parameters
        private int accessPlaneInput;
        /// <summary>
        /// Indices handed back by pManager at registration; GetInputParameters reads each input
        /// through the matching field.
        /// </summary>
        private int sphereModeInput;
        private int radiusInput;
        private int segAroundInput;
        private int segZInput;

        // Temp variables
        private Plane inputPlane;
        /// <summary>
        /// Holds 0 or 1 once validated; ComputeInstance maps 0 to sphereType true and 1 to false.
        /// </summary>
        private int inSphereMode;
        private double inRadius;
        private int inSegAround;
        private int inSegZ;

        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentClaySphere() :
            base(LocalizationGlobal.Localization.Localize.sClay_Sphere, LocalizationGlobal.Localization.Localize._ClaySphere, LocalizationGlobal.Localization.Localize.sDescription_Component_Sphere) { }

        /// <summary>
        /// Guid of the component
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this value, so changing it breaks existing
            // saved definitions that contain this component.
            get { return new Guid("3c92e260-3710-4318-96f5-2af6e967bf01"); }
        }
        
        /// <summary>
        /// Icon of the component
        /// </summary>
        protected override Bitmap Icon
        {
            get { return Clayoo4Grasshopper.Properties.Resources.CLAYOO_GH_Sphere; }
        }

        /// <summary>
        /// Function to check the validity of the inputs of the component
        /// </summary>
        /// <returns>true if the inputs are valid</returns>
        protected override bool CheckInputParameters()
        {
            // Referential
            if (!inputPlane.IsValid)
            {
                // The first failing check adds an error for that input and returns, so later
                // inputs are not checked in the same call.
                AddParameterError(LocalizationGlobal.Localization.Localize.sPlane);
                return false;
            }

            // Type
            if (inSphereMode < 0 || inSphereMode > 1)
            {
                // Only the two registered named values, 0 and 1, pass; for example, 2 is rejected
                // here.
                AddParameterError(LocalizationGlobal.Localization.Localize.sSphere_Mode);
                return false;
            }

            // Radius
            if (inRadius <= 0)
            {
                // The radius must be strictly positive; 0 is rejected as well as negatives.
                AddParameterError(LocalizationGlobal.Localization.Localize.sRadius);
                return false;
            }

            // Segments Around
            if (inSegAround <= 0)
            {
                // Segment counts must be at least 1, which also rejects the reset value 0 from
                // InitializeInputParameters.
                AddParameterError(LocalizationGlobal.Localization.Localize.sSegments_Around);
                return false;
            }

            // Segments Z
            if (inSegZ <= 0)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sSegments_Z);
                return false;
            }
            // All five inputs passed, so ComputeInstance may use the temp fields.
            return true;
        }

        /// <summary>
        /// Sets the clay object inside _clayObject
        /// </summary>
        /// <returns>true if the creation was a success</returns>
        protected override bool ComputeInstance()
        {
            // The mode becomes a bool: 0, registered as sQuad, gives sphereType true, and 1,
            // registered as sPolygonal, gives false. The around count goes to segmentsX and the Z
            // count to segmentsY.
            var sphereResult = Compute.ClayPrimitives.CreateClaySphere(new Compute.ClayPrimitives.ClaySphereParameters()
            {
                referential = inputPlane,
                sphereType = inSphereMode == 0,
                radius = inRadius,
                segmentsX = inSegAround,
                segmentsY = inSegZ
            });

            // If the builder reports an error, a compute error naming the component is added, and
            // _clayObject is left unassigned in this call.
            if (sphereResult.IsError)
            {
                AddComputeError(Name);
                return false;
            }

            // Only the first entry of createdClayObject is used; the smoothing level comes from
            // global clay settings, not from an input.
            _clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(sphereResult.createdClayObject[0], 0, Clay4Rhino.App.Settings.ClaySettings.SmoothLevel);
            return true;
        }

        /// <summary>
        /// Retrieves the inputs of the component
        /// </summary>
        /// <param name="DA">Data access given by the Grasshopper component</param>
        /// <returns>true if the inputs are valid</returns>
        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            // GetData returns false when an input has no value; the method stops there and leaves
            // the remaining fields as they were.
            if (!DA.GetData(accessPlaneInput, ref inputPlane))
                return false;

            if (!DA.GetData(sphereModeInput, ref inSphereMode))
                return false;

            if (!DA.GetData(radiusInput, ref inRadius))
                return false;

            if (!DA.GetData(segAroundInput, ref inSegAround))
                return false;

            if (!DA.GetData(segZInput, ref inSegZ))
                return false;

            return true;
        }

        /// <summary>
        /// Initializes the input parameters
        /// </summary>
        protected override void InitializeInputParameters()
        {
            // Plane.Unset fails IsValid and 0 counts fail the segment checks, so the plane and
            // counts are caught if they are not overwritten.
            inRadius = double.NaN;
            inSegAround = inSegZ = inSphereMode = 0;
            inputPlane = Plane.Unset;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Reference
            accessPlaneInput = pManager.AddPlaneParameter(LocalizationGlobal.Localization.Localize.sPlane, LocalizationGlobal.Localization.Localize.nPlane, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Plane, GH_ParamAccess.item, Plane.WorldXY);

            // Mode
            sphereModeInput = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sSphere_Mode, LocalizationGlobal.Localization.Localize.nSphere_Mode, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Sphere_Mode, GH_ParamAccess.item, 0);
            // Named values let the user pick the mode by label; 0 and 1 match the range enforced
            // in CheckInputParameters.
            Param_Integer modeParam = pManager[sphereModeInput] as Param_Integer;
            modeParam.AddNamedValue(LocalizationGlobal.Localization.Localize.sQuad, 0);
            modeParam.AddNamedValue(LocalizationGlobal.Localization.Localize.sPolygonal, 1);

            // Number parameters
            radiusInput = pManager.AddNumberParameter(LocalizationGlobal.Localization.Localize.sRadius, LocalizationGlobal.Localization.Localize.nRadius, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Radius, GH_ParamAccess.item, DEFAULT_RADIUS);
            // Integer inputs with defaults of 2 around and 8 along Z, so an unconnected component
            // still passes the count checks.
            segAroundInput = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sSegments_Around, LocalizationGlobal.Localization.Localize.nSegments, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Segments_Around, GH_ParamAccess.item, DEFAULT_SEG);
            segZInput = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sSegments_Z, LocalizationGlobal.Localization.Localize.nSegmentsZ, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Segments_Z, GH_ParamAccess.item, DEFAULT_SEGz);
        }
    }
}
