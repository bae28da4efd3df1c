/*
 * Runs an interactive cone command that previews a clay cone and adds it to the document. It reads
 * stored cone parameters, copies them into command-line options and builds a ConeViewModel that
 * computes the preview. In interactive mode it also shows a WPF panel and gumballs for the plane,
 * radius and height. Changes go both ways: option picks are pushed into the view model with
 * FalseEvent raised, and panel edits update the options and post a custom message that wakes the
 * Get loop. Gumball drags write the plane, radius or height straight into the view model. The loop
 * ends on Cancel or Nothing, and on Nothing the first computed clay object is added before the
 * gumballs and the command are disposed.
 */
using Clay4Rhino.App;
using Clay4Rhino.UI.CustomUserControls;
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
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Clay4Rhino.Commands.Primitives;
[HotKeysDefinition.HotKeysDefinition("0BC719D0-6B23-4A3E-BB2C-7B9570834FA2", DefaultModes.AllModes, UiCategory.Widget, 4, typeof(ClayooCone), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
[System.Runtime.InteropServices.Guid("1a61ce10-1ee6-4e6c-b21d-69e6e7ec256e")]
public sealed class ClayooCone : ClayBaseCommand<ConeViewModel>
{
	/// <summary>
	/// Set in the constructor, so Instance returns the most recently constructed command.
	/// </summary>
	private static ClayooCone _instance;

	/// <summary>
	/// Held apart from the options because a list option only stores an index; CapModeConverter
	/// converts it to and from the integer in the parameters.
	/// </summary>
	private CapMode _capMode;

	/// <summary>
	/// Index returned by AddOptionList, compared with OptionIndex() in the loop to detect that the
	/// cap list was the option picked.
	/// </summary>
	private int _capOptionIndex;

	private OptionInteger _divYOption;

	private OptionInteger _divXOption;

	/// <summary>
	/// Stays null in non-interactive runs, which is why PopulateCommandLine uses the
	/// null-conditional call.
	/// </summary>
	private PrimitiveGumballs _gumballs;
    private ConeParameters _parameters;
    private OptionDouble _radiusOption;

	private OptionDouble _heightOption;

    public ClayooCone()
    {
        _instance = this;
    }

    public static ClayooCone Instance => _instance;

	public override string EnglishName => Localization.Common._ClayCone;

	public override string LocalName => Localization.Localize._ClayCone;

	public override bool ShowPanel => true;

	public static void Hotkey()
	{
		RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClayCone, true, "");
	}

	public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
	{
		return ImageResources.ICO_CLAYOO_PRIMITIVE_CONE;
	}

	public static string HotkeyTitle(Guid guid)
	{
		return Localization.Localize.cCone;
	}

	/// <summary>
	/// Must run after InitOptions, since it passes the option fields by ref and reads their
	/// CurrentValue.
	/// </summary>
	protected override void PopulateCommandLine()
	{
		_commandLine.ClearCommandOptions();
		_commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sRadius), ref _radiusOption);
		_ = _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sHeight), ref _heightOption);
		_ = _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments), ref _divXOption);
		_ = _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments_Z), ref _divYOption);
		// The default index is the current CapMode cast to int, and the loop casts the picked
		// index back to CapMode, so the enum values must match the order of the localized pairs.
		_capOptionIndex = _commandLine.AddOptionList(new LocalizeStringPair(StringTable.GetString(11618), ToCommandLineName(Localization.Localize.sCap)), (IEnumerable<LocalizeStringPair>)LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int)_capMode);
        _gumballs?.AdjustGumballs(_radiusOption.CurrentValue, 0.0, _heightOption.CurrentValue);
	}

	protected override Result RunCommand(RhinoDoc doc, RunMode mode)
	{
		if (base.RunCommand(doc, mode) != Result.Success)
		{
			return Result.Failure;
		}
		// Parameters are read only when none are held; otherwise the values held from an earlier
		// run are reused.
		if (_parameters is null)
		{
			_parameters = ConeParameters.ReadParameters();
		}
		InitCommandLine(HotkeyTitle(Guid.Empty));
        InitOptions(_parameters);
		PopulateCommandLine();
		_viewModel = new ConeViewModel(ref _parameters);
		if (mode == RunMode.Interactive)
		{
			ClayControlWpf.ShowHmi(new ConeView(_viewModel), HotkeyTitle(Guid.Empty), ImageResources.ICO_CLAYOO_PRIMITIVE_CONE);
		}
		if (mode == RunMode.Interactive)
		{
			// The radius gumball feeds both its drag and change events into OnRadiusChanged, so
			// the radius follows the handle live; height works the same way.
			_gumballs = new PrimitiveGumballs(_viewModel.Plane, true, false, true, Gumballs.Gumball1D.Gumball1DMode.Length, Gumballs.Gumball1D.Gumball1DMode.Length, Gumballs.Gumball1D.Gumball1DMode.Length, true);
			_gumballs.AdjustGumballs(_viewModel.Radius, 0.0, _viewModel.Height);
			_gumballs.GumballPlane.onDragging += OnPlaneDragging;
			_gumballs.GumballX.OnDragging += OnRadiusChanged;
			_gumballs.GumballX.OnChange += OnRadiusChanged;
			_gumballs.GumballZ.OnChange += OnHeightChanged;
			_gumballs.GumballZ.OnDragging += OnHeightChanged;
		}
		// Cleared before subscribing so that panel edits reach OnViewModelPropertyChanged.
		_viewModel.FalseEvent = false;
		_viewModel.PropertyChanged += OnViewModelPropertyChanged;
		GetResult result = GetResult.NoResult;
		// Nothing is returned when the user presses Enter with no input, which commits; Cancel
		// leaves without adding anything.
		while (result != GetResult.Cancel && result != GetResult.Nothing)
		{
			result = _commandLine.Get();
			if (result == GetResult.Option)
			{
				// FalseEvent stays true across these four assignments so
				// OnViewModelPropertyChanged returns early instead of copying values back and
				// posting custom messages into this loop.
				_viewModel.FalseEvent = true;
				_viewModel.DivX = _divXOption.CurrentValue;
				_viewModel.DivY = _divYOption.CurrentValue;
				_viewModel.Radius = _radiusOption.CurrentValue;
				_viewModel.Height = _heightOption.CurrentValue;
				_viewModel.FalseEvent = false;
				// The cap mode only changes when the cap list itself was picked; other options
				// keep the previous _capMode.
				if (_commandLine.OptionIndex() == _capOptionIndex)
				{
					_capMode = (CapMode)_commandLine.Option().CurrentListOptionIndex;
				}
				// Set after FalseEvent is cleared, so this assignment does pass through
				// OnViewModelPropertyChanged.
				_viewModel.Cap = _capMode;
			}
			else if (result == GetResult.CustomMessage)
			{
				// Custom messages come from OnViewModelPropertyChanged, and the result returned
				// here can end the loop.
				result = ProcessCustomMessage();
			}
		}
		if (result == GetResult.Nothing && _viewModel?.ClayObjects != null)
		{
			RhinoDoc.ActiveDoc.Objects.AddRhinoObject((CustomMeshObject)_viewModel.ClayObjects[0]);
		}
		_gumballs?.Dispose();
		_gumballs = null;
		Dispose();
		return GetCommandResult(result);
	}
    /// <summary>
    /// The true flags set lower limits: segment counts cannot go below 1, and radius and height
    /// cannot go below 0.01.
    /// </summary>
    private void InitOptions(ConeParameters parameters)
    {
        _divYOption = new OptionInteger(parameters.DivY, true, 1);
        _divXOption = new OptionInteger(parameters.DivX, true, 1);
        _radiusOption = new OptionDouble(parameters.Radius, true, 0.01);
        _heightOption = new OptionDouble(parameters.Height, true, 0.01);
        _capMode = CapModeConverter.GetCapModeValue(parameters.Cap);
    }

    /// <summary>
    /// Copies every view-model value into the options and posts the property name as a custom
    /// message, which makes the waiting Get() return CustomMessage.
    /// </summary>
    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_viewModel != null)
        {
            if (_viewModel.FalseEvent)
            {
                return;
            }
        }
        _divXOption.CurrentValue = _viewModel.DivX;
        _divYOption.CurrentValue = _viewModel.DivY;
        _radiusOption.CurrentValue = _viewModel.Radius;
        _heightOption.CurrentValue = _viewModel.Height;
        _capMode = _viewModel.Cap;
        GetBaseClass.PostCustomMessage(e.PropertyName);
    }

    /// <summary>
    /// Keeps the radius and height gumballs anchored at the origin of the dragged plane.
    /// </summary>
    private void OnPlaneDragging(object sender, EventArgs e)
    {
        ConeViewModel viewModel = _viewModel;
        viewModel.Plane = _gumballs.GumballPlane.CurrentPlane;
        _gumballs.GumballX.SetOrigin(viewModel.Plane.Origin);
        _gumballs.GumballZ.SetOrigin(viewModel.Plane.Origin);
    }

    private void OnRadiusChanged(object sender, EventArgs e)
    {
        _viewModel.Radius = _gumballs.GumballX.Distance;
    }

    private void OnHeightChanged(object sender, EventArgs e)
    {
        _viewModel.Height = _gumballs.GumballZ.Distance;
    }
}
