/*
 * Base for primitive components. It registers one clay object output and writes _clayObject to it
 * at position 0, which lines up because that is the only output registered here. Subclasses such
 * as the torus set _clayObject when they compute.
 */
using Grasshopper.Kernel;
using LocalizationGlobal.Localization;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using Clayoo4Grasshopper.Parameters;

namespace Clayoo4Grasshopper.Components.Primitives
{
    public class ComponentPrimitiveBase : ComponentBase
    {
        protected ClayObjectBase _clayObject;

        public ComponentPrimitiveBase(string name, string nickName, string description)
            : base(name, nickName, description, Localize.sPrimitives)
        { }

        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new ParameterClayObject());
        }

        protected override void SetOutputParameters(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            DA.SetData(0, _clayObject);
        }
    }
}
