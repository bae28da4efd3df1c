/*
 * Builds a clay box primitive from a Grasshopper box and three per-axis segment counts.
 * GetInputParameters copies the inputs into fields, using the parameter indices saved by
 * RegisterInputParams. CheckInputParameters rejects an invalid box or any segment count below one.
 * ComputeInstance turns the box into frame settings, asks ClayFactory for the geometry and wraps
 * the first resulting clay as the component's clay object. InitializeInputParameters resets the
 * fields to values that the checks reject.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using Clay4Rhino.DocObjects;
using ClayKernel.Geometry;
using ClayMeshing;
using LocalizationGlobal.Localization;

namespace Clayoo4Grasshopper.Components.Primitives
{
    public class ComponentClayBox : ComponentPrimitiveBase
    {
        #region Constants
        /// <summary>
        /// Default for each of the three segment-count inputs, used when nothing is connected to
        /// them.
        /// </summary>
        const int kDefaultSegment = 2;
        #endregion

        #region Input Variables

        /// <summary>
        /// Each input has two fields: the m_in_in field holds the parameter index returned at
        /// registration, and the other holds the value read from that parameter on each solve.
        /// </summary>
        Box m_in_clayBox;
        int m_in_inBox;

        int m_in_segmentsX;
        int m_in_inSegmentsX;

        int m_in_segmentsY;
        int m_in_inSegmentsY;

        int m_in_segmentsZ;
        int m_in_inSegmentsZ;

        #endregion

        #region Constructor

        public ComponentClayBox()
            : base(Localize.sClay_Box, Localize._ClayBox, Localize.sDescription_Component_Box)
        {
        }

        #endregion

        #region Override

        public override Guid ComponentGuid
        {
            get { return new Guid("7138f758-3179-4429-adcb-5a0de1add4e1"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Clayoo4Grasshopper.Properties.Resources.CLAYOO_GH_Cube;
            }
        }

        #endregion

        #region ComponentClayBase Methods

        protected override bool CheckInputParameters()
        {
            // Box.Unset, set by InitializeInputParameters, fails this test, so a box that was
            // never read is reported here. The checks return at the first failure, so at most one
            // parameter error is added per solve.
            if (!m_in_clayBox.IsValid)
            {
                AddParameterError(Localize.cBox);
                return false;
            }

            if (m_in_segmentsX <= 0)
            {
                AddParameterError(Localize.sSegments_X);
                return false;
            }

            if (m_in_segmentsY <= 0)
            {
                AddParameterError(Localize.sSegments_Y);
                return false;
            }

            if (m_in_segmentsZ <= 0)
            {
                AddParameterError(Localize.sSegments_Z);
                return false;
            }

            return true;
        }

        protected override bool ComputeInstance()
        {
            // The frame is centred on the box, oriented by the box plane's X and Y axes and sized
            // by the lengths of the three box intervals. For example, the default box with every
            // interval -0.5 to 0.5 gives X = Y = Thickness = 1 around the world origin. The Z
            // segment count becomes SegmentCountW.
            FrameSettings input = new FrameSettings()
            {
                ConstructionPlane = new Plane(m_in_clayBox.Center, m_in_clayBox.Plane.XAxis, m_in_clayBox.Plane.YAxis),
                X = m_in_clayBox.X.Length,
                Y = m_in_clayBox.Y.Length,
                Thickness = m_in_clayBox.Z.Length,
                SegmentCountU = m_in_segmentsX,
                SegmentCountV = m_in_segmentsY,
                SegmentCountW = m_in_segmentsZ
            };
            ClayResult result = ClayFactory.CreateBoxGeometry(input);
            if (result.HasError)
            {
                // A factory error is reported under the component's name, and no new clay object
                // is assigned.
                AddComputeError(this.Name);
                return false;
            }
            // Only the first clay in the result is used, and the smoothing level comes from the
            // application's clay settings, not from an input of this component.
            _clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(result.Clays[0], ClayKernel.VisualizationMode.Basic, Clay4Rhino.App.Settings.ClaySettings.SmoothLevel, null);
            return true;
        }

        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            // Returns at the first input that cannot be read, so the later fields keep the values
            // set by InitializeInputParameters.
            if (!DA.GetData(m_in_inBox, ref m_in_clayBox)) return false;
            if (!DA.GetData(m_in_inSegmentsX, ref m_in_segmentsX)) return false;
            if (!DA.GetData(m_in_inSegmentsY, ref m_in_segmentsY)) return false;
            if (!DA.GetData(m_in_inSegmentsZ, ref m_in_segmentsZ)) return false;

            return true;
        }

        protected override void InitializeInputParameters()
        {
            //Input Variables
            m_in_clayBox = Box.Unset;
            m_in_segmentsX = m_in_segmentsY = m_in_segmentsZ = 0;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            Interval itv = new Interval(-0.5, 0.5);
            // The default input is a unit cube centred on the world origin and aligned to the
            // world XY plane.
            m_in_inBox = pManager.AddBoxParameter(Localize.cBox, Localize.nBox, Localize.sDescription_Parameter_Box, GH_ParamAccess.item, new Box(Plane.WorldXY, itv, itv, itv));
            m_in_inSegmentsX = pManager.AddIntegerParameter(Localize.sSegments_X, Localize.nSegmentsX, Localize.sDescription_Parameter_Segments_X, GH_ParamAccess.item, kDefaultSegment);
            m_in_inSegmentsY = pManager.AddIntegerParameter(Localize.sSegments_Y, Localize.nSegmentsY, Localize.sDescription_Parameter_Segments_Y, GH_ParamAccess.item, kDefaultSegment);
            m_in_inSegmentsZ = pManager.AddIntegerParameter(Localize.sSegments_Z, Localize.nSegmentsZ, Localize.sDescription_Parameter_Segments_Z, GH_ParamAccess.item, kDefaultSegment);
        }

        #endregion
    }
}
