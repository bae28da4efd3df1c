/*
 * Holds the torus settings for its panel; each setter writes into the shared parameters and raises
 * a change notification keyed by a string-table name. Unlike the cone and cylinder, it has no cap
 * state. The constructor subscribes PropertyChangedBase and computes an initial preview from the
 * parameters.
 */
using Gumballs;
using Rhino.Geometry;

namespace Clay4Rhino.Commands.Primitives;
public sealed class TorusViewModel : ClayBaseViewModel
{
    internal TorusParameters parameters;

    internal TorusViewModel(ref TorusParameters parameters)
    {
        this.parameters = parameters;
        EnableDisplay(enable: true);
        PropertyChanged += PropertyChangedBase;
        Compute();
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

    public double Thick
    {
        get
        {
            return parameters.Thick;
        }
        set
        {
            parameters.Thick = value;
            RaisePropertyChangedEvent(StringTable.GetString(11776));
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

    /// <summary>
    /// Segments maps onto parameters.DivX, and FacesOnSegment maps onto parameters.DivY.
    /// </summary>
    public int Segments
    {
        get
        {
            return parameters.DivX;
        }
        set
        {
            parameters.DivX = value;
            RaisePropertyChangedEvent(StringTable.GetString(11787));
        }
    }

    public int FacesOnSegment
    {
        get
        {
            return parameters.DivY;
        }
        set
        {
            parameters.DivY = value;
            RaisePropertyChangedEvent(StringTable.GetString(11804));
        }
    }

    /// <summary>
    /// Same path as the other primitives: the parameters go to ReplayStateFactory and the result is
    /// passed to SetGeometry.
    /// </summary>
    protected override void Compute()
    {
        ComputeResult result = ReplayStateFactory.Compute(parameters);
        SetGeometry(result, null);
    }
}
