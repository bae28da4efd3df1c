/*
 * Shared base for decompose components: it registers one clay object input, reads it into
 * _inputClayObject, and refuses to compute when no object is present. Derived components such as
 * ComponentClayExplode add only their outputs and ComputeInstance, and they work from the
 * protected _inputClayObject.
 */
#region Using directives


using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

using Rhino.Geometry;

using Clay4Rhino.DocObjects;
using ClayKernel.Geometry;
using ClayKernel.Operations;

using Clayoo4Grasshopper.Parameters;
#endregion

namespace Clayoo4Grasshopper.Components.Decompose
{
    public class ComponentDecomposeBase : ComponentBase
    {
        #region Members
        /// <summary>
        /// Input slot index set by RegisterInputParams and read back by GetInputParameters.
        /// </summary>
        protected int _inClayObject;

        protected ClayObjectBase _inputClayObject;
        #endregion
        // ---------------------------------------------------------------------------|

        #region Constructors
        public ComponentDecomposeBase(string name, string nickName, string description) : base(name, nickName, description, LocalizationGlobal.Localization.Localize.sDecompose)
        {
            ;
        }
        #endregion
        // ---------------------------------------------------------------------------|

        #region Public ClayooBaseComponent inherited
        #region Methods
        protected override bool CheckInputParameters()
        {
            #region Check clayObject
            if (_inputClayObject == null)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sClay_Object);
                return false;
            }
            #endregion


            return true;
        }

        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            #region Get ClayObject
            if (!DA.GetData(_inClayObject, ref _inputClayObject))
            {
                return false;
            }
            #endregion

            return true;
        }

        protected override void InitializeInputParameters()
        {
            // Clearing the field means an object from an earlier solve cannot satisfy the null
            // check in CheckInputParameters when no new object is assigned.
            _inputClayObject = null;
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The single-argument AddParameter takes the name, nickname and description from the
            // ParameterClayObject itself.
            _inClayObject = pManager.AddParameter(new ParameterClayObject());
        }
        #endregion
        #endregion
    }
}
