using System;

using Clayoo4Grasshopper.Parameters;
using static Clay4Rhino.App.Settings;

using ClayKernel;

using Grasshopper.Kernel;

using LocalizationGlobal.Localization;

using Rhino.Geometry;


namespace Clayoo4Grasshopper.Components.Creation
{
    /// <summary>Component <c>Component_ClayConvertMesh</c> converts a <see cref="Mesh"/> into a Clay object. </summary>
    public class ComponentClayConvertMesh : ComponentClayCreationBase
    {
        // Input
        private Int32 _input_indMesh;
        private Mesh _input_Mesh;


        /// <summary>
        /// Each implementation of GH_Component must provide a public constructor without any arguments.
        /// Category represents the Tab in which the component will appear, Subcategory the panel. 
        /// If you use non-existing tab or panel names, new tabs/panels will automatically be created.
        /// </summary>
        public ComponentClayConvertMesh() : base(Localize.sName_Component_Convert_Mesh, Localize._ClayConvertMesh, Localize.sDescription_Component_Convert_Mesh)
        {
        }

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("A7E68779-69A9-43C6-97D7-1F3F36237DDA");


        /// <inheritdoc/>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.CLAYOO_GH_Convert_Mesh;


        /// <inheritdoc/>
        protected override Boolean CheckInputParameters()
        {
            // A missing mesh is reported as a parameter error, and ComputeInstance does not depend
            // on a null mesh.
            if (_input_Mesh == null)
            {
                AddParameterError(Localize.sMesh);
                return false;
            }

            return true;
        }


        /// <inheritdoc/>
        protected override Boolean ComputeInstance()
        {
            // The whole input mesh is passed to the Clay constructor. Nothing else about it is
            // checked here beyond being non-null.
            var clay = new ClayKernel.Geometry.Clay(_input_Mesh);

            // The result is shown in polygon mode, with the smooth level taken from the global
            // settings at the time of solving, not from a component input.
            _clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(clay, VisualizationMode.Basic, ClaySettings.SmoothLevel);
            
            return true;
        }


        /// <inheritdoc/>
        protected override Boolean GetInputParameters(IGH_DataAccess DA)
        {
            // If the mesh input cannot be read, the method returns false and leaves _input_Mesh as
            // InitializeInputParameters set it, which is null.
            if (!DA.GetData(_input_indMesh, ref _input_Mesh))
            {
                return false; 
            }

            return true;
        }


        /// <inheritdoc/>
        protected override void InitializeInputParameters()
        {
            // Resetting to null before each read means a failed read cannot reuse the mesh from a
            // previous solve.
            _input_Mesh = null;
        }


        /// <inheritdoc/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            _input_indMesh = pManager.AddMeshParameter(Localize.sMesh, Localize.nMesh, Localize.sDescription_Parameter_Mesh, GH_ParamAccess.item);
        }
    }
}
