/*
 * Rebuilds an input clay object in the basic visualization mode and keeps the object's own smooth
 * level. Through the base pipeline, the object is read into m_clayObject and rejected if missing.
 * ComputeInstance then builds a fresh Clay from it and asks the mesh builder for a new object,
 * which becomes the single output.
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


namespace Clayoo4Grasshopper.Components.SubD
{
    public class ComponentClayBasic : ComponentSubdvisionBase
    {
        #region overrides
        public override Guid ComponentGuid
        {
            get { return new Guid("{8ceb106a-bfe4-48c5-8264-4da81e36c692}"); }
        }
        protected override Bitmap Icon
        {
            get { return Resources.CLAYOO_GH_Basic; }
        }
        #endregion





        #region members

        private ClayObjectBase m_clayObject;
        private ClayObjectBase m_resultClay;


        /// <summary>
        /// Index of the clay input; RegisterInputParams assigns it and GetInputParameters reads it.
        /// </summary>
        private int m_iRI_ClayObject = 0;

        #endregion


        #region constructor
        public ComponentClayBasic()
            : base(LocalizationGlobal.Localization.Localize.sClay_Basic, LocalizationGlobal.Localization.Localize._ClayBasic, LocalizationGlobal.Localization.Localize.sDescription_Component_Clay_Basic)
        {
        }
        #endregion





        protected override bool CheckInputParameters()
        {
            // An empty DataClayObject casts to null and still reports success, so this check is
            // what catches an empty input.
            if (m_clayObject == null)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sClay_Object);
                return false;
            }


            return true;
        }
        protected override bool ComputeInstance()
        {
            Clay clay = new Clay(m_clayObject.GetClay());
            // Uses the input object's own SmoothLevel, unlike the smooth component, which takes
            // the level from its second input.
            m_resultClay = Gumballs.ClayMeshBuilder.CreateClayObject(clay, VisualizationMode.Basic, m_clayObject.SmoothLevel, null);

            return true;
        }
        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            if (!DA.GetData(m_iRI_ClayObject, ref m_clayObject))
            {
                return false;
            }

            return true;
        }
        protected override void InitializeInputParameters()
        {
            m_clayObject = null;
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Keeps the index Grasshopper assigns, so reads do not have to assume position 0.
            m_iRI_ClayObject = pManager.AddParameter(new ParameterClayObject());
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new ParameterClayObject());
        }
        protected override void SetOutputParameters(IGH_DataAccess DA)
        {
            // Writes the built object to the only output, index 0.
            DA.SetData(0, m_resultClay);
        }
    }
}
