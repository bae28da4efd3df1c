using Grasshopper.Kernel;
using LocalizationGlobal.Localization;

namespace Clayoo4Grasshopper.Components.SubD
{
    public class ComponentSubdvisionBase : ComponentBase
    {
        public ComponentSubdvisionBase(string name, string nickName, string description)
            : base(name, nickName, description, Localize.sSubDivision)
        {
        }
    }
}
