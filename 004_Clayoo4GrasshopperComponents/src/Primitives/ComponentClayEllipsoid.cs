/*
 * Builds a Grasshopper component that turns a reference plane, a mode choice, three radii and two
 * segment counts into a clay ellipsoid. RegisterInputParams stores the index of each registered
 * input in the access fields. GetInputParameters uses those indices to copy the values into the
 * temp fields. CheckInputParameters rejects out-of-range values with a parameter error.
 * ComputeInstance then passes the temp fields to the clay primitive builder and stores the first
 * created object in _clayObject.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace Clayoo4Grasshopper.Components.Primitives
{
    /// <summary>
    /// Clay4Rhino Grasshopper component representing a clay ellipsoid
    /// </summary>
    public class ComponentClayEllipsoid : ComponentPrimitiveBase
    {
        #region constants
        // Default values
        private const double DEFAULT_RAD_X = 4;
        /// <summary>
        /// These defaults become the preset values of the radius inputs in RegisterInputParams, so
        /// an unconnected component still has usable radii.
        /// </summary>
        private const double DEFAULT_RAD_Y = 6;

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
        /// Each field holds the index returned by pManager when the input was registered, and
        /// GetInputParameters reads the input back through it, so registration and reading must use
        /// the same field.
        /// </summary>
        private int ellModeInput;
        private int radXInput;
        private int radYInput;
        private int radZInput;
        private int segAroundInput;
        private int segZInput;

        // Temp variables
        private Plane inputPlane;
        /// <summary>
        /// Holds 0 or 1 once validated; ComputeInstance turns 0 into ellipsoidType true and 1 into
        /// false.
        /// </summary>
        private int inEllMode;
        private double inRadX;
        private double inRadY;
        private double inRadZ;
        private int inSegAround;
        private int inSegZ;

        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentClayEllipsoid() :
            base(LocalizationGlobal.Localization.Localize.sClay_Ellipsoid, LocalizationGlobal.Localization.Localize._ClayEllipsoid, LocalizationGlobal.Localization.Localize.sDescription_Component_Ellipsoid) { }

        /// <summary>
        /// Guid of the component
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this value, so changing it makes saved
            // definitions lose track of existing instances.
            get { return new Guid("3c92e260-3710-4318-96f5-2af6e967bf00"); }
        }
        
        /// <summary>
        /// Icon of the component
        /// </summary>
        protected override Bitmap Icon
        {
            get { return Clayoo4Grasshopper.Properties.Resources.CLAYOO_GH_Ellipsoid; }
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
                // Returning right after the first error means later inputs are not checked, so
                // only the first invalid input is reported in a call.
                AddParameterError(LocalizationGlobal.Localization.Localize.sPlane);
                return false;
            }

            // Type
            if (inEllMode < 0 || inEllMode > 1)
            {
                // Only the two named modes registered in RegisterInputParams pass; for example, 2
                // or -1 is rejected here.
                AddParameterError(LocalizationGlobal.Localization.Localize.sEllipsoid_Mode);
                return false;
            }

            // Radius X
            if (inRadX <= 0)
            {
                // Radii must be strictly positive, so 0 fails just as a negative value does; the
                // same rule applies to Y and Z below.
                AddParameterError(LocalizationGlobal.Localization.Localize.sRadius_X);
                return false;
            }

            // Radius Y
            if (inRadY <= 0)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sRadius_Y);
                return false;
            }

            // Radius Z
            if (inRadZ <= 0)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sRadius_Z);
                return false;
            }

            // Segments Around
            if (inSegAround <= 0)
            {
                // Segment counts must be at least 1; a count of 0, which is also the reset value
                // from InitializeInputParameters, is rejected.
                AddParameterError(LocalizationGlobal.Localization.Localize.sSegments_Around);
                return false;
            }

            // Segments Z
            if (inSegZ <= 0)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sSegments_Z);
                return false;
            }
            // All seven inputs passed, so ComputeInstance can use the temp fields as they are.
            return true;
        }

        /// <summary>
        /// Sets the clay object inside _clayObject
        /// </summary>
        /// <returns>true if the creation was a success</returns>
        protected override bool ComputeInstance()
        {
            // The mode is reduced to a bool: 0, registered as sQuad, gives ellipsoidType true, and
            // 1, registered as sPolygonal, gives false. The around count goes to segmentsX and the
            // Z count to segmentsY.
            var ellipsoidResult = Compute.ClayPrimitives.CreateClayEllipsoid(new Compute.ClayPrimitives.ClayEllipsoidParameters()
            {
                referential = inputPlane,
                ellipsoidType = inEllMode == 0,
                radiusX = inRadX,
                radiusY = inRadY,
                radiusZ = inRadZ,
                segmentsX = inSegAround,
                segmentsY = inSegZ
            });
            
            // On failure, a compute error carrying the component's Name is added, and _clayObject
            // is not assigned in this call.
            if (ellipsoidResult.IsError)
            {
                AddComputeError(Name);
                return false;
            }

            // Only the first entry of createdClayObject is used. The smooth level comes from the
            // global clay settings rather than from an input, so the result follows that setting.
            _clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(ellipsoidResult.createdClayObject[0], 0, Clay4Rhino.App.Settings.ClaySettings.SmoothLevel);
            return true;
        }

        /// <summary>
        /// Retrieves the inputs of the component
        /// </summary>
        /// <param name="DA">Data access given by the Grasshopper component</param>
        /// <returns>true if the inputs are valid</returns>
        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            // GetData returns false when the input yields no value; the method then stops at once,
            // and the remaining fields keep whatever they held before.
            if (!DA.GetData(accessPlaneInput, ref inputPlane))
                return false;

            if (!DA.GetData(ellModeInput, ref inEllMode))
                return false;

            if (!DA.GetData(radXInput, ref inRadX))
                return false;

            if (!DA.GetData(radYInput, ref inRadY))
                return false;

            if (!DA.GetData(radZInput, ref inRadZ))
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
            // These reset values act as placeholders: Plane.Unset fails IsValid, and a count or
            // mode of 0 fails the segment checks, if those fields are not overwritten.
            inRadX = inRadY = inRadZ = double.NaN;
            inSegAround = inSegZ = inEllMode = 0;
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
            ellModeInput = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sEllipsoid_Mode, LocalizationGlobal.Localization.Localize.nEllipsoid_Mode, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Ellipsoid_Mode, GH_ParamAccess.item, 0);
            // Named values let the user choose the mode by label; the two integers match the 0 to
            // 1 range enforced in CheckInputParameters.
            Param_Integer modeParam = pManager[ellModeInput] as Param_Integer;
            modeParam.AddNamedValue(LocalizationGlobal.Localization.Localize.sQuad, 0);
            modeParam.AddNamedValue(LocalizationGlobal.Localization.Localize.sPolygonal, 1);

            // Number parameters
            radXInput = pManager.AddNumberParameter(LocalizationGlobal.Localization.Localize.sRadius_X, LocalizationGlobal.Localization.Localize.nRadius_X, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Radius_X, GH_ParamAccess.item, DEFAULT_RAD_X);
            radYInput = pManager.AddNumberParameter(LocalizationGlobal.Localization.Localize.sRadius_Y, LocalizationGlobal.Localization.Localize.nRadius_Y, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Radius_Y, GH_ParamAccess.item, DEFAULT_RAD_Y);
            radZInput = pManager.AddNumberParameter(LocalizationGlobal.Localization.Localize.sRadius_Z, LocalizationGlobal.Localization.Localize.nRadius_Z, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Radius_Z, GH_ParamAccess.item, DEFAULT_RAD_X);
            // Both segment inputs are integers, so their defaults of 2 around and 8 along Z arrive
            // unchanged as inSegAround and inSegZ.
            segAroundInput = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sSegments_Around, LocalizationGlobal.Localization.Localize.nSegments, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Segments_Around, GH_ParamAccess.item, DEFAULT_SEG);
            segZInput = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sSegments_Z, LocalizationGlobal.Localization.Localize.nSegmentsZ, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Segments_Z, GH_ParamAccess.item, DEFAULT_SEGz);
        }
    }
}
