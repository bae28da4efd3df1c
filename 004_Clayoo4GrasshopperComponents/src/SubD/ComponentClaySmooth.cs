/*
 * Rebuilds an input clay object in the smooth visualization mode at a chosen level, then outputs
 * both the object and its mesh. Through the base pipeline, the fields are reset and the object and
 * level are read. A missing object or a level outside 1 to 4 stops the solve. Otherwise a new
 * object is built through the mesh builder, output 0 gets the object and output 1 gets its
 * MeshGeometry.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Clayoo4Grasshopper.Data;
using Clayoo4Grasshopper.Parameters;
using Clayoo4Grasshopper.Properties;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;



namespace Clayoo4Grasshopper.Components.SubD
{
    public class ComponentClaySmooth : ComponentSubdvisionBase
    {
        #region overrides
        public override Guid ComponentGuid
        {
            get { return new Guid("{e98be95c-9d67-4271-a67f-614540bd975d}"); }
        }
        protected override Bitmap Icon
        {
            get { return Resources.CLAYOO_GH_Smooth; }
        }
        #endregion





        #region members

        /// <summary>
        /// Value the level input supplies when nothing is connected; it lies inside the accepted
        /// range of 1 to 4.
        /// </summary>
        private const int DEFAULT_SMOOTH_LEVEL = 2;



        private ClayObjectBase m_clayObject;
        private ClayObjectBase m_resultClay;


        private int m_iRI_ClayObject = 0;
        private int m_iRI_SmoothLevel = 0;


        /// <summary>
        /// Smooth level read from the second input; each solve resets it to -1 before reading, and
        /// the range check rejects that value.
        /// </summary>
        private int m_iLevel;

        #endregion


        #region constructor
        public ComponentClaySmooth()
            : base(LocalizationGlobal.Localization.Localize.sClay_Smooth, LocalizationGlobal.Localization.Localize._ClaySmooth, LocalizationGlobal.Localization.Localize.sDescription_Component_Clay_Smooth)
        {
        }
        #endregion





        protected override bool CheckInputParameters()
        {
            if (m_clayObject == null)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sClay_Object);
                return false;
            }

            // Uses the inclusive bounds from ComponentBase: a level of 4 passes, while 0 or 5
            // raises a Smooth Level error and the solve ends with no output.
            if(m_iLevel < MINIMUM_SMOOTH_LEVEL || m_iLevel > MAXIMUM_SMOOTH_LEVEL)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sSmooth_Level);
                return false;
            }


            return true;
        }
        protected override bool ComputeInstance()
        {
            Clay clay = new Clay(m_clayObject.GetClay());
            // The mesh builder receives the checked level, not the input object's own SmoothLevel.
            m_resultClay = Gumballs.ClayMeshBuilder.CreateClayObject(clay, VisualizationMode.Smooth, m_iLevel, null);

            return true;
        }
        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            if (!DA.GetData(m_iRI_ClayObject, ref m_clayObject))
            {
                return false;
            }
            if (!DA.GetData(m_iRI_SmoothLevel, ref m_iLevel))
            {
                return false;
            }


            return true;
        }
        protected override void InitializeInputParameters()
        {
            m_clayObject = null;
            // -1 lies outside 1 to 4, so a stale value can never pass the range check in place of
            // a level that was read.
            m_iLevel = -1;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            m_iRI_ClayObject = pManager.AddParameter(new ParameterClayObject());
            // Item access with DEFAULT_SMOOTH_LEVEL as the default, so an unconnected input yields
            // a level of 2.
            m_iRI_SmoothLevel = pManager.AddIntegerParameter(LocalizationGlobal.Localization.Localize.sSmooth_Level, LocalizationGlobal.Localization.Localize.nSmooth_Level, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Smooth_Level, GH_ParamAccess.item, DEFAULT_SMOOTH_LEVEL);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new ParameterClayObject());
            pManager.AddMeshParameter(LocalizationGlobal.Localization.Localize.sMesh, LocalizationGlobal.Localization.Localize.nMesh, LocalizationGlobal.Localization.Localize.sDescription_Parameter_Mesh, GH_ParamAccess.item);
        }
        protected override void SetOutputParameters(IGH_DataAccess DA)
        {
            DA.SetData(0, m_resultClay);
            // The output order must match RegisterOutputParams: the object at index 0 and its mesh
            // at index 1.
            DA.SetData(1, ((ClayObject)m_resultClay).MeshGeometry);
        }
    }
}
