/*
 * Runs an interactive cylinder command that keeps radius, height, segment counts and top and
 * bottom cap modes in step between command-line options, a view model over CylinderParameters, and
 * gumballs. RunCommand follows the same sequence as the box command: options from parameters,
 * command line, view model, then panel and gumballs in interactive mode. It loops until Cancel or
 * Nothing and adds the first clay object on Nothing. Caps are list options tracked through the
 * _cap fields and the option indices. Only the X gumball (radius) and the Z gumball (height) are
 * enabled.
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
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Clay4Rhino.Commands.Primitives
{
  [HotKeysDefinition.HotKeysDefinition(
    "7E482D06-6713-4BA2-A1DF-EAD7C38930F0",
    DefaultModes.Normal,
    UiCategory.ClayPrimitive,
    3,
    typeof(ClayooCylinder),
    "Hotkey",
    "HotkeyIcon",
    "HotkeyTitle",
    System.Windows.Forms.Keys.None,
    System.Windows.Forms.Keys.None)]
  [Guid("b133e649-f616-48cf-a08e-8fd50223172e")]
  public sealed class ClayooCylinder : ClayBaseCommand<CylinderViewModel>
  {
    static ClayooCylinder _instance;
    /// <summary>
    /// Cap modes live here rather than in option objects; PopulateCommandLine uses them as the list
    /// defaults, and the loop and handler update them.
    /// </summary>
    CapMode _cap;
    CapMode _capBot;

    OptionInteger _divX;
    OptionInteger _divY;
    PrimitiveGumballs _gumballs;

    /// <summary>
    /// Indices returned by AddOptionList, compared with OptionIndex to tell which cap list the user
    /// picked.
    /// </summary>
    int _listOptionCap;
    int _listOptionCapBottom;

    CylinderParameters _parameters;

    OptionDouble _optionRad;
    OptionDouble _optionHeight;

    public ClayooCylinder()
    {
      _instance = this;
    }

    public static ClayooCylinder Instance => _instance;

    public override string EnglishName => Localization.Common._ClayCylinder;

    public override string LocalName => Localization.Localize._ClayCylinder;

    public override bool ShowPanel => true;

    public static void Hotkey()
    {
      var s = StringTable.GetString(9510) + Localization.Common._ClayCylinder;
      RunScriptHelper.Run(s, true, "");
    }

    public static Bitmap HotkeyIcon(Guid guid)
    {
      return ImageResources.ICO_CLAYOO_PRIMITIVE_CYLINDER;
    }

    public static string HotkeyTitle(Guid guid)
    {
      return Localization.Localize.cCylinder;
    }

    /// <summary>
    /// The cap lists preselect the entry at (int)_cap, so CapMode values are used directly as
    /// positions in the localized pair list. The Y size passed to AdjustGumballs is 0 because the
    /// cylinder has no separate Y extent.
    /// </summary>
    protected override void PopulateCommandLine()
    {
      _commandLine.ClearCommandOptions();
      var cx = _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sRadius), ref _optionRad);
      _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sHeight), ref _optionHeight);
      var cz = _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments), ref _divX);
      var cf = _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments_Z), ref _divY);

      _listOptionCap = _commandLine.AddOptionList(
        new LocalizeStringPair(StringTable.GetString(11232), ToCommandLineName(Localization.Localize.sCap_Top)),
        LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int) _cap);
      _listOptionCapBottom = _commandLine.AddOptionList(
        new LocalizeStringPair(StringTable.GetString(11245), ToCommandLineName(Localization.Localize.sCap_Bottom)),
        LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int) _capBot
        );

      _gumballs?.AdjustGumballs(_optionRad.CurrentValue, 0, _optionHeight.CurrentValue);
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (base.RunCommand(doc, mode) != Result.Success)
        return Result.Failure;

      if (_parameters == null) _parameters = CylinderParameters.FromRhinoDefaults();

      InitCommandLine(Localization.Localize.cCylinder);
      InitCommandLineOptions(_parameters);
      PopulateCommandLine();

      _viewModel = new CylinderViewModel(ref _parameters);

      // The panel is shown only in interactive runs, like the gumballs below.
      if (mode == RunMode.Interactive)
        ClayControlWpf.ShowHmi(new CylinderView(_viewModel), Localization.Localize.cCylinder,
          ImageResources.ICO_CLAYOO_PRIMITIVE_CYLINDER);

      if (mode == RunMode.Interactive)
      {
        _gumballs = new PrimitiveGumballs(_viewModel.Plane,
          true, false, true,
          Gumball1D.Gumball1DMode.Length, Gumball1D.Gumball1DMode.Length, Gumball1D.Gumball1DMode.Length, true);
        // Gumballs start from the view model's radius and height rather than from the option
        // objects.
        _gumballs.AdjustGumballs(_viewModel.Radius, 0, _viewModel.Height);

        HookEventsGumballs();
      }

      _viewModel.FalseEvent = false;
      _viewModel.PropertyChanged += _viewModel_PropertyChanged;

      var res = GetResult.NoResult;
      while (res != GetResult.Cancel && res != GetResult.Nothing)
      {
        res = _commandLine.Get();
        if (res == GetResult.Option) // Receiving an option
        {
          // FalseEvent suppresses the handler for every assignment up to CapTop. It is cleared
          // before CapBot, so one handler call syncs the options and posts a custom message.
          _viewModel.FalseEvent = true;
          _viewModel.DivX = _divX.CurrentValue;
          _viewModel.DivY = _divY.CurrentValue;
          _viewModel.Radius = _optionRad.CurrentValue;
          _viewModel.Height = _optionHeight.CurrentValue;
          // A cap mode changes only when its own list was picked. The selected index is cast
          // straight to CapMode; for example, picking the second entry gives index 1 and CapMode
          // value 1.
          if (_commandLine.OptionIndex() == _listOptionCap)
            _cap = (CapMode) _commandLine.Option().CurrentListOptionIndex;
          _viewModel.CapTop = _cap;
          if (_commandLine.OptionIndex() == _listOptionCapBottom)
            _capBot = (CapMode) _commandLine.Option().CurrentListOptionIndex;
          _viewModel.FalseEvent = false;
          _viewModel.CapBot = _capBot;
        }
        else if (res == GetResult.CustomMessage)
        {
          res = ProcessCustomMessage();
        }
      }

      if (res == GetResult.Nothing)
        if (_viewModel?.ClayObjects != null)
          RhinoDoc.ActiveDoc.Objects.AddRhinoObject((CustomMeshObject) _viewModel.ClayObjects[0]);

      _gumballs?.Dispose();
      _gumballs = null;
      Dispose();

      return GetCommandResult(res);
    }

    /// <summary>
    /// Segment counts have a lower limit of 1 and sizes 0.01. Cap values from the parameters go
    /// through CapModeConverter to become CapMode.
    /// </summary>
    private void InitCommandLineOptions(CylinderParameters parameters)
    {
      _divX = new OptionInteger(parameters.SegmentsX, true, 1);
      _divY = new OptionInteger(parameters.SegmentsY, true, 1);

      _optionRad = new OptionDouble(parameters.Radius, true, 0.01);
      _optionHeight = new OptionDouble(parameters.Height, true, 0.01);

      _cap = CapModeConverter.GetCapModeValue(parameters.CapTop);
      _capBot = CapModeConverter.GetCapModeValue(parameters.CapBottom);
    }

    /// <summary>
    /// Unlike the box handler, this reads the view model's properties directly. It also saves both
    /// caps, so the next PopulateCommandLine preselects them.
    /// </summary>
    void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (_viewModel?.FalseEvent == true) // Event launched by a command line modification. No need of updating
        return;

      _divX.CurrentValue = _viewModel.DivX;
      _divY.CurrentValue = _viewModel.DivY;
      _optionRad.CurrentValue = _viewModel.Radius;
      _optionHeight.CurrentValue = _viewModel.Height;

      _cap = _viewModel.CapTop;
      _capBot = _viewModel.CapBot;

      GetBaseClass.PostCustomMessage(e.PropertyName);
    }

    #region Gumball methods

    void HookEventsGumballs()
    {
      _gumballs.GumballPlane.onDragging += GumballPlane_onDragging;

      _gumballs.GumballX.OnDragging += GumballX_OnDragging;
      _gumballs.GumballX.OnChange += GumballX_OnDragging;
      _gumballs.GumballZ.OnChange += GumballZ_OnDragging;
      _gumballs.GumballZ.OnDragging += GumballZ_OnDragging;
    }

    void GumballPlane_onDragging(object sender, EventArgs e)
    {
      _viewModel.Plane = _gumballs.GumballPlane.CurrentPlane;

      _gumballs.GumballX.SetOrigin(_viewModel.Plane.Origin);
      _gumballs.GumballZ.SetOrigin(_viewModel.Plane.Origin);
    }

    /// <summary>
    /// No tolerance check here, so every drag or change event writes the gumball distance as the
    /// radius.
    /// </summary>
    void GumballX_OnDragging(object sender, EventArgs e)
    {
      _viewModel.Radius = _gumballs.GumballX.Distance;
    }

    /// <summary>
    /// Writes the Z gumball's distance as the height on every drag or change event, again with no
    /// tolerance check.
    /// </summary>
    void GumballZ_OnDragging(object sender, EventArgs e)
    {
      _viewModel.Height = _gumballs.GumballZ.Distance;
    }

    #endregion
  }
}
