/*
 * Runs an interactive ring-creation command that keeps three copies of the ring's parameters in
 * step: Rhino command-line options, a RingViewModel shown in a WPF panel, and three 2D profile
 * gumballs for the top, middle and bottom profiles. RunCommand builds the options once, pushes
 * them into the view model, then loops on the command line. Panel edits flow back into the options
 * through a PropertyChanged handler that posts a custom message, and gumball drags write into the
 * view model. The view model's FalseEvent flag makes that handler ignore changes while the command
 * itself is writing values. Pressing Enter adds the first computed clay object to the document,
 * and once the loop ends the gumballs are removed and the command line is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Clay4Rhino.App;
using Clay4Rhino.Gumballs;
using Clay4Rhino.UI.RhinoPanels;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Clay4Rhino.Commands.Creation
{
    /// <summary>
    /// Registers the command for hotkeys under the Create category; the nameof arguments point at
    /// the static Hotkey, HotkeyIcon and HotkeyTitle members below, which supply the action, icon
    /// and title.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition("2688DAEF-1690-425B-A2DF-16C135FD0614"
        , DefaultModes.Command, UiCategory.Create, 9
        , typeof(ClayooRingCommand), nameof(Hotkey), nameof(HotkeyIcon)
        , nameof(HotkeyTitle))]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Styles d'affectation de noms", Justification = "<En attente>")]
    [Guid("6189e530-5475-4ea4-ac69-cbd1c061aded")]

    public sealed class ClayooRingCommand : ClayBaseCommand<RingViewModel>
    {
        /// <summary>
        /// Selects which group of options PopulateCommandLine lists after the Edition option; the
        /// field defaults to Size, so a fresh instance shows only the diameter.
        /// </summary>
        public enum RingEdition
        {
            Size
            , ProfileSize
            , Subdivisions
        }

        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command
        /// object.
        /// </summary>
        private static ClayooRingCommand _instance;
        /// <summary>
        /// Factor between a gumball's X and the width stored in the view model: a gumball X of 2.0
        /// becomes a width of 4.0.
        /// </summary>
        private const double _REALLY_HIGH_DENSITY = 2.0;

        /// <summary>
        /// Option fields are created once by InitializeAllOptions and kept on the command object
        /// across runs, so values left by one run are the starting values of the next.
        /// </summary>
        private OptionDouble _botRing;
        private OptionDouble _botThickRing;
        private OptionDouble _diameterRing;
        private OptionInteger _divAlongRing;
        private OptionInteger _divExtRing;
        private OptionInteger _divLeftRing;
        private OptionInteger _divIntRing;
        private OptionInteger _divRightRing;

        private RingEdition _edition;

        /// <summary>
        /// Profile gumballs exist only in interactive runs, between InitGumballs and RemoveGumball;
        /// while they are null, UpdateGumballUsingRingOptions does nothing.
        /// </summary>
        private GumballProfile2D _gumBot;
        private GumballProfile2D _gumMid;
        private GumballProfile2D _gumTop;

        private OptionDouble _midRing;
        private OptionDouble _midThickRing;
        private OptionDouble _topRing;
        private OptionDouble _topThickRing;

        public ClayooRingCommand() => _instance = this;

        public static ClayooRingCommand Instance => _instance;

        public override string EnglishName => Localization.Common._ClayRing;

        public override string LocalName => Localization.Localize._ClayRing;

        public override bool ShowPanel => true;

        /// <summary>
        /// Starts the command from a hotkey by scripting its English name; the leading "!" is
        /// Rhino's macro prefix that cancels any running command first.
        /// </summary>
        public static void Hotkey() {
            App.RunScriptHelper.Run("!" + Localization.Common._ClayRing, true);
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid) => ImageResources.ICO_CLAYOO_CREATE_RING;

        public static string HotkeyTitle(Guid guid) => Localization.Localize.cRing;

        /// <summary>
        /// Rebuilds the option list from scratch for the current edition. Edition is always added
        /// first, which is why RunCommand treats option index 1 as the edition switch. Ends by
        /// refreshing the gumballs from the view model's Parameters.
        /// </summary>
        protected override void PopulateCommandLine()
        {
            _commandLine.ClearCommandOptions();
            _commandLine.AddOptionEnumList<RingEdition>("Edition", _edition);

            switch (_edition)
            {
                case RingEdition.Size:
                    _commandLine.AddOptionDouble(Localization.Localize.sDiameter, ref _diameterRing);
                    break;
                case RingEdition.Subdivisions:
                    _commandLine.AddOptionInteger(Localization.Localize.sSegments, ref _divAlongRing);
                    _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sOuter_Segments), ref _divExtRing);
                    _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sInner_Segments), ref _divIntRing);
                    _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sLeft_Segments), ref _divLeftRing);
                    _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sRight_Segments), ref _divRightRing);
                    break;
                case RingEdition.ProfileSize:
                    _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sTop_Width), ref _topRing);
                    _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sTop_Height), ref _topThickRing);
                    _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sMiddle_Width), ref _midRing);
                    _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sMiddle_Height), ref _midThickRing);
                    _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sBottom_Width), ref _botRing);
                    _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sBottom_Height), ref _botThickRing);
                    break;
                // Only reached for an enum value outside the three declared editions.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            UpdateGumballUsingRingOptions();
        }

        /// <summary>
        /// The order of setup matters: options must exist before PopulateCommandLine references
        /// them, and the view model must exist before the handler is attached and
        /// SetOptionsAccordingToCurrentParameter writes into it.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Any non-success from the base setup ends the command as a failure before the options
            // or the panel are created.
            if (base.RunCommand(doc, mode) != Result.Success) return Result.Failure;

            // Init the command line and options
            InitCommandLine(Localization.Localize._ClayRing);

            // Here all global variables are initialized.
            InitializeAllOptions();
            // Runs before _viewModel is replaced below; the gumballs are still null at this point,
            // so its gumball refresh does nothing here.
            PopulateCommandLine();

            // Here the viewModel is created
            _viewModel = new RingViewModel();

            // The panel and gumballs are only created for interactive runs; scripted runs drive
            // the same loop through the command line alone.
            if (mode == RunMode.Interactive)
            {
                // Here the panel can be created
                ClayControlWpf.ShowHmi(new RingView(_viewModel), Localization.Localize._ClayRing, ImageResources.ICO_CLAYOO_CREATE_RING);

                // Init all gumballs
                InitGumballs();
            }

            // Copies panel edits back into the command-line options and posts the changed property
            // name as a custom message, which makes the pending _commandLine.Get return
            // CustomMessage so the loop calls ProcessCustomMessage. Events raised while FalseEvent
            // is true are ignored.
            _viewModel.FalseEvent = false;
            _viewModel.PropertyChanged += (sender, e) =>
            {
                if (_viewModel.FalseEvent) return;

                // The flag is held true while copying, so any change raised in the meantime is
                // dropped instead of re-entering this handler.
                _viewModel.FalseEvent = true;

                _topRing.CurrentValue = _viewModel.TopX;
                _topThickRing.CurrentValue = _viewModel.TopY;
                _midRing.CurrentValue = _viewModel.MidX;
                _midThickRing.CurrentValue = _viewModel.MidY;
                _botRing.CurrentValue = _viewModel.BotX;
                _botThickRing.CurrentValue = _viewModel.BotY;
                _divAlongRing.CurrentValue = _viewModel.DivAlong;
                _divRightRing.CurrentValue = _viewModel.DivRight;
                _divLeftRing.CurrentValue = _viewModel.DivLeft;
                _divIntRing.CurrentValue = _viewModel.DivInner;
                _divExtRing.CurrentValue = _viewModel.DivOuter;

                // Cleared before the diameter is copied and the message is posted, leaving the
                // flag false for the next edit.
                _viewModel.FalseEvent = false;

                _diameterRing.CurrentValue = _viewModel.Diameter;
                GetBaseClass.PostCustomMessage(e.PropertyName);
            };

            // Here the option values are pushed into the view model
            SetOptionsAccordingToCurrentParameter();

            // Here is the main command line loop
            var res = GetResult.NoResult;
            // Cancel and Nothing (Enter) are the only results that end the loop; every other
            // result just redraws and asks again.
            while (res != GetResult.Cancel && res != GetResult.Nothing)
            {
                res = _commandLine.Get();

                if (res == GetResult.Option)
                {
                    // Edition is the first option added by PopulateCommandLine, so index 1
                    // identifies it; any other option has already written its value into its bound
                    // option field.
                    if (_commandLine.OptionIndex() == 1)
                    {
                        _edition = _commandLine.GetSelectedEnumValue<RingEdition>();
                    }

                    // Pushes the option values, including one just typed on the command line, into
                    // the view model.
                    SetOptionsAccordingToCurrentParameter();
                }
                else if (res == GetResult.CustomMessage) res = ProcessCustomMessage();

                RhinoDoc.ActiveDoc.Views.Redraw();
            }

            // Only Enter commits: the first entry of ClayObjects is added to the document, while a
            // cancelled run adds nothing.
            if (res == GetResult.Nothing)
            {
                if (_viewModel?.ClayObjects != null)
                {
                    RhinoDoc.ActiveDoc.Objects.AddRhinoObject(_viewModel.ClayObjects[0]);
                }
            }

            // Remove gumballs after it is finished
            if (mode == RunMode.Interactive)
                RemoveGumball();

            // Resources are released after the loop whether it ended by Enter or Cancel; the
            // command result is then derived from the last GetResult.
            base.Dispose();
            _commandLine.Dispose();

            return GetCommandResult(res);
        }

        /// <summary>
        /// Writes every option value into the view model. Profile and division values are written
        /// with FalseEvent forced true, so the RunCommand handler ignores them. The caller's flag
        /// is restored before Diameter is written, so when that flag was false, this last
        /// assignment alone can reach the handler and post a message.
        /// </summary>
        private void SetOptionsAccordingToCurrentParameter()
        {
            var disablePostMessage = _viewModel.FalseEvent;
            _viewModel.FalseEvent = true;

            _viewModel.TopX = _topRing.CurrentValue;
            _viewModel.TopY = _topThickRing.CurrentValue;
            _viewModel.MidX = _midRing.CurrentValue;
            _viewModel.MidY = _midThickRing.CurrentValue;
            _viewModel.BotX = _botRing.CurrentValue;
            _viewModel.BotY = _botThickRing.CurrentValue;
            _viewModel.DivAlong = _divAlongRing.CurrentValue;
            _viewModel.DivRight = _divRightRing.CurrentValue;
            _viewModel.DivLeft = _divLeftRing.CurrentValue;
            _viewModel.DivInner = _divIntRing.CurrentValue;
            _viewModel.DivOuter = _divExtRing.CurrentValue;

            _viewModel.FalseEvent = disablePostMessage;

            _viewModel.Diameter = _diameterRing.CurrentValue;
        }

        /// <summary>
        /// Builds the options only on the first run, while _diameterRing is null. Values come from
        /// the current view model's Parameters when they exist, otherwise from fixed defaults: 16
        /// segments along the ring, a diameter of 17.35, and a width of 4.0 and height of 1.7 for
        /// each profile. Integer options reject values below 3 and doubles values below 0.
        /// </summary>
        private void InitializeAllOptions()
        {
            if (_diameterRing == null)
            {
                if (_viewModel?.Parameters != null)
                {
                    // Compass-named parameters map to sides: DivE to right, DivW to left, DivS to
                    // inner and DivN to outer.
                    _divAlongRing = new OptionInteger(_viewModel.Parameters.DivAlong, true, 3);
                    _divRightRing = new OptionInteger(_viewModel.Parameters.DivE, true, 3);
                    _divLeftRing = new OptionInteger(_viewModel.Parameters.DivW, true, 3);
                    _divIntRing = new OptionInteger(_viewModel.Parameters.DivS, true, 3);
                    _divExtRing = new OptionInteger(_viewModel.Parameters.DivN, true, 3);
                    _diameterRing = new OptionDouble(_viewModel.Parameters.Diameter, true, 0.0);
                    _topRing = new OptionDouble(_viewModel.Parameters.TopX, true, 0.0);
                    _topThickRing = new OptionDouble(_viewModel.Parameters.TopY, true, 0.0);
                    _midRing = new OptionDouble(_viewModel.Parameters.MiddleX, true, 0.0);
                    _midThickRing = new OptionDouble(_viewModel.Parameters.MiddleY, true, 0.0);
                    _botRing = new OptionDouble(_viewModel.Parameters.BottomX, true, 0.0);
                    _botThickRing = new OptionDouble(_viewModel.Parameters.BottomY, true, 0.0);
                }
                else
                {
                    _divAlongRing = new OptionInteger(16, true, 3);
                    _divRightRing = new OptionInteger(2, true, 3);
                    _divLeftRing = new OptionInteger(2, true, 3);
                    _divIntRing = new OptionInteger(3, true, 3);
                    _divExtRing = new OptionInteger(3, true, 3);
                    _diameterRing = new OptionDouble(17.35, true, 0.0);
                    _topRing = new OptionDouble(4.0, true, 0.0);
                    _topThickRing = new OptionDouble(1.7, true, 0.0);
                    _midRing = new OptionDouble(4.0, true, 0.0);
                    _midThickRing = new OptionDouble(1.7, true, 0.0);
                    _botRing = new OptionDouble(4.0, true, 0.0);
                    _botThickRing = new OptionDouble(1.7, true, 0.0);
                }
            }
        }

        /// <summary>
        /// Places each gumball first and subscribes to OnChange afterwards, so the handlers are
        /// attached only once the initial placement is done.
        /// </summary>
        private void InitGumballs()
        {
            _gumBot = new GumballProfile2D { Enabled = true };
            _gumMid = new GumballProfile2D { Enabled = true };
            _gumTop = new GumballProfile2D { Enabled = true };

            UpdateGumballUsingRingOptions();

            _gumBot.OnChange += _gumBot_OnChange;
            _gumMid.OnChange += _gumMid_OnChange;
            _gumTop.OnChange += _gumTop_OnChange;
        }

        /// <summary>
        /// Reads the profile curves and planes computed from the view model's Parameters. Index 0
        /// goes to the top gumball, 1 to the middle and 2 to the bottom, so GetProfiles must return
        /// at least three of each. Skipped entirely while the top gumball is null.
        /// </summary>
        private void UpdateGumballUsingRingOptions()
        {
            if (_gumTop != null)
            {
                var planes = new List<Plane>();
                var curves = new List<Curve>();

                ReplayStateFactory.GetProfiles(_viewModel.Parameters, out curves, out planes);
                _gumTop?.SetValues(curves[0], planes[0]);
                _gumMid?.SetValues(curves[1], planes[1]);
                _gumBot?.SetValues(curves[2], planes[2]);
            }
        }

        /// <summary>
        /// Each gumball is disabled, unsubscribed and disposed, then nulled, so later calls to
        /// UpdateGumballUsingRingOptions and RemoveGumball skip it.
        /// </summary>
        private void RemoveGumball()
        {
            if (_gumBot != null)
            {
                _gumBot.Enabled = false;
                _gumBot.OnChange -= _gumBot_OnChange;
                _gumBot.Dispose();
                _gumBot = null;
            }

            if (_gumMid != null)
            {
                _gumMid.Enabled = false;
                _gumMid.OnChange -= _gumMid_OnChange;
                _gumMid.Dispose();
                _gumMid = null;
            }

            if (_gumTop != null)
            {
                _gumTop.Enabled = false;
                _gumTop.OnChange -= _gumTop_OnChange;
                _gumTop.Dispose();
                _gumTop = null;
            }
        }


        /// <summary>
        /// Gumball drags write into the view model rather than the options. The width is the
        /// gumball X doubled (an X of 1.5 gives a width of 3.0), while the height is taken as is.
        /// These writes reach the options through the RunCommand handler when the setters raise
        /// PropertyChanged.
        /// </summary>
        private void _gumBot_OnChange(object sender, EventArgs e)
        {
            _viewModel.BotX = _gumBot.X * _REALLY_HIGH_DENSITY;
            _viewModel.BotY = _gumBot.Y;
        }

        private void _gumMid_OnChange(object sender, EventArgs e)
        {
            _viewModel.MidX = _gumMid.X * _REALLY_HIGH_DENSITY;
            _viewModel.MidY = _gumMid.Y;
        }

        private void _gumTop_OnChange(object sender, EventArgs e)
        {
            _viewModel.TopX = _gumTop.X * _REALLY_HIGH_DENSITY;
            _viewModel.TopY = _gumTop.Y;
        }
    }
}
