/*
 * Builds a Grasshopper component that turns a reference plane, two sizes and two segment counts
 * into a clay plane. RegisterInputParams stores each input's index. GetInputParameters reads the
 * values through those indices into the temp fields. CheckInputParameters rejects any non-positive
 * size or count. ComputeInstance passes the fields to the clay primitive builder and keeps the
 * first created object in _clayObject.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace Clayoo4Grasshopper.Components.Primitives
{
    /// <summary>
    /// Clay4Rhino Grasshopper component representing a clay plane
    /// </summary>
    public class ComponentClayPlane : ComponentPrimitiveBase
    {
        #region constants
        // Default values
        private const double DEFAULT_SIZE = 10.0;

        /// <summary>
        /// Defaults for the two segment inputs; with DEFAULT_SIZE of 10 on both sides, an
        /// unconnected component yields a 10 by 10 plane split 2 by 2.
        /// </summary>
        private const int DEFAULT_SEGX = 2;
        private const int DEFAULT_SEGY = 2;
        #endregion

        // Id of the input parameters
        private int accessPlaneInput;
        /// <summary>
        /// Indices returned when each input is registered; GetInputParameters relies on them to
        /// read the matching value.
        /// </summary>
        private int sizeXInput;
        private int sizeYInput;
        private int segXInput;
        private int segYInput;

        // Temp variables
        private Plane inputPlane;
        /// <summary>
        /// Temp fields filled by GetInputParameters and read by CheckInputParameters and
        /// ComputeInstance.
        /// </summary>
        private double inSizeX;
        private double inSizeY;
        private int inSegX;
        private int inSegY;

        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentClayPlane() :
            base(LocalizationGlobal.Localization.Localize.sClay_Plane, LocalizationGlobal.Localization.Localize._ClayPlane, LocalizationGlobal.Localization.Localize.sDescription_Component_Plane) { }

        /// <summary>
        /// Guid of the component
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this value, so it must stay unchanged for
            // saved definitions to keep loading this component.
            get { return new Guid("3c92e260-3710-4318-96f5-2af6e967bf02"); }
        }
        
        /// <summary>
        /// Icon of the component
        /// </summary>
        protected override Bitmap Icon
        {
            get { return Clayoo4Grasshopper.Properties.Resources.CLAYOO_GH_Plane; }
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
                // Each failed check reports the localized input name and returns at once, so
                // inputs after the first failure are not checked.
                AddParameterError(LocalizationGlobal.Localization.Localize.sPlane);
                return false;
            }

            // Size X
            if (inSizeX <= 0)
            {
                // Sizes must be strictly positive; 0 is rejected along with negative values, and
                // the same holds for Y.
                AddParameterError(LocalizationGlobal.Localization.Localize.sSize_X);
                return false;
            }

            // Size Y
            if (inSizeY <= 0)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sSize_Y);
                return false;
            }

            // Segments X
            if (inSegX <= 0)
            {
                // Segment counts must be at least 1, so the reset value 0 from
                // InitializeInputParameters fails here.
                AddParameterError(LocalizationGlobal.Localization.Localize.sSegments_X);
                return false;
            }

            // Segments Y
            if (inSegY <= 0)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sSegments_Y);
                return false;
            }

            // Every input passed, so ComputeInstance can use the fields directly.
            return true;
        }

        /// <summary>
        /// Sets the clay object inside _clayObject
        /// </summary>
        /// <returns>true if the creation was a success</returns>
        protected override bool ComputeInstance()
        {
            // The fields map one to one onto the builder's parameters. The plane has no mode
            // input, unlike the sphere and ellipsoid components.
            var planeResult = Compute.ClayPrimitives.CreateClayPlane(new Compute.ClayPrimitives.ClayPlaneParameters()
            {
                referential = inputPlane,
                sizeX = inSizeX,
                sizeY = inSizeY,
                segmentsX = inSegX,
                segmentsY = inSegY
            });

            // A failed build adds a compute error naming the component, and _clayObject is not
            // assigned in this call.
            if (planeResult.IsError)
            {
                AddComputeError(Name);
                return false;
            }

            // Only the first created object is turned into the clay object, using the smoothing
            // level from the global clay settings.
            _clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(planeResult.createdClayObject[0], 0, Clay4Rhino.App.Settings.ClaySettings.SmoothLevel);
            return true;
        }

        /// <summary>
        /// Retrieves the inputs of the component
        /// </summary>
        /// <param name="DA">Data access given by the Grasshopper component</param>
        /// <returns>true if the inputs are valid</returns>
        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            // Reads stop at the first input that yields no data, and the method returns false
            // without touching the later fields.
            if (!DA.GetData(accessPlaneInput, ref inputPlane))
                return false;

            if (!DA.GetData(sizeXInput, ref inSizeX))
                return false;

            if (!DA.GetData(sizeYInput, ref inSizeY))
                return false;

            if (!DA.GetData(segXInput, ref inSegX))
                return false;

            if (!DA.GetData(segYInput, ref inSegY))
                return false;

            return true;
        }

        /// <summary>
        /// Initializes the input parameters
        /// </summary>
        protected override void InitializeInputParameters()
        {
            // Plane.Unset fails IsValid and 0 counts fail the segment checks, so the plane and the
            // counts are caught if left unread.
            inSizeX = inSizeY = double.NaN;
            inSegX = inSegY = 0;
            inputPlane = Plane.Unset;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Reference
            accessPlaneInput = pManager.AddPlaneParameter(LocalizationGlobal.Localization.Localize.sPlane, LocalizationGlobal.Localization.Localize.nPlane, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Plane, GH_ParamAccess.item, Plane.WorldXY);

            // Number parameters
            sizeXInput = pManager.AddNumberParameter(LocalizationGlobal.Localization.Localize.sSize_X, LocalizationGlobal.Localization.Localize.nSizeX, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Size_X, GH_ParamAccess.item, DEFAULT_SIZE);
            // Both sizes share DEFAULT_SIZE, so the default plane is square.
            sizeYInput = pManager.AddNumberParameter(LocalizationGlobal.Localization.Localize.sSize_Y, LocalizationGlobal.Localization.Localize.nSizeY, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Size_Y, GH_ParamAccess.item, DEFAULT_SIZE);
            segXInput = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sSegments_X, LocalizationGlobal.Localization.Localize.nSegmentsX, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Segments_X, GH_ParamAccess.item, DEFAULT_SEGX);
            segYInput = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sSegments_Y, LocalizationGlobal.Localization.Localize.nSegmentsY, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Segments_Y, GH_ParamAccess.item, DEFAULT_SEGY);
        }
    }
}
