/*
 * Runs an interactive command that builds a clay plane primitive. It keeps three views of the same
 * size and segment values in step: command-line options, a WPF panel bound to a PlaneViewModel,
 * and on-screen gumballs. The options are built from settings held in a static field across runs.
 * Panel edits are pushed back into the options and post a custom message, and gumball drags write
 * into the view model. The command loops on the command line until Enter adds the first clay
 * object to the document or Escape cancels.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using HotKeysDefinition;
using Rhino.DocObjects;
using Clay4Rhino.App;
using Clay4Rhino.Gumballs;
using Clay4Rhino.UI.RhinoPanels;
using Gumballs;

namespace Clay4Rhino.Commands.Primitives
{
    /// <summary>
    /// Registers a hotkey entry in the primitives category. The three strings name the static
    /// methods below, which run the command and supply its icon and title. No default keys are
    /// bound.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition("01DE1BB2-99B7-4783-90A0-82972226B74F",
        HotKeysDefinition.DefaultModes.Rhino, HotKeysDefinition.UiCategory.Primitives, 0, typeof(ClayooPlane),
        "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
    [System.Runtime.InteropServices.Guid("4DEA45C8-6F56-47D1-ADDF-AD5B07E600EC")]
    public sealed class ClayooPlane : ClayBaseCommand<PlaneViewModel>
    {
        /// <summary>
        /// Settings shared by every run in the session. They are created on first use and passed by
        /// ref to the view model, which may replace them.
        /// </summary>
        private static PlaneParameters _defaultClass1;

        /// <summary>
        /// Set only during interactive runs and null at other times; the null-conditional calls
        /// rely on that.
        /// </summary>
        private PrimitiveGumballs _primitiveGumballs;

        /// <summary>
        /// Rhino creates the command object, and the constructor records it so Instance can reach
        /// it.
        /// </summary>
        public ClayooPlane() { Instance = this; }
        ///<summary>The only instance of the ClayooPlane command.</summary>
        public static ClayooPlane Instance { get; private set; }
        public override string EnglishName => LocalizationGlobal.Localization.Common._ClayPlane;

        public static void Hotkey()
        {
            // Runs the command through a script that uses its English name, so the script text
            // does not depend on the UI language.
            RunScriptHelper.Run("_-Clay4Rhino " + LocalizationGlobal.Localization.Common._ClayPlane, true, "");
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_PRIMITIVE_PLANE;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return LocalizationGlobal.Localization.Localize.cPlane;
        }

        public override string LocalName => LocalizationGlobal.Localization.Localize._ClayPlane;

        public override bool ShowPanel => true;

        /// <summary>
        /// Command-line options for the segment counts and sizes. They are recreated each run from
        /// the stored settings and bound by ref in PopulateCommandLine.
        /// </summary>
        private OptionInteger _divX;
        private OptionInteger _divY;
        private OptionDouble _x;
        private OptionDouble _y;

        protected override void PopulateCommandLine()
        {
            // Options are cleared first so that repeated calls add each option once rather than
            // stacking copies.
            _commandLine.ClearCommandOptions();

            var sSizeX = _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSize_X), ref _x);
            var sSizeY = _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSize_Y), ref _y);
            // Resizes the X and Y grips to the current sizes, with a height of 0. This is skipped
            // while no gumballs exist, as on the first call from RunCommand.
            _primitiveGumballs?.AdjustGumballs(_x.CurrentValue, _y.CurrentValue, 0);
            var sSegmentsX = _commandLine.AddOptionInteger(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSegments_X), ref _divX);
            var sSegmentsY = _commandLine.AddOptionInteger(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSegments_Y), ref _divY);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // If the base setup does not succeed, the command stops before any options or UI are
            // created.
            if (base.RunCommand(doc, mode) != Result.Success) return Result.Failure;

            // Defaults are loaded only on the first run; later runs start from whatever the stored
            // settings hold.
            if (_defaultClass1 == null)
                _defaultClass1 = PlaneParameters.DefaultSettings();
            InitCommandLine(LocalizationGlobal.Localization.Localize.cPlane);

            // The options must exist before PopulateCommandLine binds them and before the gumballs
            // read their values.
            InitializeCommandOptions(_defaultClass1);

            PopulateCommandLine();
            _viewModel = new PlaneViewModel(ref _defaultClass1);
            if (mode == RunMode.Interactive)
            {
                ClayControlWpf.ShowHmi(new PlaneView(_viewModel),
                    LocalizationGlobal.Localization.Localize.cPlane, ImageResources.ICO_CLAYOO_PRIMITIVE_PLANE);
            }
            _viewModel.FalseEvent = false;
            // Panel edits flow back into the command-line options, and a custom message named
            // after the changed property wakes the Get loop below. FalseEvent lets the loop's own
            // writes skip this handler.
            _viewModel.PropertyChanged += (sender, args) =>
            {
                if (_viewModel.FalseEvent) return;

                _divX.CurrentValue = _viewModel.DivX;
                _divY.CurrentValue = _viewModel.DivY;
                _x.CurrentValue = _viewModel.X;
                _y.CurrentValue = _viewModel.Y;
                GetBaseClass.PostCustomMessage(args.PropertyName);
            };
            // Add 3d gumballs
            if (mode == RunMode.Interactive)
            {
                // The gumball frame starts on the view model's plane. The X and Y distances drive
                // the two sizes, and the height is passed as 0.
                _primitiveGumballs = new PrimitiveGumballs(
                    _viewModel.Plane,
                    true, true, false,
                    Gumball1D.Gumball1DMode.LengthFromMiddle,
                    Gumball1D.Gumball1DMode.LengthFromMiddle,
                    Gumball1D.Gumball1DMode.Length,
                    true);
                _primitiveGumballs.AdjustGumballs(_x.CurrentValue, _y.CurrentValue, 0);

                // Moving the frame moves the plane and re-anchors both size grips at the new
                // origin, so they keep measuring from it.
                _primitiveGumballs.GumballPlane.onDragging += (sender, e) =>
                {
                    var vm = _viewModel;
                    vm.Plane = _primitiveGumballs.GumballPlane.CurrentPlane;

                    _primitiveGumballs.GumballX
                        .SetOrigin(vm.Plane.Origin);
                    _primitiveGumballs.GumballY
                        .SetOrigin(vm.Plane.Origin);
                };

                // Both the drag and change events write the grip distance into X, so the panel and
                // options follow the handle.
                _primitiveGumballs.GumballX.OnDragging += (sender, e) =>
                {
                    _viewModel.X = _primitiveGumballs.GumballX.Distance;
                };

                _primitiveGumballs.GumballX.OnChange += (sender, e) =>
                {
                    _viewModel.X = _primitiveGumballs.GumballX.Distance;
                };

                _primitiveGumballs.GumballY.OnDragging += (sender, e) =>
                {
                    _viewModel.Y = _primitiveGumballs.GumballY.Distance;
                };

                _primitiveGumballs.GumballY.OnChange += (sender, e) =>
                {
                    _viewModel.Y = _primitiveGumballs.GumballY.Distance;
                };
            }
            // Main Loop
            GetResult res = GetResult.NoResult;
            // Nothing (Enter) and Cancel end the loop; any other result, such as an option or a
            // custom message, asks again.
            while (res != GetResult.Nothing && res != GetResult.Cancel)
            {
                res = _commandLine.Get();
                if (res == GetResult.Option)
                {
                    // FalseEvent suppresses the handler for the first three writes. It is cleared
                    // before Y, so if that setter raises a change, the handler runs once, copies
                    // all four values back and posts one custom message.
                    _viewModel.FalseEvent = true;

                    _viewModel.DivX = _divX.CurrentValue;
                    _viewModel.DivY = _divY.CurrentValue;
                    _viewModel.X = _x.CurrentValue;
                    _viewModel.FalseEvent = false;
                    _viewModel.Y = _y.CurrentValue;
                }
                else if (res == GetResult.CustomMessage)
                {
                    // The result from the base handler replaces res, so it can end the loop.
                    res = ProcessCustomMessage();
                }
            }
            if (res == GetResult.Nothing) // Enter return
            {
                // Only the first clay object is added. A cancelled run adds nothing.
                if (_viewModel?.ClayObjects != null)
                    RhinoDoc.ActiveDoc.Objects.AddRhinoObject((Rhino.DocObjects.Custom.CustomMeshObject)_viewModel.ClayObjects[0]);
            }

            // The gumballs are disposed and cleared so the null-conditional calls skip them until
            // the next interactive run.
            _primitiveGumballs?.Dispose();
            _primitiveGumballs = null;
            base.Dispose();
            return GetCommandResult(res);
        }

        private void InitializeCommandOptions(PlaneParameters defaultClass1)
        {
            // Segment counts have a lower limit of 1 and sizes a lower limit of 0.
            _divX = new OptionInteger(defaultClass1.DivX, true, 1);
            _divY = new OptionInteger(defaultClass1.DivY, true, 1);
            _x = new OptionDouble(defaultClass1.X, true, 0.0);
            _y = new OptionDouble(defaultClass1.Y, true, 0.0);
        }
    }
}
