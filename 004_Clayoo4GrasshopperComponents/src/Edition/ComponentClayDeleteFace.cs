/*
 * Deletes the listed faces from a clay object. All input handling and the deletion itself come
 * from ComponentClayDeleteBase. This class fixes DeleteType.Faces and supplies the face-indices
 * labels, the component identifier and the icon.
 */
#region Using directives
using System;

using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;

using Rhino.Geometry;

using Clay4Rhino.DocObjects;

using ClayKernel.Geometry;
using ClayKernel.Operations;

using Clayoo4Grasshopper.Data;
using Clayoo4Grasshopper.Parameters;
#endregion

namespace Clayoo4Grasshopper.Components.Edition
{
    public class ComponentClayDeleteFace : ComponentClayDeleteBase
    {
        #region Constructors
        /// <summary>
        /// Passing DeleteType.Faces here decides what the inherited ComputeInstance removes, so the
        /// indices input is read as face indices.
        /// </summary>
        public ComponentClayDeleteFace() : base(DeleteType.Faces, LocalizationGlobal.Localization.Localize.sClay_Delete_Faces, LocalizationGlobal.Localization.Localize._ClayDeleteFaces, LocalizationGlobal.Localization.Localize.sDescription_Component_Delete_Faces)
        {

        }
        #endregion

        #region Public ClayooBaseComponent inherited
        #region Properties
        public override Guid ComponentGuid
        {
            // A fixed identifier; changing it would stop saved Grasshopper definitions from
            // recognising this component.
            get { return new Guid("1ddb4166-a16c-4ec2-a979-31bb91262b25"); }
        }

        protected override Bitmap Icon => Properties.Resources.CLAYOO_GH_Delete_face;
        #endregion
        #endregion
        // ---------------------------------------------------------------------------|

        #region Methods implement
        protected override string DescripionsIndicesToShow() { return LocalizationGlobal.Localization.Localize.sDescription_Parameter_Faces_Indices; }

        protected override string InitialsIndicesToShow() { return LocalizationGlobal.Localization.Localize.nFaces_Indices; }

        /// <summary>
        /// This name also appears in the error raised when the indices list is empty.
        /// </summary>
        protected override string NameIndicesToShow() { return LocalizationGlobal.Localization.Localize.sFaces_Indices; }
        #endregion
    }
}
