/*
 * Runs an interactive box command that keeps the box's sizes and segment counts in step across
 * three places: command-line options, a view model built over the shared BoxParameters, and
 * viewport gumballs. RunCommand builds the options from the parameters, which come from defaults
 * when none exist yet. It then fills the command line and creates the view model. In interactive
 * mode it also shows a panel and gumballs. It loops on command-line input until Cancel or Nothing.
 * Option input is pushed into the view model, panel edits are copied back to the options, and
 * gumball drags write to the view model. Only Nothing adds the first clay object to the document.
 */
using System;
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
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Clay4Rhino.Commands.Primitives
{
  [Guid("faa80eaf-9b5a-485c-a8a4-a4e749744277")]
  [HotKeysDefinition.HotKeysDefinition(
    "05BBAACE-7F36-49E7-B437-6978ADCC845B",
    DefaultModes.Normal,
    UiCategory.ClayPrimitive,
    1,
    typeof(ClayooBox),
    "Hotkey",
    "HotkeyIcon",
    "HotkeyTitle",
    System.Windows.Forms.Keys.None,
    System.Windows.Forms.Keys.None)]
#pragma warning disable 618
  public sealed class ClayooBox : ClayBaseCommand<BoxViewModel>
  {
    /// <summary>
    /// Set by the constructor, so Instance returns the most recently constructed command.
    /// </summary>
    static ClayooBox _instance;
    /// <summary>
    /// Recreated by InitCommandLineOptions on each run; they are fields so that
    /// AddOptionInteger/AddOptionDouble can bind them by ref and the handlers can read and write
    /// CurrentValue.
    /// </summary>
    OptionInteger _divX;
    OptionInteger _divY;
    OptionInteger _divZ;
    PrimitiveGumballs _gumballs;

    BoxParameters _parameters;

    OptionDouble _optionSizeX;
    OptionDouble _optionSizeY;
    OptionDouble _optionSizeZ;

    public ClayooBox()
    {
      _instance = this;
    }

    ///<summary>The only instance of the box command.</summary>
    public static ClayooBox Instance => _instance;

    public override string EnglishName => Localization.Common._ClayBox;

    public override string LocalName => Localization.Localize._ClayBox;

    public override bool ShowPanel => true;

    /// <summary>
    /// Runs the command by script: string table entry 9510 followed by the English command name.
    /// </summary>
    public static void Hotkey()
    {
      var s = StringTable.GetString(9510) + Localization.Common._ClayBox;
      RunScriptHelper.Run(s, true, "");
    }

    public static Bitmap HotkeyIcon(Guid guid)
    {
      return ImageResources.ICO_CLAYOO_PRIMITIVE_BOX;
    }

    public static string HotkeyTitle(Guid guid)
    {
      return Localization.Localize.cBox;
    }

    /// <summary>
    /// Needs the option fields already created by InitCommandLineOptions, since it reads their
    /// CurrentValue. Options are cleared first, so calling it again does not duplicate them. The
    /// null-conditional skips resizing while no gumballs exist, for example before RunCommand
    /// creates them or in non-interactive runs.
    /// </summary>
    protected override void PopulateCommandLine()
    {
      _commandLine.ClearCommandOptions();
      _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sSize_X), ref _optionSizeX);
      _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sSize_Y), ref _optionSizeY);
      var cx = _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sSize_Z), ref _optionSizeZ);
      _gumballs?.AdjustGumballs(_optionSizeX.CurrentValue, _optionSizeY.CurrentValue, _optionSizeZ.CurrentValue);

      _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments_X), ref _divX);
      var cz = _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments_Y), ref _divY);
      var cf = _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments_Z), ref _divZ);
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Any non-success from the base maps to Failure.
      if (base.RunCommand(doc, mode) != Result.Success)
        return Result.Failure;

      if (_parameters == null) _parameters = BoxParameters.FromRhinoDefaults();

      InitCommandLine(HotkeyTitle(Guid.Empty));
      InitCommandLineOptions(_parameters);
      PopulateCommandLine();

      _viewModel = new BoxViewModel(ref _parameters);


      if (mode == RunMode.Interactive)
        ClayControlWpf.ShowHmi(new BoxView(_viewModel), HotkeyTitle(Guid.Empty), HotkeyIcon(Guid.Empty));

      // Cleared before subscribing so panel-originated changes reach the handler and are mirrored
      // into the options.
      _viewModel.FalseEvent = false;
      _viewModel.PropertyChanged += _viewModel_PropertyChanged;

      if (mode == RunMode.Interactive)
      {
        _gumballs = new PrimitiveGumballs(_viewModel.Plane,
          true, true, true,
          Gumball1D.Gumball1DMode.LengthFromMiddle, Gumball1D.Gumball1DMode.LengthFromMiddle,
          Gumball1D.Gumball1DMode.LengthFromMiddle, true);
        // Gumballs start at the option values, which InitCommandLineOptions has just copied from
        // the parameters.
        _gumballs.AdjustGumballs(_optionSizeX.CurrentValue, _optionSizeY.CurrentValue, _optionSizeZ.CurrentValue);
        HookEventsGumballs();

        RhinoDoc.ActiveDoc.Views.Redraw();
      }

      var res = GetResult.NoResult;

      // Cancel or Nothing are the only exits; Nothing is treated as acceptance below.
      while (res != GetResult.Cancel && res != GetResult.Nothing)
      {
        res = _commandLine.Get();
        if (res == GetResult.Option) // Receiving an option
        {
          // With FalseEvent true, the handler returns early for the first five assignments. It is
          // cleared before Z, so the handler runs for the Z change, copies the parameters back
          // into the options and posts a custom message.
          _viewModel.FalseEvent = true;
          _viewModel.DivX = _divX.CurrentValue;
          _viewModel.DivY = _divY.CurrentValue;
          _viewModel.DivZ = _divZ.CurrentValue;
          _viewModel.X = _optionSizeX.CurrentValue;
          _viewModel.Y = _optionSizeY.CurrentValue;
          _viewModel.FalseEvent = false;
          _viewModel.Z = _optionSizeZ.CurrentValue;
        }
        else if (res == GetResult.CustomMessage)
        {
          // The message result replaces res, so processing a custom message can itself end the
          // loop.
          res = ProcessCustomMessage();
        }
      }

      // Only acceptance commits, adding the first clay object as a CustomMeshObject; on Cancel
      // nothing is added.
      if (res == GetResult.Nothing)
        if (_viewModel?.ClayObjects != null)
          RhinoDoc.ActiveDoc.Objects.AddRhinoObject((CustomMeshObject) _viewModel.ClayObjects[0]);

      // Nulled after disposal so PopulateCommandLine's null check skips the gumballs after the
      // run.
      _gumballs?.Dispose();
      _gumballs = null;

      Dispose();

      return GetCommandResult(res);
    }

    /// <summary>
    /// The lower limits keep segment counts at 1 or more and each size at 0.01 or more.
    /// </summary>
    void InitCommandLineOptions(BoxParameters parameters)
    {
      // Classic values
      _divX = new OptionInteger(parameters.DivX, true, 1);
      _divY = new OptionInteger(parameters.DivY, true, 1);
      _divZ = new OptionInteger(parameters.DivZ, true, 1);

      _optionSizeX = new OptionDouble(parameters.X, true, 0.01);
      _optionSizeY = new OptionDouble(parameters.Y, true, 0.01);
      _optionSizeZ = new OptionDouble(parameters.Z, true, 0.01);
    }

    /// <summary>
    /// Handles edits from the panel. It copies all six parameter values into the options so the
    /// command line shows them, then posts a custom message that makes _commandLine.Get return
    /// CustomMessage in the RunCommand loop.
    /// </summary>
    void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      var boxViewModel = sender as BoxViewModel;
      if (boxViewModel == null)
        return;

      if (boxViewModel.FalseEvent) // Event launched by a command line modification. No need of updating
        return;

      var parameters = boxViewModel.Parameters;

      _divX.CurrentValue = parameters.DivX;
      _divY.CurrentValue = parameters.DivY;
      _divZ.CurrentValue = parameters.DivZ;

      _optionSizeX.CurrentValue = parameters.X;
      _optionSizeY.CurrentValue = parameters.Y;
      _optionSizeZ.CurrentValue = parameters.Z;
      GetBaseClass.PostCustomMessage(e.PropertyName);
    }

    #region Gumball methods

    /// <summary>
    /// Each axis gumball routes both dragging and change events to one handler, so live drags and
    /// finished changes both update the size.
    /// </summary>
    void HookEventsGumballs()
    {
      _gumballs.GumballPlane.onDragging += GumballPlane_onDragging;

      _gumballs.GumballX.OnDragging += GumballX_OnDragging;
      _gumballs.GumballX.OnChange += GumballX_OnDragging;
      _gumballs.GumballY.OnDragging += GumballY_OnDragging;
      _gumballs.GumballY.OnChange += GumballY_OnDragging;
      _gumballs.GumballZ.OnDragging += GumballZ_OnDragging;
      _gumballs.GumballZ.OnChange += GumballZ_OnDragging;
    }

    /// <summary>
    /// Moving the plane moves the box and re-anchors all three axis gumballs at the new origin.
    /// </summary>
    void GumballPlane_onDragging(object sender, EventArgs e)
    {
      _viewModel.Plane = _gumballs.GumballPlane.CurrentPlane;

      _gumballs.GumballX.SetOrigin(_viewModel.Plane.Origin);
      _gumballs.GumballY.SetOrigin(_viewModel.Plane.Origin);
      _gumballs.GumballZ.SetOrigin(_viewModel.Plane.Origin);
    }

    void GumballX_OnDragging(object sender, EventArgs e)
    {
      // Changes no larger than ten times the model tolerance are ignored. For example, with a
      // tolerance of 0.001, a drag of 0.005 is dropped and 0.02 is applied. This avoids a
      // property-changed round trip for negligible moves.
      if (Math.Abs(_viewModel.X - _gumballs.GumballX.Distance) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance*10)
        _viewModel.X = _gumballs.GumballX.Distance;
    }

    void GumballY_OnDragging(object sender, EventArgs e)
    {
      if (Math.Abs(_viewModel.Y - _gumballs.GumballY.Distance) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance*10)
        _viewModel.Y = _gumballs.GumballY.Distance;
    }

    void GumballZ_OnDragging(object sender, EventArgs e)
    {
      if (Math.Abs(_viewModel.Z - _gumballs.GumballZ.Distance) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance*10)
        _viewModel.Z = _gumballs.GumballZ.Distance;
    }
    #endregion
  }
}
