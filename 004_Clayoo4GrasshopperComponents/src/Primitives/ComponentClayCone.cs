/*
 * Builds a clay cone primitive from a plane, a radius, a height, segment counts around and along
 * the height, and a cap option. Input values move from the registered parameters into fields, are
 * range-checked, and then become loft settings. ClayFactory.CreateCircularClay turns those
 * settings into geometry, and the first resulting clay becomes the component's clay object, which
 * SetOutputParameters writes to output 0. Unlike the box component, the cone maps its cap input to
 * a loft selection index before building.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using LocalizationGlobal.Localization;

namespace Clayoo4Grasshopper.Components.Primitives
{
    public class ComponentClayCone : ComponentPrimitiveBase
    {
        #region Constants
        /// <summary>
        /// Default value of the cap input, translated into a loft SelectedIndex in ComputeInstance.
        /// </summary>
        const int kCapParameterDefault = 0;

        /// <summary>
        /// Defaults give an 8-segment cone with radius 4 and height 8, split into 4 segments along
        /// its height.
        /// </summary>
        const int kRadialSegment = 8;
        const int kZSegmentDefault = 4;

        const double kRadiusDefault = 4d;
        const double kHeightDefault = 8d;
        #endregion

        #region Input Variables
        /// <summary>
        /// Each input pairs a parameter index from RegisterInputParams with the value read from
        /// that index on each solve.
        /// </summary>
        int m_inInPlane;
        Plane m_radialPlane;

        int m_inInRadius;
        double m_conRadius;

        int m_inInHeight;
        double m_conHeight;

        int m_inInRadialSegments;
        int m_conRadialSegments;

        int m_inInHeightSegments;
        int m_conHeightSegments;

        int m_inInCap;
        int m_conCap;

        #endregion

        #region Constructor

        public ComponentClayCone()
            : base(Localize.sClay_Cone, Localize._ClayCone, Localize.sDescription_Component_Cone)
        {
        }

        #endregion

        #region Override

        public override Guid ComponentGuid
        {
            get { return new Guid("4f6125b9-6b5c-4b41-8457-1d29803934d9"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Clayoo4Grasshopper.Properties.Resources.CLAYOO_GH_Cone;
            }
        }

        #endregion

        #region ComponentClayBase Methods

        protected override bool CheckInputParameters()
        {
            if (!m_radialPlane.IsValid)
            {
                AddParameterError(Localize.sPlane);
                return false;
            }

            if (m_conRadius <= 0)
            {
                AddParameterError(Localize.sRadius);
                return false;
            }

            if (m_conHeight <= 0)
            {
                AddParameterError(Localize.sHeight);
                return false;
            }

            // The around count uses the base class minimum instead of the simple greater-than-zero
            // test used for the other counts.
            if (m_conRadialSegments < MINIMUM_SEGMENTS_AROUND)
            {
                AddParameterError(Localize.sSegments_Around);
                return false;
            }

            if (m_conHeightSegments <= 0)
            {
                AddParameterError(Localize.sSegments_Z);
                return false;
            }

            // The allowed cap range comes from the base constants MINIMUM_CAP and MAXIMUM_CAP, so
            // any change to the cap mapping in ComputeInstance must stay within those bounds.
            if (m_conCap < MINIMUM_CAP || m_conCap > MAXIMUM_CAP)
            {
                AddParameterError(Localize.sCap);
                return false;
            }

            return true;
        }

        protected override bool ComputeInstance()
        {
            // The cone is built as a circular loft: the radius goes to LoftWidth, the height to
            // LoftHeight, the around count to U and the height count to V.
            ClayMeshing.LoftSettings input = new ClayMeshing.LoftSettings()
            {
                ConstructionPlane = m_radialPlane,
                LoftHeight = m_conHeight,
                LoftWidth = m_conRadius,
                LoftSegmentsU = m_conRadialSegments,
                LoftSegmentsV = m_conHeightSegments,
                SelectedIndex = m_conCap == 0 ? -1 : m_conCap == 1 ? 1 : 0
            };
            ClayMeshing.ClayResult result = ClayMeshing.ClayFactory.CreateCircularClay(input);
            if (result.HasError)
            {
                AddComputeError(this.Name);
                return false;
            }
            // Only the first clay of the result is used, and the display smoothing level comes
            // from the global clay settings.
            _clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(result.Clays[0], ClayKernel.VisualizationMode.Basic, Clay4Rhino.App.Settings.ClaySettings.SmoothLevel, null);
            return true;
        }

        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            if (!DA.GetData(m_inInPlane, ref m_radialPlane)) return false;
            if (!DA.GetData(m_inInRadius, ref m_conRadius)) return false;
            if (!DA.GetData(m_inInHeight, ref m_conHeight)) return false;
            if (!DA.GetData(m_inInRadialSegments, ref m_conRadialSegments)) return false;
            if (!DA.GetData(m_inInHeightSegments, ref m_conHeightSegments)) return false;
            if (!DA.GetData(m_inInCap, ref m_conCap)) return false;

            return true;
        }

        protected override void InitializeInputParameters()
        {
            //Input Variables
            m_conHeight = m_conRadius = double.NaN;
            // A zero segment count or cap fails the segment checks, and Plane.Unset fails the
            // plane validity check, so values that were never read get reported.
            m_conRadialSegments = m_conHeightSegments = m_conCap = 0;
            m_radialPlane = Plane.Unset;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            m_inInPlane = pManager.AddPlaneParameter(Localize.sPlane, Localize.nPlane, Localize.sDescription_Parameter_Plane, GH_ParamAccess.item, Plane.WorldXY);
            m_inInRadius = pManager.AddNumberParameter(Localize.sRadius, Localize.nRadius, Localize.sDescription_Parameter_Radius, GH_ParamAccess.item, kRadiusDefault);
            m_inInHeight = pManager.AddNumberParameter(Localize.sHeight, Localize.nHeight, Localize.sDescription_Parameter_Height, GH_ParamAccess.item, kHeightDefault);
            m_inInRadialSegments = pManager.AddIntegerParameter(Localize.sSegments_Around, Localize.nSegments, Localize.sDescription_Parameter_Segments_Around, GH_ParamAccess.item, kRadialSegment);
            m_inInHeightSegments = pManager.AddIntegerParameter(Localize.sSegments_Z, Localize.nSegmentsZ, Localize.sDescription_Parameter_Segments_Z, GH_ParamAccess.item, kZSegmentDefault);
            // The cap input is a custom parameter created with the default cap value, and its
            // index is stored like the other inputs.
            m_inInCap = pManager.AddParameter(new Parameters.ParameterCap(kCapParameterDefault));
        }

        protected override void SetOutputParameters(IGH_DataAccess DA)
        {
            DA.SetData(0, _clayObject);
        }

        #endregion
    }
}
