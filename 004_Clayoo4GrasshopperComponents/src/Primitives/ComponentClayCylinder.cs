/*
 * Grasshopper component that builds one clay cylinder from a plane, a single radius, a height,
 * counts of segments around and along Z, and two cap choices. Input indices come from
 * RegisterInputParams, and GetInputParameters uses them to fill the fields.
 * InitializeInputParameters sets NaN, 0 and Plane.Unset placeholders. CheckInputParameters
 * validates the values in a fixed order. ComputeInstance converts the caps, calls BuildCylinder
 * and keeps the first result as a smooth clay object.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Clayoo4Grasshopper.Parameters;
using A;
using ClayKernel;
using static Clay4Rhino.App.Settings;
using LocalizationGlobal.Localization;

namespace Clayoo4Grasshopper.Components.Primitives {
    public class ComponentClayCylinder : ComponentPrimitiveBase {
        private double _height;
        /// <summary>
        /// Radius shared by both ends of the cylinder. It must be greater than 0.
        /// </summary>
        private double _radius;

        /// <summary>
        /// Placeholder for every integer input: segments, segments along Z and both caps.
        /// </summary>
        private const int iNotSet = 0;
        private const int iSegmentsDefault = 8;
        private const int iSegmentsZDefault = 2;
        private const double dRadiusDefault = 4.0;
        private const double dHeightDefault = 8.0;

        /// <summary>
        /// Indices assigned in RegisterInputParams. Adding or reordering an input there changes
        /// these values, and GetInputParameters reads through them.
        /// </summary>
        private int _iPlaneIdx;
        private int _iRadiusIdx;
        private int _iHeightIdx;
        private int _iSegsIdx;
        private int _iSegsZIdx;
        private int _iCapTopIdx;
        private int _iCapBottomIdx;

        private Plane _basePlane;
        private int _segments;
        private int _segmentsZ;
        private int _capTop;
        private int _capBottom;

        #region Constructor
        public ComponentClayCylinder() :
            base(Localize.sClay_Cylinder, Localize._ClayCylinder, Localize.sDescription_Component_Cylinder) { }

        #endregion 

        public override Guid ComponentGuid {
            get { return new Guid(ClayMeshing.StringTable.GetString(2710)); }
        }

        protected override Bitmap Icon {
            get { return Properties.Resources.CLAYOO_GH_Cylinder; }
        }

        #region Methods

        /// <summary>
        /// Returns false at the first invalid value and reports it by its localized name. A plane
        /// that is still Plane.Unset fails the first check.
        /// </summary>
        protected override bool CheckInputParameters() {
            // Conditional parameter and objects checks.
            if (!_basePlane.IsValid)
            {
                AddParameterError(Localize.sPlane);
                return false;
            }
            if (_radius <= 0.0)
            {
                AddParameterError(Localize.sRadius);
                return false;
            }
            if (_height <= 0.0)
            {
                AddParameterError(Localize.sHeight);
                return false;
            }
            if (_segments < MINIMUM_SEGMENTS_AROUND)
            {
                AddParameterError(Localize.sSegments_Around);
                return false;
            }
            // At least one segment along Z is required. Segments around use the shared minimum
            // MINIMUM_SEGMENTS_AROUND instead.
            if (_segmentsZ <= 0)
            {
                AddParameterError(Localize.sSegments_Z);
                return false;
            }
            // Both caps must fall within MINIMUM_CAP to MAXIMUM_CAP inclusive before the mapping
            // in ComputeInstance.
            if (_capTop < MINIMUM_CAP || _capTop > MAXIMUM_CAP)
            {
                AddParameterError(Localize.sCap_Top);
                return false;
            }
            if (_capBottom < MINIMUM_CAP || _capBottom > MAXIMUM_CAP)
            {
                AddParameterError(Localize.sCap_Bottom);
                return false;
            }
            return true;
        }

        protected override bool ComputeInstance() {            
            // Caps are converted as 0 to -1, 1 to 1 and everything else to 0. For example, a
            // bottom cap of 1 stays 1, and a top cap of 2 becomes 0.
            ClayCylinderProperties properties = new ClayCylinderProperties {
                BasePlane = _basePlane,
                Height = _height,
                Radius = _radius,
                Segments = _segments,
                SegmentsZ = _segmentsZ,
                CapTop = (_capTop == 0) ? -1 : (_capTop == 1) ? 1 : 0,
                CapBottom = (_capBottom == 0) ? -1 : (_capBottom == 1) ? 1 : 0,
            };

            var outInfo = Compute.ClayPrimitives.BuildCylinder(properties);
            // An error result is reported under the component's Name, and the previous _clayObject
            // is left in place.
            if (outInfo.IsError) {
                AddComputeError(Name);
                return false;
            }
            // Takes element 0 of createdClayObject and builds it in smooth mode at
            // ClaySettings.SmoothLevel.
            _clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(outInfo.createdClayObject[0], VisualizationMode.Smooth,
                                                                ClaySettings.SmoothLevel);
            return true;
        }


        /// <summary>
        /// Inputs are read in registration order, and the method returns false on the first one
        /// that cannot be read.
        /// </summary>
        protected override bool GetInputParameters(IGH_DataAccess DA) {
            if (!DA.GetData<Plane>(_iPlaneIdx, ref _basePlane)) { return false; }
            if (!DA.GetData<double>(_iRadiusIdx, ref _radius)) { return false; }
            if (!DA.GetData<double>(_iHeightIdx, ref _height)) { return false; }
            if (!DA.GetData<int>(_iSegsIdx, ref _segments)) { return false; }
            if (!DA.GetData<int>(_iSegsZIdx, ref _segmentsZ)) { return false; }
            if (!DA.GetData<int>(_iCapTopIdx, ref _capTop)) { return false; }
            if (!DA.GetData<int>(_iCapBottomIdx, ref _capBottom)) { return false; }
            return true;
        }

        protected override void InitializeInputParameters() {
            // Clears values from any earlier solve so that only freshly read inputs reach the
            // checks.
            _height = _radius = double.NaN;
            _segments = _segmentsZ = _capTop = _capBottom = iNotSet;
            _basePlane = Plane.Unset;
        }

        /// <summary>
        /// Defaults: world XY plane, radius 4, height 8, 8 segments around and 2 along Z.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            _iPlaneIdx = pManager.AddPlaneParameter(Localize.sPlane, Localize.nPlane,
                          Localize.sDescription_Parameter_Plane, GH_ParamAccess.item, Plane.WorldXY);
            _iRadiusIdx = pManager.AddNumberParameter(Localize.sRadius, Localize.nRadius,
                           Localize.sDescription_Parameter_Radius, GH_ParamAccess.item, dRadiusDefault);
            _iHeightIdx = pManager.AddNumberParameter(Localize.sHeight, Localize.nHeight,
                          Localize.sDescription_Parameter_Height, GH_ParamAccess.item, dHeightDefault);
            _iSegsIdx = pManager.AddIntegerParameter(Localize.sSegments_Around, Localize.nSegments,
                        Localize.sDescription_Parameter_Segments_Around, GH_ParamAccess.item, iSegmentsDefault);
            _iSegsZIdx = pManager.AddIntegerParameter(Localize.sSegments_Z, Localize.nSegmentsZ,
                         Localize.sDescription_Parameter_Segments_Z, GH_ParamAccess.item, iSegmentsZDefault);
            // Cap inputs are the custom cap parameter types, each constructed with argument 0.
            _iCapTopIdx = pManager.AddParameter(new ParameterCapTop(0));
            _iCapBottomIdx = pManager.AddParameter(new ParameterCapBottom(0));
        }

        #endregion
    }
}
