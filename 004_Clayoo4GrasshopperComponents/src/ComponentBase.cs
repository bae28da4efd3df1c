/*
 * Gives the plugin's components a shared solve pipeline, common limits and error reporting.
 * SolveInstance runs template methods in a fixed order: license check, reset of input fields,
 * reading inputs, validating them, computing, then writing outputs. Any step that returns false
 * ends the solve with no outputs set. Subclasses must override every template method and both
 * parameter registrations, because the base versions throw NotImplementedException. Each component
 * is placed in the plugin's category, under the subcategory it passes in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Clayoo4Grasshopper.Parameters;
using Clayoo4Grasshopper.Data;
using Clay4Rhino.DocObjects;
using ClayKernel.Geometry;



namespace Clayoo4Grasshopper.Components
{
    public class ComponentBase : GH_Component
    {
        #region overrides
        /// <summary>
        /// Subclasses override ComponentGuid and Icon with their own id and image; the base gives
        /// an empty Guid and no icon.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return Guid.Empty; }
        }
        protected override Bitmap Icon
        {
            get { return null; }
        }

        #endregion





        #region members

        protected const int MINIMUM_SEGMENTS_AROUND = 3;

        protected const int MINIMUM_CAP = 0;
        protected const int MAXIMUM_CAP = 2;

        /// <summary>
        /// Inclusive smooth-level bounds: 1 through 4 pass, while 0 or 5 is rejected, as
        /// ComponentClaySmooth checks.
        /// </summary>
        protected const int MINIMUM_SMOOTH_LEVEL = 1;
        protected const int MAXIMUM_SMOOTH_LEVEL = 4;

        #endregion





        #region constructor
        public ComponentBase(string name, string nickName, string description, string subCategory)
            : base(name, nickName, description, LocalizationGlobal.Localization.Common.sClayoo, subCategory)
        {
        }
        #endregion

        /// <summary>
        /// Adds an error balloon that starts with the component name and ends with a localized
        /// suffix.
        /// </summary>
        protected void AddComputeError(string componentName)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, componentName + " " + LocalizationGlobal.Localization.Localize.sError_computing);
        }
        /// <summary>
        /// Adds the parameter name plus an invalid-input suffix; validation steps call this before
        /// they return false, so the user can see why the solve stopped.
        /// </summary>
        protected void AddParameterError(string parameter)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, parameter + " " + LocalizationGlobal.Localization.Localize.sInput_is_invalid);
        }
        protected virtual bool CheckInputParameters()
        {
            throw new NotImplementedException(Clay.T("CheckInputParameters -> not implemented.", "CheckInputParameters -> not implemented."));
        }
        /// <summary>
        /// Returns false in three ways. An invalid license shows a modal message box, a
        /// MethodAccessException from the check shows a different one, and any other exception
        /// fails with no message. Because SolveInstance calls this first, the box can appear on
        /// every solve for as long as the license stays invalid.
        /// </summary>
        protected bool CheckLicense()
        {
            try
            {
                if (!Clayoo.Definition.ClayObjectProperties.LicenseProperties.CheckLicense())
                {
                    // 라이선스 활성화가 필요합니다
                    DialogResult licenseResult = System.Windows.Forms.MessageBox.Show(LocalizationGlobal.Localization.Localize.sYour_Clayoo_license_is_not_valid_activate_it, LocalizationGlobal.Localization.Common.sGH_Plugin_Name, MessageBoxButtons.OK);
                    return false;
                }

                return true;
            }
            catch (MethodAccessException)
            {       
                DialogResult licenseResult = System.Windows.Forms.MessageBox.Show(LocalizationGlobal.Localization.Localize.sPlease_activate_clayoo_to_use, LocalizationGlobal.Localization.Common.sGH_Plugin_Name, MessageBoxButtons.OK);
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        protected virtual bool ComputeInstance()
        {
            throw new NotImplementedException(Clay.T("ComputeTopology -> not implemented.", "ComputeTopology -> not implemented."));
        }
        protected virtual bool GetInputParameters(IGH_DataAccess DA)
        {
            throw new NotImplementedException(Clay.T("GetInputParameters -> not implemented.", "GetInputParameters -> not implemented."));
        }
        protected virtual void InitializeInputParameters()
        {
            throw new NotImplementedException(Clay.T("InitializeInputParameters -> not implemented.", "InitializeInputParameters -> not implemented."));
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            throw new NotImplementedException();
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            throw new NotImplementedException();
        }
        protected virtual void SetOutputParameters(IGH_DataAccess DA)
        {
            throw new NotImplementedException(Clay.T("SetOutputParameters -> not implemented.", "SetOutputParameters -> not implemented."));
        }
        /// <summary>
        /// SolveInstance adds no message of its own when a step fails; it only leaves the outputs
        /// unset, so each failing step must report its own error.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!CheckLicense())
            {
                return;
            }

            // Runs before reading so that fields from the previous solve cannot carry over.
            // Subclasses reset them to values their checks reject, such as -1 for the smooth
            // level.
            InitializeInputParameters();
            if (!GetInputParameters(DA))
            {
                return;
            }
            if (!CheckInputParameters())
            {
                return;
            }
            if (!ComputeInstance())
            {
                return;
            }


            SetOutputParameters(DA);
        }
    }
}
