/*
 * Exposes the shared CreateBy2CurvesParameters as bindable properties for the panel and the
 * command line. Each setter writes straight into the parameters and raises a change named after
 * the property, which the command listens to in order to sync its options. Cap modes are also held
 * as enum fields and converted to the integer indices the parameters store. The constructor
 * computes the geometry once, and Compute rebuilds it through ReplayStateFactory from the current
 * parameters.
 */
using Clay4Rhino.App;
using ClayKernel.Parameters;
using Gumballs;

namespace Clay4Rhino.Commands.Creation
{
	#region CreateBy2CurvesViewModel
	public sealed class CreateBy2CurvesViewModel : ClayBaseViewModel
	{
		//These need to be here because they're a bit confusing. CommandLine CapMode is stored as a unit/int for some reason. CapMode mode is stored as an enum.
		CapMode _capModeStart;
		CapMode _capModeEnd;
		/// <summary>
		/// The same object the command keeps in its _parameters field, so setter writes are visible
		/// there too.
		/// </summary>
		readonly CreateBy2CurvesParameters _parameters;

		#region Constructors
		internal CreateBy2CurvesViewModel(ref CreateBy2CurvesParameters parameters)
		{
			_parameters = parameters;

			// Enum copies of the stored cap indices, turned back into integers by the CapStart and
			// CapEnd setters.
			_capModeStart = CapModeConverter.GetCapModeValue(parameters.StartIndex);
			_capModeEnd = CapModeConverter.GetCapModeValue(parameters.EndIndex);

			// Display is enabled and PropertyChangedBase subscribed before the first Compute runs.
			EnableDisplay(true);
			this.PropertyChanged += PropertyChangedBase;

			//Run our initial computation
			Compute();
		}
		#endregion

		#region Properties
		public int Divisions
		{
			get
			{
				return Parameters.SegmentCount;
			}
			set
			{
				Parameters.SegmentCount = value;
				RaisePropertyChangedEvent("Divisions");
			}
		}
		public int Sides
		{
			get
			{
				return Parameters.PointCount;
			}
			set
			{
				Parameters.PointCount = value;
				RaisePropertyChangedEvent("Sides");
			}
		}
		public double Height
		{
			get
			{
				return Parameters.StartParameter;
			}
			set
			{
				Parameters.StartParameter = value;
				RaisePropertyChangedEvent("Height");
			}
		}
		public bool Symmetry
		{
			get
			{
				return Parameters.UseCurveDirection;
			}
			set
			{
				Parameters.UseCurveDirection = value;
				RaisePropertyChangedEvent("Symmetry");
			}
		}
		public bool FlipCurve1
		{
			get
			{
				return Parameters.IsSymmetric;
			}
			set
			{
				Parameters.IsSymmetric = value;
				RaisePropertyChangedEvent("FlipCurve1");
			}
		}
		public bool FlipCurve2
		{
			get
			{
				return Parameters.IsFlipped;
			}
			set
			{
				Parameters.IsFlipped = value;
				RaisePropertyChangedEvent("FlipCurve2");
			}
		}
		public CapMode CapStart
		{
			get
			{
				return _capModeStart;
			}
			set
			{
				_capModeStart = value;
				// The parameters keep the integer form, so the enum field and StartIndex are
				// changed together.
				Parameters.StartIndex = CapModeConverter.GetIntegerValue(_capModeStart);
				RaisePropertyChangedEvent("CapStart");
			}
		}
		public CapMode CapEnd
		{
			get
			{
				return _capModeEnd;
			}
			set
			{
				_capModeEnd = value;
				Parameters.EndIndex = CapModeConverter.GetIntegerValue(_capModeEnd);
				RaisePropertyChangedEvent("CapEnd");
			}
		}

		internal CreateBy2CurvesParameters Parameters
		{
			get
			{
				return _parameters;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Only turns the display off; the shared parameters stay with the command for its next
		/// run.
		/// </summary>
		public override void Dispose()
		{
			EnableDisplay(false);
		}
		/// <summary>
		/// Uses the same ReplayStateFactory call that history replay uses, on the current shared
		/// parameters.
		/// </summary>
		protected override void Compute()
		{
			ComputeResult result = ReplayStateFactory.Compute(Parameters);
			SetGeometry(result, null);
		}
		#endregion
	}
	#endregion
}
