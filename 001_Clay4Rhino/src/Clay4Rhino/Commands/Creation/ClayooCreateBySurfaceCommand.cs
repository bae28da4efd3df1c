/*
 * Builds a clay object from picked breps through an interactive loop in which a WPF panel and
 * command-line options edit the same parameters. RunCommand gathers the breps, wraps them in
 * persistent CreateBySurfaceParameters and a fresh view model, and mirrors those parameters into
 * three command-line options. Command-line edits are pushed into the view model. Panel edits reach
 * OptionsChanged, which copies them back to the options and posts a custom message that wakes the
 * pending Get. Pressing Enter adds the first computed clay object and can delete the inputs;
 * cancelling adds nothing and shows the inputs again.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using HotKeysDefinition;

using Rhino;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Geometry;

using ClayKernel;
using ClayKernel.Parameters;

using Clay4Rhino.App;
using Clay4Rhino.Commands;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;

using Gumballs;

using LocalizationGlobal;

namespace Clay4Rhino.Commands.Creation
{
    [Guid("ef413b0c-9eff-4e78-88a7-17f6b8da167a")]
    [HotKeysDefinition.HotKeysDefinition(
        "8FE0570F-AEB1-4C92-8BB0-C7A5BE995AF1",
        DefaultModes.All,        
        UiCategory.Toolbar,
        13,
        typeof(ClayooCreateBySurfaceCommand),
        "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None
        )]
    public sealed class ClayooCreateBySurfaceCommand : ClayBaseCommand<CreateBySurfaceViewModel>
    {
        static ClayooCreateBySurfaceCommand _instance;
        /// <summary>
        /// Command-line options that mirror the two division counts and the delete-input flag; they
        /// are rebuilt from the parameters on every run.
        /// </summary>
        OptionToggle _deleteObj = null;
        OptionInteger _divOptionX = null;
        OptionInteger _divOptionY = null;
        /// <summary>
        /// Kept across runs of this command instance, so the division counts and delete setting
        /// chosen last time are reused with the newly picked breps.
        /// </summary>
        CreateBySurfaceParameters _parameters = null;

        public ClayooCreateBySurfaceCommand()
        {
            _instance = this;
        }

        public static ClayooCreateBySurfaceCommand Instance { get { return _instance; } }

        public override string EnglishName { get { return Localization.Common._ClayConvertSurface; } }

        public override string LocalName { get { return Localization.Localize._ClayConvertSurface; } }

        public override bool ShowPanel { get { return true; } }

        public static void Hotkey()
        {
            RunScriptHelper.Run("! _" + Localization.Common._ClayConvertSurface, true);
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_CREATE_CREATE_BY_SURFACES;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cConvertSurface;
        }

        #region command line

        protected override void PopulateCommandLine()
        {
            // The options are cleared first so that populating the command line again does not add
            // them twice.
            _commandLine.ClearCommandOptions();

            int divIndexX = _commandLine.AddOptionInteger(Localization.Localize.sSegments, ref _divOptionX);
            int divIndexY = _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments_Along), ref _divOptionY);
            int deletePanelIndex = _commandLine.AddOptionToggle(ToCommandLineName(Localization.Localize.sDelete_Input), ref _deleteObj);
        }

        void SetupCommandLineParameters(CreateBySurfaceParameters parameters)
        {
            // Both division options have a lower limit of 2, and the toggle shows No when off and
            // Yes when on.
            _divOptionX = new OptionInteger(parameters.DivisionsX, true, 2);
            _divOptionY = new OptionInteger(parameters.DivisionsY, true, 2);
            _deleteObj = new OptionToggle(parameters.DeleteInput, Localization.Localize.sNo, Localization.Localize.sYes);
        }
        #endregion

        void OptionsChanged(object sender, PropertyChangedEventArgs e)
        {
            // FalseEvent is set while the command loop writes division values into the view model,
            // so those writes are not echoed back here.
            if (_viewModel == null || _viewModel.FalseEvent)
                return;
            
            var parameters = _viewModel.Parameters;

            _divOptionX.CurrentValue = parameters.DivisionsX;
            _divOptionY.CurrentValue = parameters.DivisionsY;
            _deleteObj.CurrentValue = parameters.DeleteInput;

            // Posting the property name as a custom message makes the waiting Get return
            // CustomMessage, and the loop then handles it.
            GetBaseClass.PostCustomMessage(e.PropertyName);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Result res = base.RunCommand(doc, mode);
            if (res != Result.Success)
                return Result.Failure;

            ObjRef[] breps = null;
            Result resultMesh = RhinoGet.GetMultipleObjects(Localization.Localize.sSelect_Surfaces, false, ObjectType.Brep, out breps);

            if (breps == null)
            {
                base.Dispose();
                return Result.Failure;
            }

            if (_parameters == null)
            {
                _parameters = new CreateBySurfaceParameters(breps);
            }
            else
            {
                _parameters.SetBreps(breps);
            }

            // A new view model is built on each run around the shared parameters object.
            _viewModel = new CreateBySurfaceViewModel(ref _parameters);

            InitCommandLine(HotkeyTitle(Guid.Empty));
            SetupCommandLineParameters(_parameters);
            PopulateCommandLine();

            // Only interactive runs open the panel; scripted runs are driven by the command-line
            // options alone.
            if (mode == RunMode.Interactive)
                ClayControlWpf.ShowHmi(new CreateBySurfaceView(_viewModel), HotkeyTitle(Guid.Empty), ImageResources.ICO_CLAYOO_CREATE_CREATE_BY_SURFACES);
            _viewModel.FalseEvent = false;
            // The handler is attached after FalseEvent is cleared, so panel edits made from now on
            // reach OptionsChanged.
            _viewModel.PropertyChanged += OptionsChanged;

            // When delete-input is already on, the inputs are hidden at once to preview their
            // removal; they are deleted only when the result is committed.
            if (_viewModel.DeleteInput)
            {
                foreach (var ob in _viewModel.Parameters.BrepsRefs)
                    RhinoDoc.ActiveDoc.Objects.Hide(ob, true);
            }
                
            RhinoDoc.ActiveDoc.Views.Redraw();
            GetResult getResult = GetResult.NoResult;
            // The loop ends on Cancel (Escape) or Nothing (Enter); every other result, including
            // option clicks and posted messages, prompts again.
            while (getResult != GetResult.Cancel && getResult != GetResult.Nothing)
            {
                // call Get and prompt user for input
                getResult = _commandLine.Get();

                if (getResult == GetResult.Option)
                {
                    // DivX and DivY are written with FalseEvent set so that OptionsChanged ignores
                    // them, while DeleteInput is written after the flag is cleared and so is not
                    // suppressed.
                    _viewModel.FalseEvent = true;

                    _viewModel.DivX = _divOptionX.CurrentValue;
                    _viewModel.DivY = _divOptionY.CurrentValue;

                    _viewModel.FalseEvent = false;

                    _viewModel.DeleteInput = _deleteObj.CurrentValue;
                }
                else if (getResult == GetResult.CustomMessage)
                {
                    // ProcessCustomMessage can replace getResult, so a posted message can also end
                    // the loop.
                    getResult = ProcessCustomMessage();
                    // Only the message equal to "Delete input" changes visibility: the inputs are
                    // hidden when the flag is on and shown again when it is off.
                    if ((string)_commandLine.CustomMessage() == "Delete input")
                    {
                        if (_viewModel.DeleteInput)
                            foreach (var ob in _viewModel.Parameters.BrepsRefs)
                                RhinoDoc.ActiveDoc.Objects.Hide(ob, true);
                        else
                            foreach (var ob in _viewModel.Parameters.BrepsRefs)
                                RhinoDoc.ActiveDoc.Objects.Show(ob, true);
                    }
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
            }

            //Show all in case Input is hidden and not deleted
            foreach (var ob in _viewModel.Parameters.BrepsRefs)
                RhinoDoc.ActiveDoc.Objects.Show(ob, true);


            // Only a Nothing result commits, and nothing is added when ClayObjects is null.
            if (getResult == GetResult.Nothing)
            {
                if (_viewModel?.ClayObjects != null)
                {
                    // The inputs are deleted only if DeleteInput is on at the moment of commit.
                    if (_viewModel.DeleteInput)
                    {
                        foreach (var ob in _viewModel.Parameters.BrepsRefs)
                            RhinoDoc.ActiveDoc.Objects.Delete(ob, true);
                    }

                    // Only the first clay object is added to the document, cast to a custom mesh
                    // object.
                    RhinoDoc.ActiveDoc.Objects.AddRhinoObject((Rhino.DocObjects.Custom.CustomMeshObject)_viewModel.ClayObjects[0]);
                }
            }
            base.Dispose();
            // The final Get result is turned into the command's Result by the base class.
            return GetCommandResult(getResult);
        }
    }
}
