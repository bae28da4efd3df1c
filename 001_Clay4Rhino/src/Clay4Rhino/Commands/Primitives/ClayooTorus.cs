/*
 * Runs an interactive command that builds a clay torus from a ring radius, a tube thickness, a
 * segment count and faces per segment. The command-line options, a WPF panel bound to a
 * TorusViewModel, and gumballs on screen all edit the same values. Panel changes are copied into
 * the options and post a custom message. The radius grip lies along the frame's X axis, and the
 * thickness grip is re-anchored on the ring at that radius whenever the frame or radius changes.
 * The command loops until Enter adds the first clay object or Escape cancels.
 */
using System;
using System.Drawing;

using HotKeysDefinition;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

using Tao.OpenGl;

using Clay4Rhino.App;

using Clay4Rhino.Gumballs;

using Clay4Rhino.UI.RhinoPanels;

using Gumballs;

namespace Clay4Rhino.Commands.Primitives
{
    [System.Runtime.InteropServices.Guid("df4085c9-ca21-4760-bb2e-4f97c2497970")]
    [HotKeysDefinition.HotKeysDefinition("5D9944D4-1CE1-493D-9C23-8565EBDB61D8",
        HotKeysDefinition.DefaultModes.Rhino, HotKeysDefinition.UiCategory.Primitives, 6, typeof(ClayooTorus),
        "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
    public sealed class ClayooTorus : ClayBaseCommand<TorusViewModel>
    {
        /// <summary>
        /// Settings kept for the session and shared by all runs. They are created on first use and
        /// passed by ref to the view model.
        /// </summary>
        private static TorusParameters _defaultClass1;

        /// <summary>
        /// Records the object Rhino creates, so Instance can reach it.
        /// </summary>
        public ClayooTorus() { Instance = this; }
        ///<summary>The only instance of the ClayooTorus command.</summary>
        public static ClayooTorus Instance { get; private set; }
        public override string EnglishName => LocalizationGlobal.Localization.Common._ClayTorus;

        public static void Hotkey()
        {
            // Runs the command through a script built from its English name, so the script text is
            // the same in any UI language.
            RunScriptHelper.Run("_-Clay4Rhino " + LocalizationGlobal.Localization.Common._ClayTorus, true, "");
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_PRIMITIVE_TORUS;
        }

        public static String HotkeyTitle(Guid guid)
        {
            return LocalizationGlobal.Localization.Localize.cTorus;
        }

        public override string LocalName => LocalizationGlobal.Localization.Localize._ClayTorus;
        public override bool ShowPanel => true;

        /// <summary>
        /// Segments maps to the settings' DivX and faces per segment to DivY. All four options are
        /// rebuilt every run.
        /// </summary>
        private OptionInteger _segments;
        private OptionInteger _facesOnSegment;
        private OptionDouble _thick;
        private OptionDouble _radius;
        /// <summary>
        /// Exists only during interactive runs; null otherwise.
        /// </summary>
        private PrimitiveGumballs _primitiveGumballs;

        protected override void PopulateCommandLine()
        {
            // Clearing first means each call re-adds every option once.
            _commandLine.ClearCommandOptions();

            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sRadius), ref _radius);
            var sThickness = _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sThickness), ref _thick);
            var sSegments = _commandLine.AddOptionInteger(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSegments), ref _segments);
            _commandLine.AddOptionInteger(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSegments_Z), ref _facesOnSegment);

            // Sizes the grips from the radius (X) and the thickness (Z), with 0 for Y. This is
            // skipped while no gumballs exist.
            _primitiveGumballs?.AdjustGumballs(_radius.CurrentValue, 0, _thick.CurrentValue);
            // Places the thickness grip on the ring: the origin plus the unit X direction times
            // the radius. For example, with an origin of (0,0,0), an X direction of (1,0,0) and a
            // radius of 5, it sits at (5,0,0).
            _primitiveGumballs?.GumballZ.SetOrigin(_primitiveGumballs.GumballPlane.CurrentPlane.Origin +
                _primitiveGumballs.GumballX.DirectionUnitized() * _radius.CurrentValue);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // If the base setup fails, the command ends before it builds any options or UI.
            if (base.RunCommand(doc, mode) != Result.Success) return Result.Failure;

            // Defaults are loaded once; later runs reuse the stored settings.
            if (_defaultClass1 == null) _defaultClass1 = TorusParameters.DefaultSettings();
            InitCommandLine(LocalizationGlobal.Localization.Localize.cTorus);

            // The options must exist before PopulateCommandLine binds them and before the gumballs
            // read the radius and thickness.
            InitializeCommandOptionObjects(_defaultClass1);

            PopulateCommandLine();
            _viewModel = new TorusViewModel(ref _defaultClass1);
            if (mode == RunMode.Interactive)
            {
                ClayControlWpf.ShowHmi(new TorusView(_viewModel),
                    LocalizationGlobal.Localization.Localize.cTorus, ImageResources.ICO_CLAYOO_PRIMITIVE_TORUS);
            }
            _viewModel.FalseEvent = false;
            // Copies the panel's settings back into the options and posts a custom message with
            // the property name, which wakes the Get loop. Changes from senders that are not a
            // TorusViewModel, and changes made while FalseEvent is set, are ignored.
            _viewModel.PropertyChanged += (sender, args) =>
            {
                if (sender is TorusViewModel tvm)
                {
                    if (tvm.FalseEvent) return;

                    var settings = tvm.parameters;
                    _thick.CurrentValue = settings.Thick;
                    _radius.CurrentValue = settings.Radius;
                    _segments.CurrentValue = settings.DivX;
                    _facesOnSegment.CurrentValue = settings.DivY;
                    GetBaseClass.PostCustomMessage(args.PropertyName);
                }
            };
            // Add 3d gumballs
            if (mode == RunMode.Interactive)
            {
                // The frame starts on the view model's plane. Only the radius (X) and thickness
                // (Z) grips drive values; Y is passed as 0.
                _primitiveGumballs = new PrimitiveGumballs(
                    _viewModel.Plane,
                    true, false, true,
                    Gumball1D.Gumball1DMode.Length, Gumball1D.Gumball1DMode.Length, Gumball1D.Gumball1DMode.Length,
                    true);
                _primitiveGumballs.AdjustGumballs(_radius.CurrentValue, 0, _thick.CurrentValue);
                _primitiveGumballs.GumballZ.SetOrigin(_viewModel.Plane.Origin +
                    _primitiveGumballs.GumballX.DirectionUnitized()
                    * _radius.CurrentValue);

                // Adding events
                _primitiveGumballs.GumballPlane.onDragging += (sender, e) =>
                {
                    var vm = _viewModel;
                    vm.Plane = _primitiveGumballs.GumballPlane.CurrentPlane;

                    _primitiveGumballs.GumballX
                        .SetOrigin(vm.Plane.Origin);
                    _primitiveGumballs.GumballZ
                        .SetOrigin(vm.Plane.Origin + _primitiveGumballs.GumballX.DirectionUnitized() * _radius.CurrentValue);
                };

                // The radius is written before the thickness grip moves. If that write reaches the
                // PropertyChanged handler, _radius already holds the new value when the origin is
                // computed, so the grip tracks the ring while dragging.
                _primitiveGumballs.GumballX.OnDragging += (sender, e) =>
                {
                    _viewModel.Radius = _primitiveGumballs.GumballX.Distance;
                    _primitiveGumballs.GumballZ
                        .SetOrigin(_viewModel.Plane.Origin + _primitiveGumballs.GumballX.DirectionUnitized() * _radius.CurrentValue);
                };

                // The same update as dragging, run on the change event.
                _primitiveGumballs.GumballX.OnChange += (sender, e) =>
                {
                    _viewModel.Radius = _primitiveGumballs.GumballX.Distance;
                    _primitiveGumballs.GumballZ
                        .SetOrigin(_viewModel.Plane.Origin + _primitiveGumballs.GumballX.DirectionUnitized() * _radius.CurrentValue);
                };

                // The thickness grip's distance becomes the tube thickness, both while dragging
                // and on change.
                _primitiveGumballs.GumballZ.OnDragging += (sender, e) =>
                {
                    _viewModel.Thick = _primitiveGumballs.GumballZ.Distance;
                };

                _primitiveGumballs.GumballZ.OnChange += (sender, e) =>
                {
                    _viewModel.Thick = _primitiveGumballs.GumballZ.Distance;
                };
            }
            // Main Loop
            GetResult res = GetResult.NoResult;
            // Enter (Nothing) or Cancel ends the loop; options and custom messages loop back to
            // Get.
            while (res != GetResult.Nothing && res != GetResult.Cancel)
            {
                res = _commandLine.Get();
                if (res == GetResult.Option)
                {
                    // FalseEvent silences the handler for the first three writes. It is cleared
                    // before FacesOnSegment, so if that setter raises a change, the handler runs
                    // once and posts a single custom message.
                    _viewModel.FalseEvent = true;

                    _viewModel.Thick = _thick.CurrentValue;
                    _viewModel.Radius = _radius.CurrentValue;
                    _viewModel.Segments = _segments.CurrentValue;
                    _viewModel.FalseEvent = false;
                    _viewModel.FacesOnSegment = _facesOnSegment.CurrentValue;
                }
                else if (res == GetResult.CustomMessage)
                {
                    // The result from ProcessCustomMessage replaces res and can therefore end the
                    // loop.
                    res = ProcessCustomMessage();
                }
            }
            if (res == GetResult.Nothing) // Enter return
            {
                // Only on Enter is the first clay object added to the active document.
                if (_viewModel?.ClayObjects != null)
                    RhinoDoc.ActiveDoc.Objects.AddRhinoObject((Rhino.DocObjects.Custom.CustomMeshObject)_viewModel.ClayObjects[0]);
            }

            // Disposing and clearing the gumballs makes the null-conditional calls in
            // PopulateCommandLine skip them until the next interactive run.
            _primitiveGumballs?.Dispose();
            _primitiveGumballs = null;
            base.Dispose();
            return GetCommandResult(res);
        }

        private void InitializeCommandOptionObjects(TorusParameters defaultClass)
        {
            // Thickness and radius have a lower limit of 0.01, and both segment counts have a
            // lower limit of 1.
            _thick = new OptionDouble(defaultClass.Thick, true, 0.01);
            _radius = new OptionDouble(defaultClass.Radius, true, 0.01);
            _segments = new OptionInteger(defaultClass.DivX, true, 1);
            _facesOnSegment = new OptionInteger(defaultClass.DivY, true, 1);
        }
    }
}
