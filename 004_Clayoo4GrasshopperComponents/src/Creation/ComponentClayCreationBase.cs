/*
 * Base for the creation components: each subclass builds a clay object in its ComputeInstance and
 * stores it in the shared _clayObject field, and this class publishes that field through a single
 * clay-object output parameter.
 */
using Clayoo4Grasshopper.Parameters;
using Grasshopper.Kernel;
using Clay4Rhino.DocObjects;
using System;

namespace Clayoo4Grasshopper.Components.Creation
{
    // Summary:
    //     Base class for all Clay creation components. 
    public class ComponentClayCreationBase : ComponentBase
    {
        // Clay
        protected ClayObjectBase _clayObject;


        /// <inheritdoc />
        public ComponentClayCreationBase(String name, string nickName, string description)
            : base(name, nickName, description, LocalizationGlobal.Localization.Localize.sCreation)
        {
            // Creation Components
        }


        /// <inheritdoc />
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Registers the only output, so the output index used in SetOutputParameters is 0.
            pManager.RegisterParam(new ParameterClayObject());
        }


        /// <inheritdoc />
        protected override void SetOutputParameters(IGH_DataAccess DA)
        {
            // Sends whatever the subclass last stored in _clayObject to output 0.
            DA.SetData(0, _clayObject);
        }
    }
}
