/*
 * Extrudes selected faces of a clay object. The inputs are the clay object registered by the
 * inherited base, a face-index list, a mode, a distance, a segment count and a taper.
 * GetInputParameters reads them in turn and stops at the first failed read. CheckInputParameters
 * rejects a missing object, an empty index list, a mode outside 0 to 2, or fewer than one segment.
 * ComputeInstance hands the clay and indices to ClayExtrude_OLD and turns the mode into two flags;
 * on success it stores the final clay in _newClayObject and the extruded indices in _newIndices.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;

using Rhino.Geometry;

using Clay4Rhino.DocObjects;

using ClayKernel.Geometry;
using ClayKernel.Operations;
using ClayKernel.Symmetry;

using Clayoo4Grasshopper.Data;
using Clayoo4Grasshopper.Parameters;
using static Clayoo4Grasshopper.Components.Edition.ComponentClayExtrude_OLD;
#endregion

namespace Clayoo4Grasshopper.Components.Edition
{
    public class ComponentClayExtrude : ComponentClayEditionBaseIO
    {
        #region Members
        /// <summary>
        /// These defaults apply when the matching input is left unconnected: one segment, no taper
        /// and a distance of 1.0.
        /// </summary>
        private const int DefaultSegments = 1;

        private const double DefaultTapered = 0.0;

        private const double DefaultDistance = 1.0;

        private ClayObject _clayObject;

        private double _distance;

        private double _tapered;

        /// <summary>
        /// Holds 0, 1 or 2, as named on the mode input; ComputeInstance shows how each value
        /// becomes flags.
        /// </summary>
        private int _mode;

        private int _segments;

        private int _facesIndicesParam;

        private int _modeParam;

        private int _distanceParam;

        private int _segmentsParam;

        private int _taperedParam;

        private List<int> _facesIndices;

        private List<int> _extrudedIndices;
        #endregion
        // ---------------------------------------------------------------------------|

        #region Constructor
        public ComponentClayExtrude() : base(LocalizationGlobal.Localization.Localize.sClay_Extrude, LocalizationGlobal.Localization.Localize._ClayExtrude, LocalizationGlobal.Localization.Localize.sDescription_Component_Extrude)
        {
            ;
        }
        #endregion
        // ---------------------------------------------------------------------------|


        #region Public ClayooComponentsAbstract inherited
        #region Properties
        public override Guid ComponentGuid
        {
            get { return new Guid("bbd026db-0916-439c-9260-e56d637d847f"); }
        }

        protected override Bitmap Icon => Properties.Resources.CLAYOO_GH_Extrude;
        #endregion

        #region Methods
        protected override bool CheckInputParameters()
        {
            #region Check __ClayObject
            if (_clayObject == null)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sClay_Object);
                return false;
            }
            #endregion
            #region Check __Indices
            if (!_facesIndices.Any())
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sFaces_Indices);
                return false;
            }
            #endregion
            #region Check __Mode
            // Only the three named modes are accepted, and any other integer is refused here.
            if (_mode < 0 || _mode > 2)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sExtrude_Mode);
                return false;
            }
            #endregion
            #region Check __Segments
            // At least one segment is required, while distance and taper get no range check here.
            if (_segments <= 0)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sSegments);
                return false;
            }
            #endregion

            return true;
        }

        protected override bool ComputeInstance()
        {
            #region Extrude
            ClayHistoryTools_OLD.ClayExtrude_OLD extrusion = new ClayHistoryTools_OLD.ClayExtrude_OLD(_clayObject.GetClay(), _facesIndices, true);
            // Mode maps to two flags: 2 sets the first flag and 1 sets the sixth, while 0 leaves
            // both false. For example, mode 1 passes false first and true sixth. The vector
            // argument is Vector3d.Unset and the other reference argument is null.
            extrusion.ExtrudeInstance(_mode == 2, _segments, _distance, null, _tapered, _mode == 1, Vector3d.Unset);
            // On failure ComputeInstance returns false before touching _newClayObject or
            // _newIndices.
            if (!extrusion.AnySuccess())
            {
                this.AddComputeError(Name);
                return false;
            }


            ClayOperation_OLD extrusionResult = extrusion.COperationExtrudeFinal;
            Clay resultClay = extrusionResult.NewClayArray[0];
            // The face indices produced by the extrusion are kept in the inherited field alongside
            // the new clay.
            _newIndices = extrusion.IndicesExtrude;
            _newClayObject = ClayObjectFactory.CreateClayObject(resultClay, _clayObject.LayerIndex, _clayObject.Material);
            #endregion
            return true;
        }

        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            #region Get input data
            if (!DA.GetData(_inClayObject, ref _clayObject)) { return false; }
            if (!DA.GetDataList(_facesIndicesParam, _facesIndices)) { return false; }
            if (!DA.GetData(_modeParam, ref _mode)) { return false; }
            if (!DA.GetData(_distanceParam, ref _distance)) { return false; }
            if (!DA.GetData(_segmentsParam, ref _segments)) { return false; }
            if (!DA.GetData(_taperedParam, ref _tapered)) { return false; }
            #endregion

            return true;
        }

        protected override void InitializeInputParameters()
        {
            _clayObject = null;
            _facesIndices = new List<int>();
            _extrudedIndices = new List<int>();
            // These placeholders are overwritten by GetInputParameters; a segment count of 0 left
            // in place would fail the segment check.
            _distance = _tapered = double.MinValue;
            _mode = _segments = 0;
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            #region Add ClayObjectData & Indices
            // The inherited inputs are added first, so this component's own inputs follow them in
            // order.
            base.RegisterInputParams(pManager);
            _facesIndicesParam = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sFaces_Indices, LocalizationGlobal.Localization.Localize.nFaces_Indices, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Faces_Indices, GH_ParamAccess.list);
            #endregion
            #region Add Mode
            _modeParam = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sExtrude_Mode, LocalizationGlobal.Localization.Localize.nExtrude_Mode, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Extrude_Mode, GH_ParamAccess.item, 2);
            // AddIntegerParameter creates a Param_Integer, so this cast yields the parameter whose
            // named values label modes 0, 1 and 2 as group, local normals and individual. Mode 2
            // is the default.
            Param_Integer modeParam = pManager[_modeParam] as Param_Integer;
            modeParam.AddNamedValue(LocalizationGlobal.Localization.Localize.sGroup, 0);
            modeParam.AddNamedValue(LocalizationGlobal.Localization.Localize.sLocal_Normals, 1);
            modeParam.AddNamedValue(LocalizationGlobal.Localization.Localize.sIndividual, 2);
            #endregion
            #region Add __Distance
            _distanceParam = pManager.AddNumberParameter(LocalizationGlobal.Localization.Localize.sDistance, LocalizationGlobal.Localization.Localize.nDistance, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Distance, GH_ParamAccess.item, DefaultDistance);
            #endregion
            #region Add __Segments
            _segmentsParam = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sSegments, LocalizationGlobal.Localization.Localize.nSegments, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Segments, GH_ParamAccess.item, DefaultSegments);
            #endregion
            #region Add __Tapered
            _taperedParam = pManager.AddNumberParameter(LocalizationGlobal.Localization.Localize.sTapered, LocalizationGlobal.Localization.Localize.nTapered, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Tapered, GH_ParamAccess.item, DefaultTapered);
            #endregion
        }
        #endregion
        #endregion
    }
}
