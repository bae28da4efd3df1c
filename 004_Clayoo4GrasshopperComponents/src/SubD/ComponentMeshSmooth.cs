/*
 * Smooths a Rhino mesh by subdivision. The input mesh is wrapped in a Clay and passed to
 * Subdivider.SubdivideLevels with the requested level. The result is converted back into a Rhino
 * mesh, which becomes the component's single output. CheckInputParameters requires a mesh and a
 * level within the base class's minimum and maximum smooth levels.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using Clay4Rhino.DocObjects;
using ClayKernel.Geometry;
using ClayMeshing;
using LocalizationGlobal.Localization;

namespace Clayoo4Grasshopper.Components.SubD
{
    public class ComponentMeshSmooth : ComponentSubdvisionBase
    {
        /// <summary>
        /// Default smoothing level used when nothing is connected to the level input.
        /// </summary>
        const int kDefSmoothLevel = 2;
        #region Input

        /// <summary>
        /// Each input pairs a parameter index from RegisterInputParams with the value read from it.
        /// </summary>
        int m_in_inMesh;
        Mesh m_in_mesh = null;

        int m_in_inLevel;
        int m_in_smoothLevel;

        #endregion

        #region Output

        int m_out_outMesh;
        Mesh m_out_mesh = null;

        #endregion

        #region Constructor

        public ComponentMeshSmooth()
            : base(Localize.sMesh_Smooth, Localize._MeshSmooth, Localize.sDescription_Component_Mesh_Smooth)
        {
        }

        #endregion

        #region GH_Component Methods

        public override Guid ComponentGuid
        {
            get { return new Guid("b7dab9f7-9782-4b5c-b237-f44bf46b0c93"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Clayoo4Grasshopper.Properties.Resources.CLAYOO_GH_Mesh_Smooth;
            }
        }

        #endregion

        #region ComponentSubdvisionBase Methods

        protected override bool CheckInputParameters()
        {
            if (m_in_mesh == null)
            {
                AddParameterError(Localize.sMesh);
                return false;
            }

            // The allowed range comes from the base constants, so the default of 2 is only
            // accepted if it falls within them.
            if (m_in_smoothLevel < MINIMUM_SMOOTH_LEVEL || m_in_smoothLevel > MAXIMUM_SMOOTH_LEVEL)
            {
                AddParameterError(Localize.sSmooth_Level);
                return false;
            }

            return true;
        }

        protected override bool ComputeInstance()
        {
            // The mesh is wrapped as a Clay and subdivided by the requested number of levels; the
            // null and 0 arguments are passed through unchanged to Subdivider.
            Clay smoothed = Subdivider.SubdivideLevels(new Clay(m_in_mesh), null, 0, m_in_smoothLevel);

            int[] faceMap;
            Dictionary<int, List<int>> indicesMap;
            // The face and index maps returned by the conversion are not used; only the mesh is
            // kept.
            m_out_mesh = smoothed.ToRhinoMesh(out faceMap, out indicesMap);

            return true;
        }

        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            // Returns at the first input that cannot be read, leaving the level at its initialized
            // value.
            if (!DA.GetData(m_in_inMesh, ref m_in_mesh)) return false;
            if (!DA.GetData(m_in_inLevel, ref m_in_smoothLevel)) return false;

            return true;
        }

        protected override void InitializeInputParameters()
        {
            m_in_mesh = null;
            m_in_smoothLevel = -1;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            m_in_inMesh = pManager.AddMeshParameter(Localize.sMesh, Localize.nMesh, Localize.sDescription_Parameter_Mesh, GH_ParamAccess.item);
            m_in_inLevel = pManager.AddIntegerParameter(Localize.sSmooth_Level, Localize.nSmooth_Level, Localize.sDescription_Parameter_Smooth_Level, GH_ParamAccess.item, kDefSmoothLevel);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            m_out_outMesh = pManager.AddMeshParameter(Localize.sMesh, Localize.nMesh, Localize.sDescription_Parameter_Mesh, GH_ParamAccess.item);
        }

        protected override void SetOutputParameters(IGH_DataAccess DA)
        {
            // The smoothed mesh is written to output slot 0.
            DA.SetData(0, m_out_mesh);
        }

        #endregion
    }
}
