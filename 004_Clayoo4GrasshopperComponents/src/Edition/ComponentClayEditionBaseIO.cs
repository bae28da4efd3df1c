/*
 * Base for Clay edition components that take a clay object as their first input and output a list
 * of indices on top of the outputs registered by ComponentClayEditionBase. Subclasses read inputs
 * through their own overrides and fill _newIndices while computing. SetOutputParameters then
 * writes the base outputs first and the index list after them.
 */
using Clay4Rhino.DocObjects;
using Grasshopper.Kernel;
using LocalizationGlobal.Localization;
using System.Collections.Generic;

namespace Clayoo4Grasshopper.Components.Edition
{
    public abstract class ComponentClayEditionBaseIO : ComponentClayEditionBase
    {
        /// <summary>
        /// Input slot of the clay object. It is an index, not the object; derived classes reach it
        /// as base._inClayObject.
        /// </summary>
        protected int _inClayObject;
        protected List<int> _newIndices;
        protected int _outIndices;
        public ComponentClayEditionBaseIO(string name, string nickName, string description)
            : base(name, nickName, description)
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Does not call the base registration, so this clay object input is always the first
            // input slot.
            _inClayObject = pManager.AddParameter(new Parameters.ParameterClayObject());
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            base.RegisterOutputParams(pManager);

            _outIndices = pManager.AddIntegerParameter(
                Localize.sNew_Indices,
                Localize.nNew_Indices,
                Localize.sDescription_Parameter_New_Indices,
                GH_ParamAccess.list);
        }

        protected override void SetOutputParameters(IGH_DataAccess DA)
        {
            base.SetOutputParameters(DA);
            // Publishes whatever the subclass assigned to _newIndices during the solve.
            DA.SetDataList(_outIndices, _newIndices);
        }
    }
}
