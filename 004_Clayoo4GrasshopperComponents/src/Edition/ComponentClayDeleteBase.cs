/*
 * Common machinery for components that delete parts of a clay object by index. A concrete subclass
 * fixes the DeleteType through the constructor and supplies the name, nickname and description of
 * the indices input through the three abstract methods. Each solve reads one clay object and an
 * integer list, and it rejects a missing object or an empty list. It then runs ClayDelete_OLD with
 * the stored type; when no exception is reported, it wraps the first resulting clay, with the
 * original layer and material, into _newClayObject.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;

using Rhino.Geometry;

using Clay4Rhino.DocObjects;

using ClayKernel.Geometry;
using ClayKernel.Operations;
using Clayoo4Grasshopper.Parameters;
#endregion

using static Clayoo4Grasshopper.Components.Edition.ComponentClayDeleteFace_OLD;

namespace Clayoo4Grasshopper.Components.Edition
{
    public abstract class ComponentClayDeleteBase : ComponentClayEditionBase
    {
        #region Members
        private Clay4Rhino.DocObjects.ClayObjectBase _clayObject;

        /// <summary>
        /// Set once by the constructor and passed unchanged to every deletion.
        /// </summary>
        private DeleteType _deleteType;

        private int _clayObjectParam;

        private int _indicesParam;

        private List<int> _indices;
        #endregion
        // ---------------------------------------------------------------------------|

        #region Abstract methods
        #region Methods
        protected abstract string DescripionsIndicesToShow();

        protected abstract string InitialsIndicesToShow();

        protected abstract string NameIndicesToShow();
        #endregion
        #endregion
        // ---------------------------------------------------------------------------|

        #region Constructors
        public ComponentClayDeleteBase(DeleteType deleteType, string name, string nickName, string description) : base(name, nickName, description)
        {
            _deleteType = deleteType;
        }
        #endregion
        // ---------------------------------------------------------------------------|

        #region Public ClayooBaseComponent inherited
        #region Properties
        public override Guid ComponentGuid
        {
            // Concrete subclasses override this with their own identifier, as
            // ComponentClayDeleteFace does.
            get { return Guid.Empty; }
        }
        #endregion

        #region Methods
        protected override bool CheckInputParameters()
        {
            #region Check __ClayObject
            if (_clayObject == null)
            {
                AddParameterError(LocalizationGlobal.Localization.Localize.sClay_Object);
                return false;
            }
            #endregion
            #region Check __Indices
            if (!_indices.Any())
            {
                // The error names the indices input by the subclass's own label, so the message
                // matches the label shown on that input.
                AddParameterError(NameIndicesToShow());
                return false;
            }
            #endregion

            return true;
        }

        protected override bool ComputeInstance()
        {
            #region Delete
            ClayOperation_OLD deletion = ClayHistoryTools_OLD.ClayDelete_OLD(_clayObject.GetClay(), _indices, _deleteType);
            if (deletion.ExceptionOccurred)
            {
                // Only the component's name is reported, not detail from the failed operation.
                this.AddComputeError(Name);
                return false;
            }

            // Only the first clay of the operation's result array becomes the output.
            Clay resultClay = deletion.NewClayArray[0];
            _newClayObject = ClayObjectFactory.CreateClayObject(resultClay, _clayObject.LayerIndex, _clayObject.Material);
            #endregion
            return true;
        }

        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            #region Get Data
            if (!DA.GetData(_clayObjectParam, ref _clayObject))
            {
                return false;
            }
            #endregion
            #region Get DataList
            // GetDataList fills the list passed in, so _indices must already exist;
            // InitializeInputParameters supplies a fresh empty list before each read.
            if (!DA.GetDataList(_indicesParam, _indices))
            {
                return false;
            }
            #endregion

            return true;
        }

        protected override void InitializeInputParameters()
        {
            _clayObject = null;
            _indices = new List<int>();
        }



        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            #region Add ClayObjectData
            ParameterClayObject clayObjectData = new ParameterClayObject();

            _clayObjectParam = pManager.AddParameter(clayObjectData);
            #endregion
            #region Add IntDataList
            // List access delivers all indices together, matching the single ClayDelete_OLD call
            // made per solve.
            _indicesParam = pManager.AddIntegerParameter(NameIndicesToShow(), InitialsIndicesToShow(), DescripionsIndicesToShow(), GH_ParamAccess.list);
            #endregion
        }
        #endregion
        #endregion
    }
}
