/*
 * Builds a bridge between two face selections on clay objects and outputs the result as a new clay
 * object. GetInputParameters fills the instance fields from the inputs, CheckInputParameters
 * rejects missing or out-of-range values, and ComputeInstance reads those same fields, so the
 * fields must be filled before the other two run. CheckComponents reduces each face selection to
 * one component and its central faces, which feed a BridgeOperation. In tangential mode, GetCurve
 * also builds a guide curve. The first clay of the result is stored in the inherited field that
 * the base class writes to the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Clayoo4Grasshopper.Parameters;
using Clayoo4Grasshopper.Components.Primitives;
using LocalizationGlobal.Localization;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Rgh.Operations.Bridge;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Rhino.Geometry;

namespace Clayoo4Grasshopper.Components.Edition
{
    public class ComponentClayBridgeByFaces : ComponentClayEditionBase
    {
        #region MEMBERS
        /// <summary> Default segments </summary>
        private const int _defaultSegments = 1;
        /// <summary> Default mode </summary>
        private const int _defaultMode = (int)BridgeMode.Linear;
        /// <summary> Default closed </summary>
        private const int _defaultClosed = 2;

        /// <summary>
        /// The second object is optional. When it is null, both face selections are resolved
        /// against the first object's clay.
        /// </summary>
        private ClayObject _object1;
        private ClayObject _object2;
        private Curve _bridgeCurve;

        /// <summary>
        /// These hold the input positions returned by the parameter manager at registration, and
        /// each input is read back by that position.
        /// </summary>
        private int _clayObject1I;
        private int _facesIndicesFromI;
        private int _clayObject2I;
        private int _facesIndicesToI;
        private int _segmentsI;
        private int _modeI;
        private int _curveI;

        private List<int> _facesIndicesFrom;
        private List<int> _facesIndicesTo;
        private int _segments;
        private int _mode;
        #endregion

        public ComponentClayBridgeByFaces()
            : base(Localize.sClay_Bridge_Faces, Localize._ClayBridgeFaces, Localize.sDescription_Component_Bridge_Faces)
        { }

        #region OVERRIDE METHODS
        public override Guid ComponentGuid
        {
            get { return new Guid("{0461BFF8-DFCD-4ABC-AF82-F2C5F4EE8438}"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.CLAYOO_GH_Bridge; }
        }

        protected override bool CheckInputParameters()
        {
            if (_object1 == null)
            {
                AddParameterError(Localize.sClay_Object);
                return false;
            }
            if (!_facesIndicesFrom.Any())
            {
                AddParameterError(Localize.sFaces_Indices);
                return false;
            }
            if (!_facesIndicesTo.Any())
            {
                AddParameterError(Localize.sFaces_Indices);
                return false;
            }
            if (_segments <= 0)
            {
                AddParameterError(Localize.sSegments);
                return false;
            }
            // Only mode numbers 0 to 2 are accepted. A number outside that range stops the run
            // before any bridging.
            if (_mode < 0 || _mode > 2)
            {
                AddParameterError(Localize.sMode);
                return false;
            }
            // By-curve mode needs the optional curve input. The other modes never read it.
            if (_mode == (int)BridgeMode.ByCurve && _bridgeCurve == null)
            {
                AddParameterError(Localize.sCurve);
                return false;
            }
            return true;
        }

        protected override bool ComputeInstance()
        {
            // With no second object, the bridge is built within one clay: clay2 also comes from
            // the first object, and the operation gets a one-element clay array.
            var single = _object2 == null;
            Clay clay1 = _object1.GetClay();
            Clay clay2 = single ? _object1.GetClay() : _object2.GetClay();
            var indices = new List<List<int>> { _facesIndicesFrom, _facesIndicesTo };
            //Check components
            List<int> components1, centralFaces1;
            // Each selection must resolve to exactly one component. Otherwise the run stops with a
            // compute error before any operation is created.
            if (!CheckComponents(clay1, _facesIndicesFrom, out components1, out centralFaces1))
            { AddComputeError(Name); return false; }
            List<int> components2, centralFaces2;
            if (!CheckComponents(clay2, _facesIndicesTo, out components2, out centralFaces2))
            { AddComputeError(Name); return false; }
            //Create bridge
            Clay[] clayList;
            if (single) clayList = new Clay[] { clay1 };
            else clayList = new Clay[] { clay1, clay2 };

            // The central faces of each selection and the original face indices are passed side by
            // side, one list per side, in from/to order.
            var operation = new BridgeOperation(clayList, new List<List<int>> { centralFaces1, centralFaces2 }, indices, _segments);
            // Linear mode makes no BridgeMesh call here. Only the tangential and by-curve modes
            // pass a guide curve; the tangential one is built from the two selections.
            if (_mode == (int)BridgeMode.Tangential)
                operation.BridgeMesh(true, GetCurve(clay1, clay2, centralFaces1, centralFaces2, components1, components2));
            else if (_mode == (int)BridgeMode.ByCurve)
                operation.BridgeMesh(true, _bridgeCurve);

            // The run is rejected both when the operation fails and when its result carries an
            // error flag.
            if (!operation.Success() || operation.Result.Error)
            { AddComputeError(Name); return false; }
            //Generate new clayObject
            var clay = operation.Result.Clay[0];
            // The new object keeps the first input object's view mode and smooth level.
            _newClayObject = Gumballs.ClayMeshBuilder.CreateClayObject(clay, _object1.ViewMode, _object1.SmoothLevel);
            return true;
        }

        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            // Only the second object and the curve may be missing. Any other input that cannot be
            // read ends the run with false.
            if (!DA.GetData(_clayObject1I, ref _object1))
                return false;
            if (!DA.GetDataList(_facesIndicesFromI, _facesIndicesFrom))
                return false;
            DA.GetData(_clayObject2I, ref _object2);
            if (!DA.GetDataList(_facesIndicesToI, _facesIndicesTo))
                return false;
            if (!DA.GetData(_segmentsI, ref _segments))
                return false;
            if (!DA.GetData(_modeI, ref _mode))
                return false;
            DA.GetData(_curveI, ref _bridgeCurve);
            return true;
        }

        protected override void InitializeInputParameters()
        {
            // This gives the optional second object and the curve a null value. That null is what
            // the checks and ComputeInstance see when those inputs are left unconnected and
            // GetData does not assign them.
            _object1 = _object2 = null;
            _facesIndicesFrom = new List<int>();
            _facesIndicesTo = new List<int>();
            _bridgeCurve = null;
            _segments = _mode = 0;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            _clayObject1I = pManager.AddParameter(new ParameterClayObject());
            _facesIndicesFromI = pManager.AddIntegerParameter(Localize.sFaces_Indices, Localize.nFaces_Indices, Localize.sDescription_Parameter_Faces_Indices_From, GH_ParamAccess.list);
            _clayObject2I = pManager.AddParameter(new ParameterClayObject());
            pManager[_clayObject2I].Optional = true;
            _facesIndicesToI = pManager.AddIntegerParameter(Localize.sFaces_Indices, Localize.nFaces_Indices, Localize.sDescription_Parameter_Faces_Indices_To, GH_ParamAccess.list);
            _segmentsI = pManager.AddIntegerParameter(Localize.sSegments, Localize.nSegments, Localize.sDescription_Parameter_Segments, GH_ParamAccess.item, _defaultSegments);
            _modeI = pManager.AddIntegerParameter(Localize.sBridge_Mode, Localize.nBridge_Mode, Localize.sDescription_Parameter_Bridge_Mode, GH_ParamAccess.item, _defaultMode);
            // The named values let the mode input offer Linear, By Curve and Tangential as
            // choices, while the field still receives their integer value. The default is Linear.
            var modeParam = pManager[_modeI] as Grasshopper.Kernel.Parameters.Param_Integer;
            modeParam.AddNamedValue(Localize.sLinear, (int)BridgeMode.Linear);
            modeParam.AddNamedValue(Localize.sBy_Curve, (int)BridgeMode.ByCurve);
            modeParam.AddNamedValue(Localize.sTangential, (int)BridgeMode.Tangential);
            _curveI = pManager.AddCurveParameter(Localize.sCurve, Localize.nCurve, Localize.sDescription_Parameter_Bridge_Curve, GH_ParamAccess.item);
            pManager[_curveI].Optional = true;
        }

        /// <summary>
        /// Resolves a face selection to its single component. It fails if the selector reports an
        /// error or finds a component count other than one, and then takes the central faces of
        /// that component. On success it returns the component's indices and the first list of
        /// central faces; on failure both outputs are null.
        /// </summary>
        private bool CheckComponents(Clay clay, List<int> indices, out List<int> oComponetIndices, out List<int> oCentralFaces)
        {
            oComponetIndices = oCentralFaces = null;
            var components = VertexSelector.GetComponents(clay, indices);
            if (components.Error || components.Value.Count != 1)
                return false;

            var centralFaces = VertexSelector.GetCentralFaces(clay, components.Value[0]);
            if (centralFaces.Error)
                return false;
            oComponetIndices = components.ComponentIndices[0];
            oCentralFaces = centralFaces.Value[0];
            return true;
        }

        /// <summary>
        /// Builds the tangential guide curve, a degree 3 interpolated curve from the center of the
        /// first side's central faces to the center of the second side's. It starts along the first
        /// side's face normal and ends along the negated normal of the second side. The normals are
        /// taken over the component indices found by CheckComponents.
        /// </summary>
        private Curve GetCurve(Clay clayFrom, Clay clayTo, List<int> faces1, List<int> faces2, List<int> vertices1, List<int> vertices2)
        {
            var start1 = VertexSelector.CenterOfVertices(clayFrom, faces1, SelectionMode.Edge);
            var start2 = VertexSelector.CenterOfVertices(clayTo, faces2, SelectionMode.Edge);
            var dir1 = VertexSelector.Normal(clayFrom, vertices1, SelectionMode.Face);
            var dir2 = VertexSelector.Normal(clayTo, vertices2, SelectionMode.Face);
            return Curve.CreateInterpolatedCurve(new Point3d[] { start1, start2}, 3, CurveKnotStyle.Uniform, dir1, -dir2);
        }
        #endregion
    }
}
