/*
 * Exposes ellipsoid parameters for binding and writes each edit into Data, the parameter object
 * handed to the constructor. Two static parameter sets, one per face mode, outlive any single view
 * model and remember the division counts of each mode, while Plane, X, Y and Z are copied into
 * both. Changing Mode swaps the divisions in Data for the remembered ones of the new mode and
 * raises change events so the bound panel refreshes. Compute passes Data to ReplayStateFactory and
 * hands the result to SetGeometry.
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
    public sealed class EllipsoidViewModel : ClayBaseViewModel
    {
        internal EllipsoidParameters Data;
        /// <summary>
        /// Static, so the remembered values are shared by every EllipsoidViewModel and kept from
        /// one instance to the next.
        /// </summary>
        private static EllipsoidParameters ModelQuad;
        private static EllipsoidParameters ModelPol;

        internal EllipsoidViewModel(ref EllipsoidParameters model)
        {
            Data = model;

            // The defaults are built only on first construction; later instances reuse whatever
            // values earlier instances left behind.
            if (ModelQuad == null && ModelPol == null)
                InitDefaultModels();

            EnableDisplay(true);
            PropertyChanged += PropertyChangedBase;
            // Runs Compute once so a result is produced from the initial parameters before any
            // property is edited.
            Compute();

        }
        #region Properties

        public Rhino.Geometry.Plane Plane
        {
            get { return Data.Plane; }
            set
            {
                Data.Plane = ModelQuad.Plane = ModelPol.Plane = value;
                RaisePropertyChangedEvent(nameof(Plane));
            }
        }
        public int DivX
        {
            get { return Data.DivX; }
            set
            {
                Data.DivX = value;
                // Only the set for the active mode keeps this value; the other mode's count is
                // left as it was.
                if (!Data.IsQuad)
                    ModelPol.DivX = value;
                else
                    ModelQuad.DivX = value;
                RaisePropertyChangedEvent(nameof(DivX));
            }
        }
        public int DivY
        {
            get { return Data.DivY; }
            set
            {
                Data.DivY = value;
                if (!Data.IsQuad)
                    ModelPol.DivY = value;
                else
                    ModelQuad.DivY = value;
                RaisePropertyChangedEvent(nameof(DivY));
            }
        }
        public double X
        {
            get { return Data.X; }
            set
            {
                Data.X = ModelPol.X = ModelQuad.X = value;
                RaisePropertyChangedEvent(nameof(X));
            }
        }
        public double Y
        {
            get { return Data.Y; }
            set
            {
                Data.Y = ModelPol.Y = ModelQuad.Y = value;
                RaisePropertyChangedEvent(nameof(Y));
            }
        }
        public double Z
        {
            get { return Data.Z; }
            set
            {
                Data.Z = ModelPol.Z = ModelQuad.Z = value;
                RaisePropertyChangedEvent(nameof(Z));
            }
        }
        public FacesMode4Primitves Mode
        {
            get
            {
                return Data.IsQuad ? FacesMode4Primitves.Quad : FacesMode4Primitves.Polygonal;
            }
            set
            {
                bool isquad = value == FacesMode4Primitves.Quad;
                Data.IsQuad = isquad;

                // Example: set DivX to 12 in polygonal mode, then switch to quad; DivX becomes
                // ModelQuad.DivX, and switching back restores 12 from ModelPol.
                Data.DivX =  isquad ? ModelQuad.DivX : ModelPol.DivX;
                Data.DivY = !isquad ? ModelPol.DivY : ModelQuad.DivY;

                RaisePropertyChangedEvent(nameof(DivX));
                RaisePropertyChangedEvent(nameof(DivY));
                RaisePropertyChangedEvent(nameof(DivYEnabled));
                RaisePropertyChangedEvent(nameof(IsQuad));
                RaisePropertyChangedEvent(nameof(IsQuad));
            }
        }
        public bool DivYEnabled
        {
            get { return !Data.IsQuad; }
        }
        public bool IsQuad
        {
            get { return Data.IsQuad; }
        }
        #endregion

        protected override void Compute()
        {
            ComputeResult package = ReplayStateFactory.Compute(Data);
            SetGeometry(package, null);
        }

        private void InitDefaultModels()
        {
            ModelPol = EllipsoidParameters.CreateDefaultPolygonal();
            ModelQuad = EllipsoidParameters.CreateDefaultQuad();
        }


    }
}
