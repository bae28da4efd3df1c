/*
 * Creates a clay torus from a plane, two sizes and two segment counts, and sends it to the
 * primitive output. Inputs are read into fields and checked for a valid plane, positive sizes and
 * minimum segment counts. They are then passed to the kernel's torus builder, and the resulting
 * clay becomes _clayObject, which the base class writes to output 0.
 */
using System;
using Rhino.Geometry;
using Clayoo4Grasshopper.Parameters;
using Grasshopper.Kernel;
using LocalizationGlobal.Localization;
using Clay4Rhino.Forms;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
namespace Clayoo4Grasshopper.Components.Primitives
{
    public class ComponentClayTorus : ComponentPrimitiveBase
    {
        #region MEMBERS
        /// <summary> Default segments around </summary>
        private const int _defaultSegments = 8;
        /// <summary> Default z segments </summary>
        private const int _defaultSegmentsZ = 4;
        /// <summary> Default radius </summary>
        private const double _defaultRadius = 4.0;
        /// <summary> Default thickness </summary>
        private const double _defaultThickness = 1.5;

        private int _planeI;
        private int _thicknessI;
        private int _radiusI;
        private int _segmentsI;
        private int _segmentsZI;

        /// <summary>
        /// These are filled by GetInputParameters and read by both the checks and ComputeInstance.
        /// </summary>
        Plane _plane;
        double _radius;
        double _thickness;
        int _segments;
        int _segmentsZ;
        #endregion

        public ComponentClayTorus() : base(Localize.sClay_Torus, Localize._ClayTorus, Localize.sDescription_Component_Torus) { }

        #region OVERRIDE METHODS
        public override Guid ComponentGuid
        {
            get { return new Guid("{CAFD5eBF-730E-46D4-9720-6EC52D34C94C}"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.CLAYOO_GH_Torus; }
        }

        protected override bool CheckInputParameters()
        {
            // Plane.Unset, the reset value, is not valid, so a plane that was never read also
            // fails here.
            if (!_plane.IsValid)
            {
                AddParameterError(Localize.sPlane);
                return false;
            }
            if (_radius <= 0.0)
            {
                AddParameterError(Localize.sRadius);
                return false;
            }
            if (_thickness <= 0.0)
            {
                AddParameterError(Localize.sThickness);
                return false;
            }
            // The around count must reach the MINIMUM_SEGMENTS_AROUND setting, so the default of 8
            // passes only while that setting is 8 or less. The Z count only needs to be at least
            // 1.
            if (_segments < MINIMUM_SEGMENTS_AROUND)
            {
                AddParameterError(Localize.sSegments_Around);
                return false;
            }
            if (_segmentsZ < 1)
            {
                AddParameterError(Localize.sSegments_Z);
                return false;
            }
            return true;
        }

        protected override bool ComputeInstance()
        {
            // The radius input goes to externalRadius and the thickness input to internalRadius.
            // The plane is given as the cross plane, the around count as rNum, and the Z count as
            // stepZ.
            var output = ClayRGH.CreateTorus(new TorusParameters
            { Cross = _plane, externalRadius = _radius, internalRadius = _thickness, rNum = _segments, stepZ = _segmentsZ });
            if (output.Error)
            {
                AddComputeError(Name);
                return false;
            }
            // Unlike the bridge edit, which copies these from its input object, the torus uses the
            // basic view mode and the global smooth level from ClaySettings.
            _clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(output.Clay[0], ClayKernel.VisualizationMode.Basic, ClaySettings.SmoothLevel);
            return true;
        }

        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            // Every input is required, and the first one that cannot be read ends the run with
            // false.
            if (!DA.GetData(_planeI, ref _plane))
                return false;
            if (!DA.GetData(_radiusI, ref _radius))
                return false;
            if (!DA.GetData(_thicknessI, ref _thickness))
                return false;
            if (!DA.GetData(_segmentsI, ref _segments))
                return false;
            if (!DA.GetData(_segmentsZI, ref _segmentsZ))
                return false;
            return true;
        }

        protected override void InitializeInputParameters()
        {
            // NaN and Plane.Unset mark values that have not been read yet.
            _radius = _thickness = Double.NaN;
            _segments = _segmentsZ = 0;
            _plane = Plane.Unset;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Defaults are the world XY plane, radius 4, thickness 1.5, 8 segments around and 4 in
            // Z.
            _planeI = pManager.AddPlaneParameter(Localize.sPlane, Localize.nPlane, Localize.sDescription_Parameter_Plane, GH_ParamAccess.item, Plane.WorldXY);
            _radiusI = pManager.AddNumberParameter(Localize.sRadius, Localize.nRadius, Localize.sDescription_Parameter_Radius, GH_ParamAccess.item, _defaultRadius);
            _thicknessI = pManager.AddNumberParameter(Localize.sThickness, Localize.nThickness, Localize.sDescription_Parameter_Thickness, GH_ParamAccess.item, _defaultThickness);
            _segmentsI = pManager.AddIntegerParameter(Localize.sSegments_Around, Localize.nSegments, Localize.sDescription_Parameter_Segments_Around, GH_ParamAccess.item, _defaultSegments);
            _segmentsZI = pManager.AddIntegerParameter(Localize.sSegments_Z, Localize.nSegmentsZ, Localize.sDescription_Parameter_Segments_Z, GH_ParamAccess.item, _defaultSegmentsZ);
        }
        #endregion
    }
}
