/*
 * Wraps a TruncatedConeParameters object for WPF binding. Every setter writes into that object and
 * raises a change event named after the property. Cap modes are kept both as enum fields and as
 * integer ids in the parameters. Compute passes the parameters to ReplayStateFactory and sets the
 * result as the displayed geometry.
 */
using Rhino.Geometry;
using Rhino.DocObjects;
using Clay4Rhino.App;
using Gumballs;

namespace Clay4Rhino.Commands.Primitives
{
  public sealed class ConeTruncatedViewModel : ClayBaseViewModel
  {
    internal TruncatedConeParameters parameters;
    private CapMode _capTop;
    private CapMode _capBot;

    /// <summary>
    /// Takes the parameters the command holds, converts the stored cap ids to enum values, enables
    /// display and computes the first geometry.
    /// </summary>
    internal ConeTruncatedViewModel(ref TruncatedConeParameters cp)
    {
      parameters = cp;
      _capTop = CapModeConverter.GetCapModeValue(cp.CapTopId);
      _capBot = CapModeConverter.GetCapModeValue(cp.CapBotId);

      EnableDisplay(true);
      // Subscribed before Compute so base-class change handling is in place for later edits.
      PropertyChanged += PropertyChangedBase;
      Compute();
    }

    public Plane Plane
    {
      get => parameters.Plane;
      set
      {
        parameters.Plane = value;
        RaisePropertyChangedEvent("Plane");
      }
    }

    public double RadiusTop
    {
      get => parameters.RadTop;
      set
      {
        parameters.RadTop = value;
        RaisePropertyChangedEvent("RadiusTop");
      }
    }

    public CapMode CapTop
    {
      get => _capTop;
      set
      {
        _capTop = value;
        // Keeps the integer id in the parameters matched to the enum, so saved and computed
        // parameters see the same cap mode.
        parameters.CapTopId = CapModeConverter.GetIntegerValue(_capTop);
        RaisePropertyChangedEvent("CapTop");
      }
    }

    public CapMode CapBot
    {
      get => _capBot;
      set
      {
        _capBot = value;
        parameters.CapBotId = CapModeConverter.GetIntegerValue(_capBot);
        RaisePropertyChangedEvent("CapBot");
      }
    }

    public double RadiusBot
    {
      get => parameters.RadBot;
      set
      {
        parameters.RadBot = value;
        RaisePropertyChangedEvent("RadiusBot");
      }
    }

    public double Height
    {
      get => parameters.H;
      set
      {
        parameters.H = value;
        RaisePropertyChangedEvent("Height");
      }
    }

    public int DivX
    {
      get => parameters.DivX;
      set
      {
        parameters.DivX = value;
        RaisePropertyChangedEvent("DivX");
      }
    }

    public int DivY
    {
      get => parameters.DivY;
      set
      {
        parameters.DivY = value;
        RaisePropertyChangedEvent("DivY");
      }
    }

    /// <summary>
    /// Second argument of SetGeometry is always null here.
    /// </summary>
    protected override void Compute()
    {
      var result = ReplayStateFactory.Compute(parameters);
      SetGeometry(result, null);
    }
  }
}
