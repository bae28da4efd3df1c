using System;
using Grasshopper.Kernel;
using Clayoo4Grasshopper.Data;
using LocalizationGlobal.Localization;

namespace Clayoo4Grasshopper.Parameters
{
    /// <summary>
    /// Parameter holding clay objects, the input and output of every clay component.
    /// </summary>
    public class ParameterClayObject : GH_PersistentParam<DataClayObject>
    {
        public ParameterClayObject()
            : base(Localize.sClay_Object, Localize.nClayObject, Localize.sDescription_Parameter_ClayObject, Common.sClayoo, Localize.sParameters)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("5a0c5d1e-6b3f-4d2a-9c61-0f2e8b7d4a13"); }
        }
    }
}
