/*
 * Grasshopper component that builds one truncated-cone clay object from a plane, top and bottom
 * radii, a height, counts of segments around and along Z, and two cap choices. RegisterInputParams
 * records each input's index, and GetInputParameters reads the inputs back by those indices into
 * the fields, so the two must stay in step. InitializeInputParameters resets the fields to NaN, 0
 * and Plane.Unset. CheckInputParameters rejects out-of-range values one at a time. ComputeInstance
 * maps the cap choices, calls BuildTruncatedCone and stores the first created object in
 * _clayObject as a smooth mesh.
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
    public class ComponentClayConeTruncated : ComponentPrimitiveBase {
        /// <summary>
        /// Height along the base plane's normal axis, read from the input at _iHeightIdx. It must
        /// be greater than 0.
        /// </summary>
        private double _height;
        /// <summary>
        /// Top radius. A radius of exactly 0 is rejected, so the cone cannot close to a point at
        /// either end.
        /// </summary>
        private double _radiusA;
        private double _radiusB;

        private const int iNotSet = 0;
        private const int iSegmentsDefault = 8;
        private const int iSegmentsZDefault = 4;
        private const double dTopRadiusDefault = 2.0;
        private const double dBottomRadiusDefault = 4.0;
        private const double dHeightDefault = 6.0;

        /// <summary>
        /// Indices returned by pManager when each input is added. GetInputParameters reads the
        /// inputs through these indices, so the order of registration decides which field each
        /// input fills.
        /// </summary>
        private int _iPlaneIdx;
        private int _iRadiusAIdx;
        private int _iRadiusBIdx;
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
        public ComponentClayConeTruncated() :
            base(Localize.sClay_Truncated_Cone, Localize._ClayTruncatedCone, Localize.sDescription_Component_Truncated_Cone) { }

        #endregion 

        public override Guid ComponentGuid {
            get { return new Guid(ClayMeshing.StringTable.GetString(2637)); }
        }

        protected override Bitmap Icon {
            get { return Properties.Resources.CLAYOO_GH_Truncated_Cone; }
        }

        #region Methods

        /// <summary>
        /// The checks run in a fixed order, and only the first failing input is reported through
        /// AddParameterError. Both cap values must lie between MINIMUM_CAP and MAXIMUM_CAP
        /// inclusive.
        /// </summary>
        protected override bool CheckInputParameters() {
            // Conditional parameter and objects checks.
            if (!_basePlane.IsValid)
            {
                AddParameterError(Localize.sPlane);
                return false;
            }
            if (_radiusA <= 0.0)
            {
                AddParameterError(Localize.sTop_Radius);
                return false;
            }
            if (_radiusB <= 0.0)
            {
                AddParameterError(Localize.sBottom_Radius);
                return false;
            }
            if (_height <= 0.0)
            {
                AddParameterError(Localize.sHeight);
                return false;
            }
            // The segments-around count has a shared lower bound, MINIMUM_SEGMENTS_AROUND.
            // Segments along Z only need to be at least 1.
            if (_segments < MINIMUM_SEGMENTS_AROUND)
            {
                AddParameterError(Localize.sSegments_Around);
                return false;
            }
            if (_segmentsZ <= 0)
            {
                AddParameterError(Localize.sSegments_Z);
                return false;
            }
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
            // Each cap value is mapped as 0 to -1, 1 to 1 and any other value to 0. For example,
            // _capTop = 2 gives CapTop = 0.
            ClayConeTruncatedProperties properties = new ClayConeTruncatedProperties {
                BasePlane = _basePlane,
                Height = _height,
                RadiusA = _radiusA,
                RadiusB = _radiusB,
                Segments = _segments,
                SegmentsZ = _segmentsZ,
                CapTop = (_capTop ==  0) ? -1 : (_capTop == 1) ? 1 : 0,
                CapBottom = (_capBottom == 0) ? -1 : (_capBottom == 1) ? 1 : 0,
            };

            var outInfo = Compute.ClayPrimitives.BuildTruncatedCone(properties);
            // On failure the component's Name is reported and _clayObject keeps whatever it held
            // before.
            if (outInfo.IsError) {
                AddComputeError(Name);
                return false;
            }
            // Only the first entry of createdClayObject is used. It is built in smooth mode at the
            // global ClaySettings.SmoothLevel.
            _clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(outInfo.createdClayObject[0], VisualizationMode.Smooth,
                                                                ClaySettings.SmoothLevel);
            return true;
        }


        /// <summary>
        /// Stops at the first input that cannot be read. Fields read before that one have already
        /// been overwritten.
        /// </summary>
        protected override bool GetInputParameters(IGH_DataAccess DA) {
            if (!DA.GetData<Plane>(_iPlaneIdx, ref _basePlane)) { return false; }
            if (!DA.GetData<double>(_iRadiusAIdx, ref _radiusA)) { return false; }
            if (!DA.GetData<double>(_iRadiusBIdx, ref _radiusB)) { return false; }
            if (!DA.GetData<double>(_iHeightIdx, ref _height)) { return false; }
            if (!DA.GetData<int>(_iSegsIdx, ref _segments)) { return false; }
            if (!DA.GetData<int>(_iSegsZIdx, ref _segmentsZ)) { return false; }
            if (!DA.GetData<int>(_iCapTopIdx, ref _capTop)) { return false; }
            if (!DA.GetData<int>(_iCapBottomIdx, ref _capBottom)) { return false; }
            return true;
        }

        protected override void InitializeInputParameters() {
            // NaN and Plane.Unset fail the later checks (Plane.Unset is not IsValid), so values
            // from an earlier solve do not carry over unnoticed.
            _height = _radiusA = _radiusB = double.NaN;
            _segments = _segmentsZ = _capTop = _capBottom = iNotSet;
            _basePlane = Plane.Unset;
        }

        /// <summary>
        /// Defaults: world XY plane, top radius 2, bottom radius 4, height 6, 8 segments around and
        /// 4 along Z.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            _iPlaneIdx = pManager.AddPlaneParameter(Localize.sPlane, Localize.nPlane,
                          Localize.sDescription_Parameter_Plane, GH_ParamAccess.item, Plane.WorldXY);
            _iRadiusAIdx = pManager.AddNumberParameter(Localize.sTop_Radius, Localize.nTop_Radius,
                           Localize.sDescription_Parameter_Top_Radius, GH_ParamAccess.item, dTopRadiusDefault);
            _iRadiusBIdx = pManager.AddNumberParameter(Localize.sBottom_Radius, Localize.nBottom_Radius,
                           Localize.sDescription_Parameter_Bottom_Radius, GH_ParamAccess.item, dBottomRadiusDefault);
            _iHeightIdx = pManager.AddNumberParameter(Localize.sHeight, Localize.nHeight,
                          Localize.sDescription_Parameter_Height, GH_ParamAccess.item, dHeightDefault);
            _iSegsIdx = pManager.AddIntegerParameter(Localize.sSegments_Around, Localize.nSegments,
                        Localize.sDescription_Parameter_Segments_Around, GH_ParamAccess.item, iSegmentsDefault);
            _iSegsZIdx = pManager.AddIntegerParameter(Localize.sSegments_Z, Localize.nSegmentsZ,
                         Localize.sDescription_Parameter_Segments_Z, GH_ParamAccess.item, iSegmentsZDefault);
            // The two cap inputs are custom parameter types, each built with argument 0, and are
            // added through the generic AddParameter.
            _iCapTopIdx = pManager.AddParameter(new ParameterCapTop(0));
            _iCapBottomIdx = pManager.AddParameter(new ParameterCapBottom(0));
        }

        #endregion
    }
}
