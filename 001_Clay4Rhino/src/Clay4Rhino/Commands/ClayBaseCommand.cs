/*
 * Base for commands that edit clay objects through a view model of type T, with input coming from
 * both the Rhino command line and a WPF panel. RunCommand checks the license and the selection
 * callback state, subscribes OnEndCommand to view-mode changes, records the run mode and, when
 * ShowPanel is true, opens the panel unless it is already visible. Panel buttons post the OK,
 * CANCEL or HELP strings as custom messages. ProcessCustomMessage turns these into GetResult
 * values, and GetCommandResult maps those to a command Result. Dispose removes the subscription,
 * disposes the view model, hides the panel in interactive mode and redraws.
 */
using System;
using Clay4Rhino.App;
using Clay4Rhino.UI;
using Gumballs;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System.Windows;
using AccountManager;
using platform;
using RhinoWindows.Input;
using IXVANOR;
using IXVANOR.UI;
using Image = System.Drawing.Image;

namespace Clay4Rhino.Commands
{
    public abstract class ClayBaseCommand<T> : Command, IMandatoryEdit where T : ClayBaseViewModel
    {
        /// <summary>
        /// Getter built by InitCommandLine; ProcessCustomMessage reads its custom message, so
        /// InitCommandLine must run before that call.
        /// </summary>
        protected GetOption _commandLine;
        /// <summary>
        /// Set in RunCommand and read by Dispose to decide whether the panel must be hidden.
        /// </summary>
        protected RunMode _mode;

        #region GetOption

        /// <summary>
        /// Strings shared with ClayBaseViewModel, whose OK, CANCEL and HELP commands post these
        /// exact values; ProcessCustomMessage compares against them with ordinal string equality.
        /// </summary>
        public const string CANCEL = "CANCEL";
        public const string HELP = "HELP";
        public const string OK = "OK";

        #endregion

        /// <summary>
        /// GetCommandResult reads ClayObjects from this model, so it must be assigned before that
        /// method runs; Dispose disposes it.
        /// </summary>
        protected T _viewModel;

        #region Public properties

        public override string EnglishName => Localization.Common._ClayBaseCommad;

        /// <summary>
        /// When true, RunCommand fails instead of switching on an inactive SelectionCallback.
        /// </summary>
        public virtual bool MandatoryEdit => false;

        public virtual Guid PanelId => UI.RhinoPanels.ClayControlWpf.Id;

        public virtual bool ShowPanel => false;

        #endregion

        #region IDispose

        /// <summary>
        /// Unsubscribes before disposing the view model, so a later view-mode change cannot reach
        /// OnEndCommand for a disposed model. RunCommand also calls this on its early failure
        /// paths.
        /// </summary>
        public virtual void Dispose()
        {
            ClaySetViewMode.Instance.ViewModeChanged -= OnEndCommand;
            _viewModel?.Dispose();
            if (_mode == RunMode.Interactive)
            {
                UI.RhinoPanels.ClayControlWpf.HideHmi();
            }

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        bool IMandatoryEdit.GetMandatoryEdit()
        {
            return MandatoryEdit;
        }

        #endregion

        internal Result RunFromHost(RhinoDoc doc, RunMode mode)
        {
            return RunCommand(doc, mode);
        }

        /// <summary>
        ///     Get result from keyboard command
        /// </summary>
        /// <param name="getResult"></param>
        /// <returns></returns>
        protected virtual Result GetCommandResult(GetResult getResult)
        {
            // Trace: Nothing (Enter or the panel's OK) with a non-null object list gives Success,
            // and with a null list gives Failure; Cancel gives Cancel; any other result, e.g.
            // Option, gives Nothing.
            if (getResult == GetResult.Nothing)
            {
                if (_viewModel.ClayObjects != null)
                {
                    return Result.Success;
                }
            }

            if (getResult == GetResult.Nothing && _viewModel.ClayObjects == null)
            {
                return Result.Failure;
            }

            if (getResult == GetResult.Cancel)
            {
                return Result.Cancel;
            }

            return Result.Nothing;
        }

        /// <summary>
        /// Init command line
        /// </summary>
        /// <param name="prompt"></param>
        protected void InitCommandLine(string prompt)
        {
            // Each call replaces the previous getter. Custom messages let the panel buttons reach
            // the prompt, AcceptNothing makes Enter count as accept, and transparent commands let
            // view commands run while the prompt waits.
            _commandLine = new GetOption();
            _commandLine.SetCommandPrompt(prompt);
            _commandLine.AcceptCustomMessage(true);
            _commandLine.AcceptNothing(true);
            _commandLine.EnableTransparentCommands(true);
        }

        /// <summary>
        /// Runs on ViewModeChanged: the preview objects are rebuilt with the new dominant
        /// visualization, their attributes are kept, and the views are redrawn.
        /// </summary>
        protected virtual void OnEndCommand(object sender, EventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.RestoreAttributes();
                RhinoDoc.ActiveDoc.Views.Redraw();
            }
        }

        protected override void OnHelp()
        {
            DocumentTools.OpenUrl(EnglishName);
        }

        protected virtual void PopulateCommandLine()
        {
        }

        /// <summary>
        /// OK maps to Nothing (accept), CANCEL to Cancel, and HELP opens help and gives NoResult.
        /// Any other string keeps CustomMessage and repopulates the options. The cast throws if the
        /// message is a non-string object.
        /// </summary>
        protected Rhino.Input.GetResult ProcessCustomMessage()
        {
            GetResult result = GetResult.CustomMessage;

            var customMessage = (string)_commandLine.CustomMessage();
            if (customMessage == OK)
            {
                result = GetResult.Nothing;
            }
            else if (customMessage == CANCEL)
            {
                result = GetResult.Cancel;
            }
            else if (customMessage == HELP)
            {
                result = GetResult.NoResult;
                OnHelp();
            }
            else
            {
                PopulateCommandLine();
            }

            RhinoDoc.ActiveDoc.Views.Redraw();
            return result;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // A failed license check shows a modal dialog, disposes and fails the command before
            // anything is subscribed.
            if (!SelectionCallback.Instance.PickSettings.CheckLicenseString())
            {
                var licenseProblemControl =
                    new LicenseProblemControl(ImageResources.Clayoo_Logo,
                        Localization.Localize.sThere_is_a_license_problem,
                        Localization.Localize.sContact,
                        "SUPPORT@VENDOR.EXAMPLE");
                var dlgResult = licenseProblemControl.ShowDialog(RhinoApp.MainApplicationWindow);
                Dispose();
                return Result.Failure;
            }

            // For ordinary commands an inactive selection callback is switched on; mandatory-edit
            // commands fail instead.
            if(!SelectionCallback.Instance.IsActive)
            {
                if(MandatoryEdit)
                {
                    Dispose();
                    return Result.Failure;
                }
                else
                {
                    SelectionCallback.Instance.IsActive = true;
                }
            }

            // Subscribed only after the early failure paths; Dispose removes it.
            ClaySetViewMode.Instance.ViewModeChanged += OnEndCommand;
            _mode = mode;
            var panel = UI.RhinoPanels.PanelLocator.GetPanelFromId<UI.RhinoPanels.ClayControlWpf>(doc, PanelId);

            // Commands without a panel stop here, after subscribing and recording the mode.
            if (!ShowPanel)
            {
                return Result.Success;
            }

            // if panel is already open just return
            if (panel != null)
            {
                if (Panels.IsPanelVisible(PanelId) && panel.Visible)
                {
                    return Result.Success;
                }
            }

            var id = new Guid("3610BF83-047D-4F7F-93FD-163EA305B493");

            // Under the WPF UI the panel opens directly; otherwise it opens as a sibling of the
            // panel with the fixed id.
            if (UiSettings.Current.IsWpf())
                Panels.OpenPanel(PanelId);
            else
            {
                var panelOpened = Panels.OpenPanelAsSibling(PanelId, id);
            }

            return Result.Success;
        }

        /// <summary>
        /// Make group name as command line friendly string
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected string ToCommandLineName(string input)
        {
            // Only spaces are removed, so "Soft Edges" becomes "SoftEdges"; other characters stay,
            // and a null input throws.
            return input.Replace(" ", "");
        }
    }
}
