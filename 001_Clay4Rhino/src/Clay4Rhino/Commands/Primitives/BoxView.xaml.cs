/*
 * Provides the WPF panel for a box primitive and the view model it binds to. The control loads
 * shared resources and takes a BoxViewModel from its caller as its DataContext. The view model
 * keeps every value in a BoxParameters object: each bound property reads and writes that object
 * and raises a change notification. Compute turns the parameters into geometry through
 * ReplayStateFactory and hands the result to SetGeometry.
 */
using System.Windows.Controls;
using Clay4Rhino.UI;
using Gumballs;

namespace Clay4Rhino.Commands.Primitives
{
    /// <summary>
    ///     Logique d'interaction pour BoxView.xaml
    /// </summary>
    public partial class BoxView : UserControl
    {
        /// <summary>
        /// The caller builds the view model; the control binds to it only after InitializeComponent
        /// and the resource load.
        /// </summary>
        public BoxView(BoxViewModel model)
        {
            InitializeComponent();
            ResourcesLoader.AddResources(this);
            DataContext = model;
        }
    }

    public sealed class BoxViewModel : ClayBaseViewModel
    {
        /// <summary>
        /// Parameters is assigned first because Compute reads it. The change handler is attached
        /// before the first Compute, so later property changes reach PropertyChangedBase.
        /// </summary>
        internal BoxViewModel(ref BoxParameters initParameters)
        {
            Parameters = initParameters;
            EnableDisplay(true);
            PropertyChanged += PropertyChangedBase;
            Compute();
        }

        /// <summary>
        /// DivX through Z hold no state of their own: getters read Parameters and setters write it.
        /// Each setter then raises the event with a literal name, which must match the property
        /// name for bindings to update.
        /// </summary>
        public int DivX
        {
            get { return Parameters.DivX; }
            set
            {
                Parameters.DivX = value;
                RaisePropertyChangedEvent("DivX");
            }
        }

        public int DivY
        {
            get { return Parameters.DivY; }
            set
            {
                Parameters.DivY = value;
                RaisePropertyChangedEvent("DivY");
            }
        }

        public int DivZ
        {
            get { return Parameters.DivZ; }
            set
            {
                Parameters.DivZ = value;
                RaisePropertyChangedEvent("DivZ");
            }
        }

        public Rhino.Geometry.Plane Plane
        {
            get { return Parameters.Plane; }
            set
            {
                Parameters.Plane = value;
                RaisePropertyChangedEvent("Plane");
            }
        }

        public double X
        {
            get { return Parameters.X; }
            set
            {
                Parameters.X = value;
                RaisePropertyChangedEvent("X");
            }
        }

        public double Y
        {
            get { return Parameters.Y; }
            set
            {
                Parameters.Y = value;
                RaisePropertyChangedEvent("Y");
            }
        }

        public double Z
        {
            get { return Parameters.Z; }
            set
            {
                Parameters.Z = value;
                RaisePropertyChangedEvent("Z");
            }
        }

        internal BoxParameters Parameters { get; set; }

        /// <summary>
        /// Builds geometry from whatever Parameters holds at the time of the call.
        /// </summary>
        protected override void Compute()
        {
            var arg = ReplayStateFactory.Compute(Parameters);
            SetGeometry(arg, null);
        }
    }
}
