/*
 * Shared base for clay editing components. It registers a single clay object output, keeps its
 * index in _outClayObject, and writes _newClayObject to it, so each subclass only has to assign
 * _newClayObject in its compute step. Components built on it are placed in the edition category.
 */
using Grasshopper.Kernel;
using LocalizationGlobal.Localization;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using Clayoo4Grasshopper.Parameters;

namespace Clayoo4Grasshopper.Components.Edition
{
    public abstract class ComponentClayEditionBase : ComponentBase
    {
        protected ClayObjectBase _newClayObject;
        protected int _outClayObject;
         
        public ComponentClayEditionBase(string name, string nickname, string description)
            : base(name, nickname, description, Localize.sEdition)
        { }

        #region Override Methods
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            _outClayObject = pManager.AddParameter(new ParameterClayObject());
        }

        protected override void SetOutputParameters(IGH_DataAccess DA)
        {
            DA.SetData(_outClayObject, _newClayObject);
        }
        #endregion
    }
}
