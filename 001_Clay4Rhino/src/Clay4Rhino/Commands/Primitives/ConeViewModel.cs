/*
 * Holds the cone settings edited by the cone command and its panel. Each setter writes into the
 * shared parameters object and raises a change notification keyed by a string-table name. The
 * constructor subscribes PropertyChangedBase and runs Compute once, so a preview exists before any
 * edit. Compute hands the parameters to ReplayStateFactory and shows the result.
 */
using Clay4Rhino.App;
using Gumballs;
using Rhino.Geometry;

namespace Clay4Rhino.Commands.Primitives;
public sealed class ConeViewModel : ClayBaseViewModel
{
    /// <summary>
    /// The parameters object passed in by the command; every setter except the cap's enum copy
    /// writes here.
    /// </summary>
    internal ConeParameters parameters;

    private CapMode _cap;

    internal ConeViewModel(ref ConeParameters parameters)
    {
        this.parameters = parameters;
        _cap = CapModeConverter.GetCapModeValue(parameters.Cap);
        EnableDisplay(true);
        PropertyChanged += PropertyChangedBase;
        Compute();
    }

    /// <summary>
    /// Kept twice, as the enum in _cap and as an integer in parameters.Cap, and the setter updates
    /// both together.
    /// </summary>
    public CapMode Cap
    {
        get
        {
            return _cap;
        }
        set
        {
            _cap = value;
            parameters.Cap = CapModeConverter.GetIntegerValue(_cap);
            RaisePropertyChangedEvent(StringTable.GetString(11618));
        }
    }

    public int DivY
    {
        get
        {
            return parameters.DivY;
        }
        set
        {
            parameters.DivY = value;
            RaisePropertyChangedEvent(StringTable.GetString(11194));
        }
    }

    public int DivX
    {
        get
        {
            return parameters.DivX;
        }
        set
        {
            parameters.DivX = value;
            RaisePropertyChangedEvent(StringTable.GetString(11185));
        }
    }

    public double Height
    {
        get
        {
            return parameters.Height;
        }
        set
        {
            parameters.Height = value;
            RaisePropertyChangedEvent(StringTable.GetString(11484));
        }
    }

    public double Radius
    {
        get
        {
            return parameters.Radius;
        }
        set
        {
            parameters.Radius = value;
            RaisePropertyChangedEvent(StringTable.GetString(11625));
        }
    }

    public Plane Plane
    {
        get
        {
            return parameters.Plane;
        }
        set
        {
            parameters.Plane = value;
            RaisePropertyChangedEvent(StringTable.GetString(11212));
        }
    }

    /// <summary>
    /// Builds the geometry only from the current parameters; no other view-model state is read.
    /// </summary>
    protected override void Compute()
    {
        ComputeResult result = ReplayStateFactory.Compute(parameters);
        SetGeometry(result, null);
    }
}
