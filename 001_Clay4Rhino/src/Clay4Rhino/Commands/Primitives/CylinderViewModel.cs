/*
 * Holds the cylinder settings for its panel and writes each edit into the shared parameters before
 * raising a change notification. It differs from the cone version by keeping separate top and
 * bottom caps. The constructor converts both integer caps to enums, subscribes PropertyChangedBase
 * and computes an initial preview.
 */
using Clay4Rhino.App;
using Gumballs;
using Rhino.Geometry;

namespace Clay4Rhino.Commands.Primitives;
public sealed class CylinderViewModel : ClayBaseViewModel
{
	internal CylinderParameters parameters;

	/// <summary>
	/// Enum copies of parameters.CapTop and parameters.CapBottom; each setter updates the enum and
	/// the integer together.
	/// </summary>
	private CapMode _capTop;

	private CapMode _capBottom;

	internal CylinderViewModel(ref CylinderParameters parameters)
	{
		this.parameters = parameters;
		_capTop = CapModeConverter.GetCapModeValue(parameters.CapTop);
		_capBottom = CapModeConverter.GetCapModeValue(parameters.CapBottom);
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

	public CapMode CapTop
	{
		get
		{
			return _capTop;
		}
		set
		{
			_capTop = value;
			parameters.CapTop = CapModeConverter.GetIntegerValue(_capTop);
			RaisePropertyChangedEvent(StringTable.GetString(11232));
		}
	}

	/// <summary>
	/// The property is named CapBot, but the field and parameter it writes are both called
	/// CapBottom.
	/// </summary>
	public CapMode CapBot
	{
		get
		{
			return _capBottom;
		}
		set
		{
			_capBottom = value;
			parameters.CapBottom = CapModeConverter.GetIntegerValue(_capBottom);
			RaisePropertyChangedEvent(StringTable.GetString(11452));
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

	/// <summary>
	/// Exposed as DivX and DivY, the names the cone view model uses, while the parameters store
	/// them as SegmentsX and SegmentsY.
	/// </summary>
	public int DivX
	{
		get
		{
			return parameters.SegmentsX;
		}
		set
		{
			parameters.SegmentsX = value;
			RaisePropertyChangedEvent(StringTable.GetString(11185));
		}
	}

	public int DivY
	{
		get
		{
			return parameters.SegmentsY;
		}
		set
		{
			parameters.SegmentsY = value;
			RaisePropertyChangedEvent(StringTable.GetString(11194));
		}
	}

	/// <summary>
	/// Computes the geometry only from parameters, so the cap enums take effect only through the
	/// integers their setters write.
	/// </summary>
	protected override void Compute()
	{
		ComputeResult result = ReplayStateFactory.Compute(parameters);
		SetGeometry(result, null);
	}
}
