/*
 * View model for a parametric ring. It exposes RingParameters fields for WPF binding: the division
 * counts, the diameter, and X/Y values for the top, middle and bottom of the profile. Each setter
 * writes straight into the shared Parameters object and raises PropertyChanged under its public
 * name, which the handler PropertyChangedBase receives. Compute hands the whole parameter set to
 * ReplayStateFactory and passes the result to SetGeometry.
 */
namespace Clay4Rhino.Commands.Creation
{
    public sealed class RingViewModel : ClayBaseViewModel
    {
        internal RingParameters Parameters;

        /// <summary>
        /// Starts from a fresh RingParameters. Unlike the surface and signet view models, this
        /// constructor does not call Compute, so no geometry exists until Compute runs.
        /// </summary>
        public RingViewModel()
        {
            Parameters = new RingParameters();
            EnableDisplay(true);
            PropertyChanged += PropertyChangedBase;
        }


        public int DivAlong
        {
            get => Parameters.DivAlong;
            set
            {
                Parameters.DivAlong = value;
                RaisePropertyChangedEvent("DivAlong");
            }
        }
        /// <summary>
        /// The public names differ from the stored fields: DivOuter maps to DivN, DivInner to DivS,
        /// DivLeft to DivW and DivRight to DivE. The event carries the public name because that is
        /// what bindings listen for.
        /// </summary>
        public int DivOuter
        {
            get => Parameters.DivN;
            set
            {
                Parameters.DivN = value;
                RaisePropertyChangedEvent("DivOuter");
            }
        }
        public int DivInner
        {
            get => Parameters.DivS;
            set
            {
                Parameters.DivS = value;
                RaisePropertyChangedEvent("DivInner");
            }
        }
        public int DivLeft
        {
            get => Parameters.DivW;
            set
            {
                Parameters.DivW = value;
                RaisePropertyChangedEvent("DivLeft");
            }
        }
        public int DivRight
        {
            get => Parameters.DivE;
            set
            {
                Parameters.DivE = value;
                RaisePropertyChangedEvent("DivRight");
            }
        }

        public double Diameter
        {
            get => Parameters.Diameter;
            set
            {
                Parameters.Diameter = value;
                RaisePropertyChangedEvent("Diameter");
            }
        }

        public double TopX
        {
            get => Parameters.TopX;
            set
            {
                Parameters.TopX = value;
                RaisePropertyChangedEvent("TopX");

            }
        }

        public double TopY
        {
            get => Parameters.TopY;
            set
            {
                Parameters.TopY = value;
                RaisePropertyChangedEvent("TopY");

            }
        }

        public double MidX
        {
            get => Parameters.MiddleX;
            set
            {
                Parameters.MiddleX = value;
                RaisePropertyChangedEvent("MidX");

            }
        }

        public double MidY
        {
            get => Parameters.MiddleY;
            set
            {
                Parameters.MiddleY = value;
                RaisePropertyChangedEvent("MidY");

            }
        }

        public double BotX
        {
            get => Parameters.BottomX;
            set
            {
                Parameters.BottomX = value;
                RaisePropertyChangedEvent("BotX");

            }
        }

        public double BotY
        {
            get => Parameters.BottomY;
            set
            {
                Parameters.BottomY = value;
                RaisePropertyChangedEvent("BotY");

            }
        }

        protected override void Compute()
        {
            // Every call rebuilds from the full current parameter set, so it does not matter which
            // property changed.
            SetGeometry(global::Gumballs.ReplayStateFactory.Compute(Parameters), null);
        }
    }
}
