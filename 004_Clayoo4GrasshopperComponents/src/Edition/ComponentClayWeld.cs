/*
 * Merges several clay objects and welds chosen vertices of the merged result within a tolerance.
 * Both the objects and the vertex indices arrive as data trees, with one branch per object.
 * CheckInputParameters requires equal branch counts and a tolerance not below zero.
 * ComputeInstance starts from the first object and folds in each further branch with
 * ClayMerge_OLD, shifting that branch's indices into the growing vertex numbering. It then runs
 * ClayWeld_OLD once on all collected indices, and the result takes the first object's layer and
 * material.
 */
#region Using directives
using System;
using System.Collections.Generic;

using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

using Clay4Rhino.DocObjects;

using ClayKernel.Geometry;
using ClayKernel.Operations;

using Clayoo4Grasshopper.Data;
using Clayoo4Grasshopper.Parameters;
using static Clayoo4Grasshopper.Components.Edition.ComponentClayWeld_OLD;
#endregion

namespace Clayoo4Grasshopper.Components.Edition
{
    public class ComponentClayWeld : ComponentClayEditionBase
    {

        #region Members
        private const double DefaultTolerance = 0.1;

        /// <summary>
        /// Tree of clay objects; only the first item of each branch is used, and branches are
        /// paired with index branches by position.
        /// </summary>
        private GH_Structure<DataClayObject> _clayObjects;

        private int _clayObjectsParam;

        private int _verticesIndicesParam;

        private int _toleranceParam;

        /// <summary>
        /// Vertex indices per branch, each local to the object in the branch at the same position.
        /// </summary>
        private GH_Structure<GH_Integer> _verticesIndices;

        private double _tolerance;
        #endregion
        // ---------------------------------------------------------------------------|

        #region Constructors
        public ComponentClayWeld() : base(LocalizationGlobal.Localization.Localize.sClay_Weld, LocalizationGlobal.Localization.Localize._ClayWeld, LocalizationGlobal.Localization.Localize.sDescription_Component_Weld)
        {
            ;
        }
        #endregion
        // ---------------------------------------------------------------------------|

        #region Public ClayooBaseComponent inherited
        #region Properties
        public override Guid ComponentGuid
        {
            get { return new Guid("b041f785-1f8e-4f2d-81e7-06c4e9e70730"); }
        }

        protected override Bitmap Icon => Properties.Resources.CLAYOO_GH_Weld;
        #endregion

        #region Methods

        protected override bool CheckInputParameters()
        {
            #region Check __ClayObject
            if (_clayObjects == null || _clayObjects.IsEmpty)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sClay_Object);
                return false;
            }
            #endregion
            #region Check __Vertices_Indices
            if (_verticesIndices == null || _verticesIndices.IsEmpty)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sVertices_Indices);
                return false;
            }
            #endregion
            #region Check __Tolerance
            if (_tolerance < 0.0)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sTolerance);
                return false;
            }
            #endregion

            #region Check __ClayObject Path Count, Vertices_Indices Path Count
            // Equal branch counts let ComputeInstance read branch i of both trees for every i; the
            // branch paths themselves are not compared.
            if (_clayObjects.PathCount != _verticesIndices.PathCount)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sClay_Object + " Path Count & " + LocalizationGlobal.Localization.Localize.sVertices_Indices);
                return false;
            }
            #endregion

            return true;
        }

        protected override bool ComputeInstance()
        {
            #region Init
            Clay4Rhino.DocObjects.ClayObject firstObject = _clayObjects.get_DataList(0)[0].Value;

            // The first object's clay seeds the running result that later branches are merged
            // into.
            Clay resultClay = new Clay(firstObject.GetClay());

            List<int> resultVerticesId = new List<int>();


            // Branch 0 indices are taken as given, since the first object's vertex numbering is
            // the starting point.
            foreach (GH_Integer vertexIndex in _verticesIndices.get_DataList(0))
            {
                resultVerticesId.Add(vertexIndex.Value);
            }

            #endregion
            #region Weld
            for (int i = 1; i < _clayObjects.PathCount; i++)
            {
                foreach (GH_Integer vertexIndex in _verticesIndices.get_DataList(i))
                {
                    // The shift uses the vertex count from before this branch's merge, so the
                    // order of these two steps matters. For example, with 8 accumulated vertices,
                    // indices {0, 3} of branch 1 become {8, 11}. Computing the shift after the
                    // merge would count the new object's vertices too.
                    resultVerticesId.Add(vertexIndex.Value + resultClay.Vertices.Length);
                }

                ClayOperation_OLD merge = ClayHistoryTools_OLD.ClayMerge_OLD(
                    new[] { resultClay, _clayObjects.get_DataList(i)[0].Value.GetClay() });
                if (merge.ExceptionOccurred)
                {
                    this.AddComputeError(Name);
                    return false;
                }

                // The merged clay replaces the running result, so the next branch's offset counts
                // all of it.
                resultClay = merge.NewClayArray[0];
            }
            #endregion
            #region Result
            ClayOperation_OLD weld =
                ClayHistoryTools_OLD.ClayWeld_OLD(resultClay, _tolerance, resultVerticesId);
            if (weld.ExceptionOccurred)
            {
                this.AddComputeError(Name);
                return false;
            }

            _newClayObject = ClayObjectFactory.CreateClayObject(weld.NewClayArray[0], firstObject.LayerIndex, firstObject.Material);
            #endregion
            return true;
        }

        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            #region Get DataTree
            if (!DA.GetDataTree(_clayObjectsParam, out _clayObjects))
            {
                return false;
            }
            #endregion
            #region Get DataTree
            if (!DA.GetDataTree(_verticesIndicesParam, out _verticesIndices))
            {
                return false;
            }
            #endregion
            #region Get Data
            if (!DA.GetData(_toleranceParam, ref _tolerance))
            {
                return false;
            }
            #endregion
            return true;
        }

        protected override void InitializeInputParameters()
        {
            // Only the tolerance is reset here, because GetDataTree assigns both trees through its
            // out parameters.
            _tolerance = double.NaN;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            #region Add ClayObjectData
            ParameterClayObject clayObjectData = new ParameterClayObject();
            // Tree access hands the whole structure to one solve, so all branches are merged
            // together rather than the component running once per branch.
            _clayObjectsParam = pManager.AddParameter(clayObjectData, clayObjectData.Name, clayObjectData.NickName, clayObjectData.Description, GH_ParamAccess.tree);
            #endregion
            #region Add IntDataTree
            _verticesIndicesParam = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sVertices_Indices, LocalizationGlobal.Localization.Localize.nVertices_Indices, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Vertices_Indices, GH_ParamAccess.tree);
            #endregion
            #region Add DoubleData
            _toleranceParam = pManager.AddNumberParameter(LocalizationGlobal.Localization.Localize.sTolerance, LocalizationGlobal.Localization.Localize.nTolerance, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Tolerance, GH_ParamAccess.item, DefaultTolerance);
            #endregion
        }

        #endregion
        #endregion

    }
}
