/*
 * Runs an interactive Rhino command that builds a truncated cone mesh and keeps three editors of
 * its parameters in step: command-line options, a WPF panel bound to ConeTruncatedViewModel, and
 * length gumballs for bottom radius, top radius and height. RunCommand loads the stored
 * parameters, seeds the option objects from them, builds the view model and, in interactive mode,
 * shows the panel and gumballs. It then loops on command-line input until Cancel or Nothing.
 * Option edits are pushed into the view model with FalseEvent raised so they are not echoed back.
 * Panel and gumball edits copy values into the options and post a custom message; on Nothing the
 * first clay object is added to the document.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Clay4Rhino.App;
using Clay4Rhino.Gumballs;
using Clay4Rhino.UI;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino.UI;

namespace Clay4Rhino.Commands.Primitives
{

  [HotKeysDefinition.HotKeysDefinition("AA6090A3-B798-4C26-81F5-B2ACDBD8A23B",
       HotKeysDefinition.DefaultModes.None,
       HotKeysDefinition.UiCategory.Primitives,
       7,
       typeof(ClayooConeTruncated),
       "Hotkey",
       "HotkeyIcon",
       "HotkeyTitle",
       System.Windows.Forms.Keys.None,
       System.Windows.Forms.Keys.None)]
  [System.Runtime.InteropServices.Guid("fe5cf124-adc0-4b4b-8c40-f6eecaf66c3f")]
  public sealed class ClayooConeTruncated : ClayBaseCommand<ConeTruncatedViewModel>
  {
    /// <summary>
    /// Holds whichever instance was constructed most recently, because the constructor overwrites
    /// it each time.
    /// </summary>
    private static ClayooConeTruncated _instance;
    public ClayooConeTruncated() => _instance = this;

    public static ClayooConeTruncated Instance => _instance;

    public override string EnglishName => LocalizationGlobal.Localization.Common._ClayTruncatedCone;

    public override string LocalName => LocalizationGlobal.Localization.Localize._ClayTruncatedCone;

    public override bool ShowPanel => true;

    #region Private fields

    /// <summary>
    /// Cap choices are kept as enum values here; the command line only sees their list index, which
    /// is cast back and forth.
    /// </summary>
    private CapMode _optCapTop;
    private CapMode _optCapBot;
    /// <summary>
    /// Labelled as the Z segment count, while _divXY is labelled as the plain segment count.
    /// </summary>
    private OptionInteger _divY;
    private OptionInteger _divXY;
    private PrimitiveGumballs _gumballs;

    #endregion Private fields
    /// <summary>
    /// Ids returned when the cap list options are added, so the loop can tell which of the two
    /// lists the user picked.
    /// </summary>
    private int _optCapTopId;
    private int _optCapBotId;
    /// <summary>
    /// Loaded only while null, so later runs reuse this object instead of reading the configuration
    /// again.
    /// </summary>
    private TruncatedConeParameters _cp;
    private OptionDouble _optRadTop;
    private OptionDouble _optRadBot;
    private OptionDouble _optH;

    #region Static methods

    /// <summary>
    /// Builds a script from string-table entry 9510 followed by the English command name and runs
    /// it through RunScriptHelper.
    /// </summary>
    public static void Hotkey() =>
      RunScriptHelper.Run(StringTable.GetString(9510) + LocalizationGlobal.Localization.Common._ClayTruncatedCone, true, "");

    public static System.Drawing.Bitmap HotkeyIcon(Guid guid) => ImageResources.ICO_CLAYOO_PRIMITIVE_TRUNCATED_CONE;

    public static string HotkeyTitle(Guid guid) => LocalizationGlobal.Localization.Localize.cTruncatedCone;

    #endregion

    #region Commandline options

    /// <summary>
    /// Populates the command line with options to be changed when run
    /// </summary>
    protected override void PopulateCommandLine()
    {
      // Cleared first so that calling this again rebuilds the option list instead of appending
      // duplicates.
      _commandLine.ClearCommandOptions();
      var optTopRadiusId = _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sTop_Radius), ref _optRadTop);
      var optBottomRadiusId = _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sBottom_Radius), ref _optRadBot);
      var optHeightId = _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sHeight), ref _optH);
      _commandLine.AddOptionInteger(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSegments), ref _divXY);
      _commandLine.AddOptionInteger(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSegments_Z), ref _divY);
      // The current list index is the cap enum cast to int, so the list shows the stored cap mode
      // as selected.
      _optCapTopId = _commandLine.AddOptionList(new LocalizeStringPair(StringTable.GetString(11232), ToCommandLineName(LocalizationGlobal.Localization.Localize.sCap_Top)), LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int)_optCapTop);
      _optCapBotId = _commandLine.AddOptionList(new LocalizeStringPair(StringTable.GetString(11245), ToCommandLineName(LocalizationGlobal.Localization.Localize.sCap_Bottom)), LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int)_optCapBot);

      // Gumballs are null before AddSlidersGumballs and in non-interactive runs, hence the null
      // checks; X follows bottom radius, Y top radius, Z height.
      _gumballs?.AdjustGumballs(_optRadBot.CurrentValue, _optRadTop.CurrentValue, _optH.CurrentValue);
      // Lifts the top-radius gumball to the cone top: with origin (0,0,0), Z direction (0,0,1) and
      // height 5 it sits at (0,0,5).
      _gumballs?.GumballY.SetOrigin(_viewModel.Plane.Origin + _gumballs.GumballZ.DirectionUnitized() * _optH.CurrentValue);
    }

    #endregion

    #region Commandline RunCommand

    /// <summary>
    /// Entry point for RunCommand method
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Any base failure is reported as Failure, not passed through.
      if (base.RunCommand(doc, mode) != Result.Success)
        return Result.Failure;

      // Load the configuration once
      if (_cp == null)
        _cp = TruncatedConeParameters.LoadCurrentConfiguration();

      // Initialize command line options displayed to user
      {
        // AddOptions must run before PopulateCommandLine, which passes the option fields by ref
        // and reads their CurrentValue.
        InitCommandLine(HotkeyTitle(Guid.Empty));
        AddOptions(_cp);
        PopulateCommandLine();
      }

      // Create viewmodel
      _viewModel = new ConeTruncatedViewModel(ref _cp);

      // Only show panel in StandAlone mode
      if (mode == RunMode.Interactive)
      {
        // Panel is shown only for interactive runs; scripted runs work through the command line
        // alone.
        UI.RhinoPanels.ClayControlWpf.ShowHmi(new ConeTruncatedView(_viewModel), HotkeyTitle(Guid.Empty), ImageResources.ICO_CLAYOO_PRIMITIVE_TRUNCATED_CONE);
      }

      // WPF events
      _viewModel.FalseEvent = false;
      // Panel edits reach the command line through this handler; it stays subscribed for the rest
      // of the run.
      _viewModel.PropertyChanged += WpfViewModelPropertyChanged;

      // Only in standalone mode
      if (mode == RunMode.Interactive)
      {
        // Gumballs are created only here, so in scripted runs _gumballs stays null.
        AddSlidersGumballs(_viewModel);
      }

      GetResult result = GetResult.NoResult;

      // Also ends when ProcessCustomMessage returns Cancel or Nothing.
      while (result != GetResult.Cancel && result != GetResult.Nothing)
      {
        result = _commandLine.Get();

        if (result == GetResult.Option)
        {
          // While FalseEvent is true, the setters below do not trigger
          // WpfViewModelPropertyChanged, so option values are not copied back.
          _viewModel.FalseEvent = true;
          _viewModel.DivX = _divXY.CurrentValue;
          _viewModel.DivY = _divY.CurrentValue;
          _viewModel.RadiusTop = _optRadTop.CurrentValue;
          _viewModel.RadiusBot = _optRadBot.CurrentValue;

          // Only the cap list actually chosen changes its field; the other keeps its previous
          // value and is reassigned unchanged.
          if (_commandLine.OptionIndex() == _optCapTopId)
            _optCapTop = (CapMode)_commandLine.Option().CurrentListOptionIndex;
          _viewModel.CapTop = _optCapTop;

          if (_commandLine.OptionIndex() == _optCapBotId)
            _optCapBot = (CapMode)_commandLine.Option().CurrentListOptionIndex;
          _viewModel.CapBot = _optCapBot;

          _viewModel.FalseEvent = false;
          // Height is set after FalseEvent is cleared, so its change runs
          // WpfViewModelPropertyChanged, which copies every value back and posts a custom message.
          _viewModel.Height = _optH.CurrentValue;
        }
        else if (result == GetResult.CustomMessage)
        {
          // The returned result replaces the loop result, so a custom message can end the command.
          result = ProcessCustomMessage();
        }
      }

      // If successfully, finish by adding objects to document
      if (result == GetResult.Nothing)
      {
        // Only the first clay object is added, and it must be a CustomMeshObject for the cast to
        // succeed.
        if(_viewModel?.ClayObjects != null)
          RhinoDoc.ActiveDoc.Objects.AddRhinoObject((CustomMeshObject)_viewModel.ClayObjects[0]);
      }

      // Gumballs are released and cleared before the command ends.
      _gumballs?.Dispose();
      _gumballs = null;

      Dispose();

      // Converts the final GetResult, so a cancelled run yields the base class's mapping for
      // Cancel.
      return GetCommandResult(result);
    }

    /// <summary>
    /// Lower limits: segment counts at least 1, radii and height at least 0.01, enforced by the
    /// Rhino option objects.
    /// </summary>
    private void AddOptions(TruncatedConeParameters cp)
    {
      // Configure all the option values before parsing
      _divY = new OptionInteger(cp.DivY, true, 1);
      _divXY = new OptionInteger(cp.DivX, true, 1);
      _optRadTop = new OptionDouble(cp.RadTop, true, 0.01);
      _optRadBot = new OptionDouble(cp.RadBot, true, 0.01);
      _optH = new OptionDouble(cp.H, true, 0.01);
      // Stored cap ids are integers; the converter maps them to CapMode values.
      _optCapTop = CapModeConverter.GetCapModeValue(cp.CapTopId);
      _optCapBot = CapModeConverter.GetCapModeValue(cp.CapBotId);
    }

    /// <summary>
    /// Creates three length gumballs plus a plane gumball; the handlers below map X, Y and Z to
    /// bottom radius, top radius and height.
    /// </summary>
    private void AddSlidersGumballs(ConeTruncatedViewModel model)
    {
      // Generate the gumballs
      _gumballs = new PrimitiveGumballs(
        model.Plane,
        x: true,
        y: true,
        z: true,
        xMode: Gumball1D.Gumball1DMode.Length,
        yMode: Gumball1D.Gumball1DMode.Length,
        zMode: Gumball1D.Gumball1DMode.Length,
        enablePlaneGumball: true);

      _gumballs.AdjustGumballs(x: model.RadiusBot, y: model.RadiusTop, z: model.Height);
      _gumballs.GumballY.SetOrigin(model.Plane.Origin + _gumballs.GumballZ.DirectionUnitized() * _optH.CurrentValue);

      // Hook up to gumballs events
      _gumballs.GumballPlane.onDragging += GumballPlaneChanged;
      // X, Y and Z handlers are hooked to both dragging and change, so the model updates while
      // dragging and on release.
      _gumballs.GumballX.OnDragging += GumballXChanged;
      _gumballs.GumballX.OnChange += GumballXChanged;
      _gumballs.GumballY.OnDragging += GumballYChanged;
      _gumballs.GumballY.OnChange += GumballYChanged;
      _gumballs.GumballZ.OnChange += GumballZChanged;
      _gumballs.GumballZ.OnDragging += GumballZChanged;
    }

    /// <summary>
    /// Copies every panel value into the command-line options, then wakes the command-line loop.
    /// </summary>
    private void WpfViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Returns early only when FalseEvent marks the change as coming from the command line.
      if (_viewModel != null)
        if (_viewModel.FalseEvent)
          return;

      // Simply update the commandline options
      _divXY.CurrentValue = _viewModel.DivX;
      _divY.CurrentValue = _viewModel.DivY;
      _optRadTop.CurrentValue = _viewModel.RadiusTop;
      _optRadBot.CurrentValue = _viewModel.RadiusBot;
      _optH.CurrentValue = _viewModel.Height;
      _optCapTop = _viewModel.CapTop;
      _optCapBot = _viewModel.CapBot;

      // Posted message makes the pending Get return CustomMessage, which the loop passes to
      // ProcessCustomMessage.
      GetBaseClass.PostCustomMessage(e.PropertyName);
    }

    #endregion

    #region Gumballs event handling

    /// <summary>
    /// Moves the whole cone: X and Z gumballs go to the new origin, Y to the origin raised by the
    /// height.
    /// </summary>
    private void GumballPlaneChanged(object sender, EventArgs e)
    {
      var model = _viewModel;

      model.Plane = _gumballs.GumballPlane.CurrentPlane;

      _gumballs.GumballX.SetOrigin(model.Plane.Origin);
      _gumballs.GumballY.SetOrigin(model.Plane.Origin + _gumballs.GumballZ.DirectionUnitized() * _optH.CurrentValue);
      _gumballs.GumballZ.SetOrigin(model.Plane.Origin);
      GetBaseClass.PostCustomMessage(nameof(ConeTruncatedViewModel.Plane));
    }

    /// <summary>
    /// Each gumball distance becomes a view-model property; its change event then runs
    /// WpfViewModelPropertyChanged.
    /// </summary>
    private void GumballXChanged(object sender, EventArgs e) => _viewModel.RadiusBot = _gumballs.GumballX.Distance;

    private void GumballYChanged(object sender, EventArgs e) => _viewModel.RadiusTop = _gumballs.GumballY.Distance;

    private void GumballZChanged(object sender, EventArgs e) => _viewModel.Height = _gumballs.GumballZ.Distance;

    #endregion
  }
}
