/*
 * Groups subdivision components under one subcategory. Subclasses pass only a name, nickname and
 * description, and the constructor adds the localized subdivision subcategory before passing all
 * four to ComponentBase.
 */
using Grasshopper.Kernel;
using LocalizationGlobal.Localization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino;
using ClayKernel.Geometry;
using Clayoo4Grasshopper.Data;
using System.Windows.Forms;
using Clay4Rhino.DocObjects;



namespace Clayoo4Grasshopper.Components.SubD
{
    public class ComponentSubdvisionBase : ComponentBase
    {
        #region constructor
        public ComponentSubdvisionBase(string name, string nickName, string description)
            : base(name, nickName, description, Localize.sSubDivision)
        {
            
        }
        #endregion
    }
}
