/*
 * Builds an interactive command that creates a bezel clay object around a picked gem, section
 * block or closed planar curve. RunCommand turns the pick into BezelParameters and wraps them in a
 * ClayBezelViewModel. It keeps eight numeric command-line options and that view model in step both
 * ways. ApplyOptionsToViewModel pushes option values in, and OnViewModelPropertyChanged copies
 * values back and posts a custom message that wakes the waiting Get. In interactive mode a panel
 * and gumballs edit the same view model. On Enter the first clay object goes into the document,
 * and the final parameters are kept for the next run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using ClayKernel;
using Clay4Rhino.Commands.Creation.BluePrint;
using Clay4Rhino.UI;
using ClayToNurbs;
using Gumballs;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Clay4Rhino.UI.RhinoPanels;
using HotKeysDefinition;
using Common = LocalizationGlobal.Localization.Common;
using Localize = LocalizationGlobal.Localization.Localize;

using CommandsDefaultMode = HotKeysDefinition.DefaultModes;
using CommandsUiCategory = HotKeysDefinition.UiCategory;
namespace Clay4Rhino.Commands.Creation
{
    /// <summary>
    /// Across runs of one instance, the command keeps its option objects and the last bezel
    /// parameters.
    /// </summary>
    [System.Runtime.InteropServices.Guid("6D5E627E-EB35-458B-BA25-C870A9BF4F4C")]

    [HotKeysDefinition.HotKeysDefinition("2FEB76D4-E858-45F6-90D1-EEB3B072E076",
        HotKeysDefinition.DefaultModes.NoDefaultMode,
        HotKeysDefinition.UiCategory.ClayToNurbs,
        11, typeof(ClayBezelStudio), "Hotkey", "HotkeyIcon", "HotkeyTitle",
        System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]

    public sealed class ClayBezelStudio : ClayBaseCommand<ClayBezelViewModel>
    {
        /// <summary>
        /// Assigned in the constructor, so Instance returns the most recently constructed command.
        /// </summary>
        private static ClayBezelStudio _instance;

        /// <summary>
        /// These are created once by InitOptions and passed by reference to the command line, so
        /// their values survive between runs.
        /// </summary>
        private OptionDouble bottomThicknessOption;
        private OptionDouble domeHeightOption;
        private OptionDouble globalAngleOption;
        private OptionDouble globalHeightOption;
        private OptionDouble seatAngleOption;
        private OptionDouble seatHeightOption;
        private OptionDouble seatLengthOption;
        private OptionDouble topThicknessOption;

        /// <summary>
        /// Recognizes objects the bridge handles and extracts their curve and plane, for
        /// IsSelectable and GetSelectedGeometry.
        /// </summary>
        private PlugInBridge plugInBridge;
        /// <summary>
        /// RunCommand passes these to ScaleBy on each new view model and replaces them with the
        /// view model's model when the run ends.
        /// </summary>
        private BezelParameters lastParameters = BezelParameters.Create();


        public ClayBezelStudio()
        {
            _instance = this;

            plugInBridge = new PlugInBridge() ;
        }

        public static ClayBezelStudio Instance => _instance;

        ///<summary>The command name as it appears on the Rhino command line</summary>
        public override string EnglishName => Common._ClayBezel;

        public override string LocalName => Localize._ClayBezel;

        public override bool ShowPanel => true;

        public static void Hotkey()
        {
            // The leading ! cancels any running command before this one starts.
            App.RunScriptHelper.Run( "!"+ Common._ClayBezel, true, "");
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_BEZEL;
        }
        public static string HotkeyTitle(Guid guid)
        {
            return Localize.cBezel;
        }

        public override void Dispose()
        {
            base.Dispose();
            // The null-conditional call lets Dispose run even when no command line was created.
            _commandLine?.Dispose();
        }

        /// <summary>
        /// Registers the eight numeric options in command-line order. The option fields must
        /// already exist, so InitOptions has to run first. Clearing first stops options piling up
        /// when this is called again.
        /// </summary>
        protected override void PopulateCommandLine()
        {
            _commandLine.ClearCommandOptions();

            _commandLine.AddOptionDouble(new LocalizeStringPair(Common.sDome_Height,
                ToCommandLineName(Localize.sDome_Height)), ref domeHeightOption);

            int nDomeHeightOption = _commandLine.AddOptionDouble(
                new LocalizeStringPair(Common.sTop_Thickness,
                    ToCommandLineName(Localize.sTop_Thickness)), ref topThicknessOption);
            
            int nSeatHeigthOption = _commandLine.AddOptionDouble(
                new LocalizeStringPair(Common.sSeat_Height,
                    ToCommandLineName(Localize.sSeat_Height)), ref seatHeightOption);

            int nSeatLengthOption = _commandLine.AddOptionDouble(
                new LocalizeStringPair(Common.sSeat_Length,
                    ToCommandLineName(Localize.sSeat_Length)), ref seatLengthOption);

            _commandLine.AddOptionDouble(
                new LocalizeStringPair(Common.sSeat_Angle,
                    ToCommandLineName(Localize.sSeat_Angle)), ref seatAngleOption);

            int nGlobalHeightOption = _commandLine.AddOptionDouble(
                new LocalizeStringPair(Common.sGlobal_Height,
                    ToCommandLineName(Localize.sGlobal_Height)), ref globalHeightOption);

            _commandLine.AddOptionDouble(
                new LocalizeStringPair(Common.sGlobal_Angle,
                    ToCommandLineName(Localize.sGlobal_Angle)), ref globalAngleOption);

            int nBottomThickness = _commandLine.AddOptionDouble(
                new LocalizeStringPair(Common.sBottom_Thickness,
                    ToCommandLineName(Localize.sBottom_Thickness)), ref bottomThicknessOption);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // If the base check fails, the command ends with Failure before anything is selected.
            if (base.RunCommand(doc, mode) != Result.Success)
            {
                return Result.Failure;
            }

            // A cancelled or failed pick is returned unchanged and nothing else is set up.
            Result res = GetSelectedGeometry(out var gem);

            if (res != Result.Success)
            {
                return res;
            }


            InitCommandLine(HotkeyTitle(Guid.Empty));
            // The view model must exist before InitOptions, which reads its values the first time
            // the options are created.
            _viewModel = new ClayBezelViewModel(gem);
            InitOptions();
            PopulateCommandLine();
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            // On a later run the options still hold the previous values, so this carries them into
            // the fresh view model. FalseEvent keeps the writes from echoing back.
            ApplyOptionsToViewModel();
            // From here on, changes from the panel or gumballs reach OnViewModelPropertyChanged.
            _viewModel.FalseEvent = false;
            _viewModel.ScaleBy(lastParameters);

            BezelGumballController gumballs = null;

            // Panel and gumballs exist only in interactive mode. Otherwise gumballs stays null,
            // which the later null-conditional calls allow.
            if (mode==RunMode.Interactive)
            {
                UI.RhinoPanels.ClayControlWpf.ShowHmi(new ClayBezelView(_viewModel), HotkeyTitle(Guid.Empty), HotkeyIcon(Guid.Empty));
                gumballs = new BezelGumballController(_viewModel);
                gumballs.SetGumballEvents(true);
            }

            GetResult rc = GetResult.NoResult;

            // Loops until the user cancels or presses Enter (Nothing). A picked option is applied
            // to the view model and the loop waits again.
            while (rc != GetResult.Cancel
                   && rc != GetResult.Nothing)
            {
                rc = _commandLine.Get();
                if (rc == GetResult.Option)
                {
                    ApplyOptionsToViewModel();
                    continue;
                }

                // Custom messages come from PostCustomMessage in OnViewModelPropertyChanged. The
                // result of ProcessCustomMessage replaces rc, so it can end the loop.
                if (rc == GetResult.CustomMessage)
                {
                    rc = ProcessCustomMessage();
                }
            }

            // Only Enter adds geometry, and only the first entry of ClayObjects goes into the
            // active document.
            if (rc == GetResult.Nothing)
            {
                if (_viewModel?.ClayObjects != null)
                {
                    RhinoDoc.ActiveDoc.Objects.AddRhinoObject(_viewModel.ClayObjects[0]);
                }
            }

            if (mode == RunMode.Interactive)
            {
                // Gumball events are detached before the gumballs are disposed.
                gumballs?.SetGumballEvents(false);
                gumballs?.DisposeGumballs();
            }

            // This runs after Cancel too, so the next run starts from these parameters either way.
            lastParameters = _viewModel.model;

            Dispose();

            return GetCommandResult(rc);
        }

        /// <summary>
        /// Selection filter: section blocks and bridge objects pass whatever their type. Any other
        /// object must be a closed planar curve.
        /// </summary>
        private bool IsSelectable(RhinoObject rhinoObject, GeometryBase geometry, ComponentIndex componentIndex)
        {
            if (SectionCurveBuilder.IsSectionBlock(rhinoObject) || plugInBridge.IsInstanceOf(rhinoObject))
            {
                return true;
            }

            if (rhinoObject.ObjectType != ObjectType.Curve)
            {
                return false;
            }

            var curve = rhinoObject.Geometry as Curve;

            return curve != null && (curve.IsClosed && curve.IsPlanar());
        }

        /// <summary>
        /// Returns Success with parameters from one of three sources. It returns Failure when a
        /// bridge object or curve gives no usable geometry, and Cancel when nothing was picked. The
        /// parameters are null on every non-Success return.
        /// </summary>
        private Result GetSelectedGeometry(out BezelParameters parameters)
        {
            parameters = null;
            if (RhinoGet.GetOneObject(Localize.sSelect_a_gem_or_a_curve, false, new GetObjectGeometryFilter(IsSelectable), out ObjRef objRef) == Result.Success)
            {
                if (SectionCurveBuilder.IsSectionBlock(objRef.Object()))
                {
                    parameters = SectionCurveBuilder.BuildSectionFromInstance(objRef);
                    // Every branch takes Multiplier from the current smooth-level setting.
                    parameters.Multiplier = App.Settings.ClaySettings.SmoothLevel;
                }
                else if (plugInBridge.IsInstanceOf(objRef.Object()))
                {
                    var curve = plugInBridge.GetCurve(objRef.Object());
                    var plane = plugInBridge.GetPlane(objRef.Object());

                    // An invalid plane is treated the same as a missing curve.
                    if (curve == null || !plane.IsValid)
                    {
                        return Result.Failure;
                    }

                    parameters = new BezelParameters(curve, plane)
                    {
                        Multiplier = App.Settings.ClaySettings.SmoothLevel,
                    };
                }
                else
                {
                    var curve = objRef.Curve();
                    if (curve == null)
                    {
                        return Result.Failure;
                    }

                    // A plain curve carries no plane of its own, so the default Plane value is
                    // passed.
                    parameters = new BezelParameters(curve, default(Plane))
                    {
                        Multiplier = App.Settings.ClaySettings.SmoothLevel,
                    };
                }

                return Result.Success;
            }

            return Result.Cancel;
        }
        /// <summary>
        /// The body runs only while the options don't exist yet. The first run's view-model values
        /// become the defaults, and later runs keep what the user last set.
        /// </summary>
        private void InitOptions()
        {
            if (!(domeHeightOption != null))
            {
                // Heights, lengths and thicknesses get only a lower limit of zero. The two angles
                // are bounded to -360 through 360.
                double lowerLimit = 0.0;

                domeHeightOption = new OptionDouble(_viewModel.DomeHeight, true, lowerLimit);
                topThicknessOption = new OptionDouble(_viewModel.TopThickness, true, lowerLimit);
                seatHeightOption =
                    new OptionDouble(_viewModel.SeatHeight, true, lowerLimit);

                seatLengthOption = new OptionDouble(_viewModel.SeatLength, true,
                    lowerLimit);

                seatAngleOption =
                    new OptionDouble(_viewModel.SeatAngle, -360.0, 360.0);

                globalHeightOption = new OptionDouble(_viewModel.GlobalHeight, true, lowerLimit);

                globalAngleOption =
                    new OptionDouble(_viewModel.GlobalAngle, -360.0, 360.0);

                bottomThicknessOption= new OptionDouble(_viewModel.BottomThickness, true, lowerLimit);

            }
        }

        /// <summary>
        /// FalseEvent is raised while the values are copied, so OnViewModelPropertyChanged skips
        /// those writes. The flag's earlier value is restored afterwards.
        /// </summary>
        private void ApplyOptionsToViewModel()
        {
            var falseEvent = _viewModel.FalseEvent;
            
            _viewModel.FalseEvent = true;
            _viewModel.DomeHeight =
                domeHeightOption.CurrentValue;
            _viewModel.TopThickness = topThicknessOption.CurrentValue;
            _viewModel.SeatHeight =
                seatHeightOption.CurrentValue;

            _viewModel.SeatLength =
                seatLengthOption.CurrentValue;

            _viewModel.SeatAngle = seatAngleOption.CurrentValue;
            _viewModel.GlobalHeight = globalHeightOption.CurrentValue;
            _viewModel.GlobalAngle = globalAngleOption.CurrentValue;
            _viewModel.FalseEvent = falseEvent;
            _viewModel.BottomThickness = bottomThicknessOption.CurrentValue;
        }

        /// <summary>
        /// Runs when the panel or a gumball changes a value. It copies every value into the options
        /// so the command line shows them. It then posts the property name so the waiting Get()
        /// returns CustomMessage.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While ApplyOptionsToViewModel is writing, this return stops values being copied back
            // and messages posted for changes the command line made itself.
            if (_viewModel.FalseEvent)
            {
                return;
            }

            domeHeightOption.CurrentValue =
                _viewModel.DomeHeight;

            topThicknessOption.CurrentValue = _viewModel.TopThickness;

            seatHeightOption.CurrentValue =
                _viewModel.SeatHeight;

            seatLengthOption.CurrentValue =
                _viewModel.SeatLength;

            seatAngleOption.CurrentValue = _viewModel.SeatAngle;
            globalHeightOption.CurrentValue = _viewModel.GlobalHeight;
            globalAngleOption.CurrentValue = _viewModel.GlobalAngle;
            bottomThicknessOption.CurrentValue = _viewModel.BottomThickness;
            Rhino.Input.Custom.GetBaseClass.PostCustomMessage(e.PropertyName);
        }
    }
}
