/*
 * Holds the signet ring view and its view model. The view model exposes SignetParameters for
 * binding and stores the diameter as a radius. Corner width and depth work differently from the
 * other properties: the view model keeps its own absolute values and writes only the change since
 * the last value into MoveCornerWidth and MoveCornerDepth. It also sets a MoveCorner flag. Compute
 * passes the parameters to ReplayStateFactory and shows the result. After a successful run it
 * clears the pending deltas and, while the corner is unmoved, records the result's Maximum and
 * Minimum as the saved corner width and depth.
 */
using Clay4Rhino.UI;
using System.Windows.Controls;

namespace Clay4Rhino.Commands.Creation
{
    /// <summary>
    /// Interaction logic for SignetRingView.xaml
    /// </summary>
    public partial class SignetRingView : UserControl
    {
        public SignetRingView(SignetRingViewModel model)
        {
            InitializeComponent();
            ResourcesLoader.AddResources(this);
            DataContext = model;
        }


    }

    public sealed class SignetRingViewModel : ClayBaseViewModel
    {
        internal SignetParameters Parameters;
        internal double SavedCornerWidth = 0.0;
        internal double SavedCornerDepth = 0.0;
        /// <summary>
        /// Absolute corner values seen by bindings. Both start at 0 and are not read back from
        /// Parameters.
        /// </summary>
        double _cornerWidth = 0.0, _cornerDepth = 0.0;



        internal SignetRingViewModel(SignetParameters parameters)
        {
            Parameters = parameters;
            EnableDisplay(true);
            PropertyChanged += PropertyChangedBase;
            Compute();
        }

        public double Diameter
        {
            // The binding sees a diameter while Parameters holds a radius. For example, setting 18
            // stores 9, and reading it back gives 18.
            get => Parameters.Radius * 2;
            set
            {
                Parameters.Radius = value / 2;
                RaisePropertyChangedEvent("Diameter");
            }
        }

        public double SealWidth
        {
            get => Parameters.SealWidth;
            set
            {
                Parameters.SealWidth = value;
                RaisePropertyChangedEvent("SealWidth");
            }
        }
        public double SealDepth
        {
            get => Parameters.SealDepth;
            set
            {
                Parameters.SealDepth = value;
                RaisePropertyChangedEvent("SealDepth");
            }
        }
        public double CornerWidth
        {
            get => _cornerWidth;
            set
            {
                // MoveCorner can only turn on here: it becomes true once a value differs from the
                // stored MoveCornerWidth delta. Nothing in this class sets it back to false.
                Parameters.MoveCorner = (Parameters.MoveCorner || !(Parameters.MoveCornerWidth == value));
                // Only the step from the previous value is stored. For example, going from 1.0 to
                // 1.5 stores 0.5, and _cornerWidth becomes 1.5. Each set replaces the pending
                // delta rather than adding to it.
                Parameters.MoveCornerWidth = value - _cornerWidth;
                _cornerWidth = value;
                RaisePropertyChangedEvent("CornerWidth");
            }
        }
        public double CornerDepth
        {
            get => _cornerDepth;
            set
            {
                Parameters.MoveCorner = (Parameters.MoveCorner || !(Parameters.MoveCornerDepth == value));
                Parameters.MoveCornerDepth = value - _cornerDepth;
                _cornerDepth = value;
                RaisePropertyChangedEvent("CornerDepth");
            }
        }

        public double TopWidth
        {
            get => Parameters.TopWidth;
            set
            {
                Parameters.TopWidth = value;
                RaisePropertyChangedEvent("TopWidth");
            }
        }
        public double TopThickness
        {
          get => Parameters.TopThickness;  
                set
                {
                    Parameters.TopThickness = value;
                    RaisePropertyChangedEvent("TopThickness");
                }
        }
        public double ShoulderWidth
        {
            get => Parameters.ShoulderWidth;
            set
            {
                Parameters.ShoulderWidth = value;
                RaisePropertyChangedEvent("ShoulderWidth");
            }
        }
        public double ShoulderThickness
        {
            get => Parameters.ShoulderThickness;
            set
            {
                Parameters.ShoulderThickness = value;
                RaisePropertyChangedEvent("ShoulderThickness");
            }
        }
        public double MiddleWidth
        {
            get => Parameters.MiddleWidth;
            set
            {
                Parameters.MiddleWidth = value;
                RaisePropertyChangedEvent("MiddleWidth");
            }
        }
        public double MiddleThickness
        {
            get => Parameters.MiddleThickness;
            set
            {
                Parameters.MiddleThickness = value;
                RaisePropertyChangedEvent("MiddleThickness");
            }
        }
        public double BottomWidth
        {
            get => Parameters.BottomWidth;
            set
            {
                Parameters.BottomWidth = value;
                RaisePropertyChangedEvent("BottomWidth");
            }
        }
        public double BottomThickness
        {
            get => Parameters.BottomThickness;
            set
            {
                Parameters.BottomThickness = value;
                RaisePropertyChangedEvent("BottomThickness");
            }
        }

        /// <summary>
        /// Goes through the property setter, so the delta, the flag and the change event all apply.
        /// For example, with _cornerWidth at 2, adding 0.5 sets CornerWidth to 2.5 with a delta of
        /// 0.5.
        /// </summary>
        internal void AddToCornerWidth(double value)
        {
            CornerWidth = value + _cornerWidth;
        }
        internal void AddToCornerDepth(double value)
        {
            CornerDepth = value + _cornerDepth;
        }

        protected override void Compute()
        {
           var res = global::Gumballs.ReplayStateFactory.Compute(Parameters);
           SetGeometry(res, null);

            // After an error nothing below runs and the deltas are left as they were.
            if (!res.HasError)
            {
                // The saved corner values follow the computed result only until a corner move has
                // been flagged. After that they keep their last recorded values.
                if (!Parameters.MoveCorner)
                {
                   SavedCornerWidth = res.Maximum;
                   SavedCornerDepth = res.Minimum;
                }
                // The deltas are zeroed after a successful compute, so the next setter starts a
                // new step with no pending offset.
                Parameters.MoveCornerWidth = 0.0;
                Parameters.MoveCornerDepth = 0.0;
            }
        }
    }
}
