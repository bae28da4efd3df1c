/*
 * Wraps a CreateByCurveParameters object for the panel: each property setter writes straight into
 * the shared parameters and raises PropertyChanged. The cap modes are kept both as CapMode fields
 * and as integer indices in the parameters, converted through CapModeConverter. The constructor
 * turns on the display, hooks PropertyChangedBase and computes once so a preview appears at once.
 */
using Clay4Rhino.App;
using Rhino.Geometry;
using Gumballs;

namespace Clay4Rhino.Commands.Creation {
    public sealed class CreateByCurveViewModel : ClayBaseViewModel {
        internal CreateByCurveParameters parameters;
        private CapMode _capStart;
        private CapMode _capEnd;

        /// <summary>
        /// The parameters are shared with the caller, not copied, so every setter here also changes
        /// the command's _objBefore.
        /// </summary>
        internal CreateByCurveViewModel(ref CreateByCurveParameters parameter) {
            parameters = parameter;

            _capStart = CapModeConverter.GetCapModeValue(parameter.SelectedIndex);
            _capEnd = CapModeConverter.GetCapModeValue(parameter.LastIndex);

            EnableDisplay(true);
            PropertyChanged += PropertyChangedBase;
            Compute();
        }

        public bool BothSides {
            get => parameters.IsSelected;
            set {
                parameters.IsSelected = value;
                RaisePropertyChangedEvent(nameof(BothSides));
            }
        }

        /// <summary>
        /// CapEnd is stored in LastIndex and CapStart in SelectedIndex.
        /// </summary>
        public CapMode CapEnd {
            get => _capEnd;
            set {
                _capEnd = value;
                parameters.LastIndex = CapModeConverter.GetIntegerValue(value);
                RaisePropertyChangedEvent(nameof(CapEnd));
            }
        }

        public CapMode CapStart {
            get => _capStart;
            set {
                _capStart = value;
                parameters.SelectedIndex = CapModeConverter.GetIntegerValue(value);
                RaisePropertyChangedEvent(nameof(CapStart));
            }
        }

        /// <summary>
        /// Distance reads and writes the Margin field.
        /// </summary>
        public double Distance {
            get => parameters.Margin;
            set {
                parameters.Margin = value;
                RaisePropertyChangedEvent(nameof(Distance));
            }
        }

        public int DivisionsCurve {
            get => parameters.PointCount;
            set {
                parameters.PointCount = value;
                RaisePropertyChangedEvent(nameof(DivisionsCurve));
            }
        }

        public int DivisionsHeight {
            get => parameters.StartIndex;
            set {
                parameters.StartIndex = value;
                RaisePropertyChangedEvent(nameof(DivisionsHeight));
            }
        }

        /// <summary>
        /// Dispose only turns the display off; the parameters stay usable by the command.
        /// </summary>
        public override void Dispose() {
            EnableDisplay(false);
        }

        /// <summary>
        /// When computing throws, SetGeometry is not called and the exception is dropped, so the
        /// shown preview is not updated.
        /// </summary>
        protected override void Compute() {
            try {
                var clay = ReplayStateFactory.Compute(parameters);
                SetGeometry(clay, null);
            } catch (System.Exception) {
            }
        }
    }
}
