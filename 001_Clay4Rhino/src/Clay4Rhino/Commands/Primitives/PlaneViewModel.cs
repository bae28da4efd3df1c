/*
 * Exposes plane parameters for binding: each setter writes straight into the parameter object
 * given to the constructor and raises a change event for that property. Unlike the ellipsoid view
 * model, no values are remembered outside that object. Compute passes the object to
 * ReplayStateFactory and hands the result to SetGeometry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Clay4Rhino.UI.CustomUserControls;
using Clay4Rhino.UI;
using Clay4Rhino.App;
using Gumballs;

namespace Clay4Rhino.Commands.Primitives
{
    public sealed class PlaneViewModel : ClayBaseViewModel
    {
        private readonly PlaneParameters Model;

        internal PlaneViewModel(ref PlaneParameters model)
        {
            Model = model;

            EnableDisplay(true);
            PropertyChanged += PropertyChangedBase;
            // Computes once from the initial parameters so a result exists before any edit.
            Compute();

        }
        #region Properties

        public Rhino.Geometry.Plane Plane
        {
            get { return Model.Plane; }
            set
            {
                Model.Plane = value;
                RaisePropertyChangedEvent(nameof(Plane));
            }
        }
        public double X
        {
            get { return Model.X; }
            set
            {
                Model.X = value;
                RaisePropertyChangedEvent(nameof(X));
            }
        }
        public double Y
        {
            get { return Model.Y; }
            set
            {
                Model.Y = value;
                RaisePropertyChangedEvent(nameof(Y));
            }
        }
        public int DivX
        {
            get { return Model.DivX; }
            set
            {
                Model.DivX = value;
                RaisePropertyChangedEvent(nameof(DivX));
            }
        }
        public int DivY
        {
            get { return Model.DivY; }
            set
            {
                Model.DivY = value;
                RaisePropertyChangedEvent(nameof(DivY));
            }
        }
        #endregion

        /// <summary>
        /// Reads the current Model values on each call, so it reflects every setter called before
        /// it.
        /// </summary>
        protected override void Compute()
        {
            ComputeResult package = ReplayStateFactory.Compute(Model);
            SetGeometry(package, null);
        }


    }
}
