/*
 * Exposes a CurveBlend loft model to the WPF panel. Each property setter writes straight through
 * to the model and raises PropertyChanged, and Compute rebuilds the displayed geometry from the
 * model via ReplayStateFactory. The cap modes are the only state kept here, converted to and from
 * the model's FirstIndex and LastIndex integers by CapModeConverter.
 */
using System.Collections.Generic;
using Clay4Rhino.App;
using Gumballs;
using Rhino.Geometry;

namespace Clay4Rhino.Commands.Creation
{
    public sealed class LoftViewModel : ClayBaseViewModel
    {
        #region C-tor

        /// <summary>
        /// Every getter except the cap modes reads this model directly.
        /// </summary>
        internal CurveBlend model;
        /// <summary>
        /// Cached cap modes, read once from the model in the constructor; their getters return
        /// these values and do not re-read FirstIndex or LastIndex.
        /// </summary>
        private CapMode _capstart;
        private CapMode _capend;


        internal LoftViewModel(ref CurveBlend givenCommand)
        {
            model = givenCommand;

            _capstart = CapModeConverter.GetCapModeValue(givenCommand.FirstIndex);
            _capend = CapModeConverter.GetCapModeValue(givenCommand.LastIndex);

            // Turns on geometry display and hooks the base class handler to this instance's own
            // PropertyChanged event.
            EnableDisplay(true);
            PropertyChanged += PropertyChangedBase;
        }

        #endregion
        #region Public property

        public CapMode CapStart
        {
            get { return _capstart; }
            set
            {
                _capstart = value;
                model.FirstIndex = CapModeConverter.GetIntegerValue(value);
                RaisePropertyChangedEvent(nameof(CapStart));
            }
        }

        public CapMode CapEnd
        {
            get { return _capend; }
            set
            {
                _capend = value;
                model.LastIndex = CapModeConverter.GetIntegerValue(value);
                RaisePropertyChangedEvent(nameof(CapEnd));

            }
        }

        public List<Curve> Curves
        {
            get { return model.Curves; }
            set
            {
                model.Curves = value;
                RaisePropertyChangedEvent(nameof(Curves));
            }
        }

        public int Divisions
        {
            get { return model.MaxPointCount; }
            set
            {
                model.MaxPointCount = value;
                RaisePropertyChangedEvent(nameof(Divisions));
            }
        }

        public int Steps
        {
            get { return model.DefaultSampleCount; }
            set
            {
                model.DefaultSampleCount = value;
                RaisePropertyChangedEvent(nameof(Steps));
            }
        }

        public bool Closed
        {
            get { return model.IsClosed; }
            set
            {
                model.IsClosed = value;
                RaisePropertyChangedEvent(nameof(Closed));
            }
        }
        #endregion

        #region Overriden method

        /// <summary>
        /// Replaces the displayed geometry with a fresh computation of the whole model, passing
        /// null as the second argument.
        /// </summary>
        protected override void Compute()
        {
            SetGeometry(ReplayStateFactory.Compute(model), null);
        }

        #endregion
    }
}
