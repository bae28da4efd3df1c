/*
 * Provides a WPF panel and its view model for editing bezel parameters. The view binds to
 * ClayBezelViewModel, whose properties map UI names and degrees onto fields of a BezelParameters
 * model and raise change notifications. Seat height and global angle are coupled so that the
 * vertical rise is kept. ScaleBy rescales every length while keeping the global angle. Compute
 * passes the model to ReplayStateFactory, keeps the resulting planes and hands the result to
 * SetGeometry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Clay4Rhino.UI;
using Clay4Rhino.UI.CustomUserControls;
using Gumballs;
using Rhino;
using Rhino.Geometry;

namespace Clay4Rhino.Commands.Creation
{
    /// <summary>
    /// Interaction logic for ClayBezelView.xaml
    /// </summary>
    public partial class ClayBezelView : UserControl
    {
        public ClayBezelView(ClayBezelViewModel viewModel)
        {
            // The view model is assigned as DataContext so the XAML bindings read and write its
            // properties.
            DataContext = viewModel;
            InitializeComponent();
        }
    }

    public sealed class ClayBezelViewModel : ClayBaseViewModel
    {
        #region Fields
        internal BezelParameters model;
        /// <summary>
        /// Filled by Compute from the factory result, so it is null until Compute has run.
        /// </summary>
        internal List<Plane> Planes;
        const double _tau = 2 * Math.PI;
        #endregion

        #region Constructor
        internal ClayBezelViewModel(BezelParameters data)
        {
            model = data;
            EnableDisplay(true);
            PropertyChanged += PropertyChangedBase;
        }
        #endregion

        #region Properties
        public double DomeHeight
        {
            get { return model.RadiusRatio; }
            set
            {
                model.RadiusRatio = value;
                RaisePropertyChangedEvent(nameof(DomeHeight));
            }
        }

        public double TopThickness
        {
            get { return model.HalfRatio; }
            set
            {
                model.HalfRatio = value;
                RaisePropertyChangedEvent(nameof(TopThickness));
            }
        }

        public double SeatHeight
        {
            get { return model.OffsetRatio; }
            set
            {
                // Keeps the vertical rise of the current angle fixed while the horizontal distance
                // becomes ScaleFactor plus the new seat height, then derives the new angle from
                // both. Example: with ScaleFactor 8, OffsetRatio 2 and an angle of 30°, hyp =
                // 10/cos30° ≈ 11.55 and rise ≈ 5.77. Setting 4 gives rad 12, so the new angle is
                // asin(5.77/13.32) ≈ 25.7°.
                double hyp = (model.ScaleFactor + model.OffsetRatio) / Math.Cos(model.SpacingLength);
                double correctedAngleForNegativeTrig;
                if (model.SpacingLength > Math.PI) { correctedAngleForNegativeTrig = model.SpacingLength - _tau; }
                else { correctedAngleForNegativeTrig = model.SpacingLength; }
                double rise = hyp * Math.Sin(correctedAngleForNegativeTrig);
                double rad = model.ScaleFactor + value;
                GlobalAngle = RhinoMath.ToDegrees(Math.Asin(rise / Math.Sqrt(rad * rad + rise * rise)));
                model.OffsetRatio = value;
                RaisePropertyChangedEvent(nameof(SeatHeight));
            }
        }

        public double SeatLength
        {
            get { return model.ShrinkRatio; }
            set
            {
                model.ShrinkRatio = value;
                RaisePropertyChangedEvent(nameof(SeatLength));
            }
        }

        public double SeatAngle
        {
            get { return RhinoMath.ToDegrees(model.QuarterTurnAngle); }
            set
            {
                model.QuarterTurnAngle = RhinoMath.ToRadians(value);
                RaisePropertyChangedEvent(nameof(SeatAngle));
            }
        }

        public double GlobalHeight
        {
            get { return model.ScaleFactor + model.OffsetRatio; }
            set
            {
                // OffsetRatio is kept, so only ScaleFactor absorbs the change; for example, a
                // value of 12 with an offset of 2 stores 10.
                model.ScaleFactor = value - model.OffsetRatio;
                RaisePropertyChangedEvent(nameof(GlobalHeight));
            }
        }

        public double GlobalAngle
        {
            get { return RhinoMath.ToDegrees(model.SpacingLength); }
            set
            {
                double angle = RhinoMath.ToRadians(value);
                // Angles above π wrap to negative values, so 270° is stored as −π/2 and read back
                // as −90°.
                if (angle > Math.PI) { angle = -Math.Abs(_tau - angle); }
                model.SpacingLength = angle;
                RaisePropertyChangedEvent(nameof(GlobalAngle));
            }
        }

        public double BottomThickness
        {
            get { return model.TaperRatio; }
            set { model.TaperRatio = value; RaisePropertyChangedEvent(nameof(BottomThickness)); }
        }
        #endregion

        #region Methods
        internal void ScaleBy(BezelParameters newData)
        {
            // The base FalseEvent flag is saved and forced on while the coupled properties are
            // rewritten.
            bool cache = FalseEvent;
            FalseEvent = true;
            double oldGlobalAngle = GlobalAngle;
            double oldGlobalHeight = GlobalHeight;
            // This is the ratio of the old default radius to the new one, so 10 over 5 gives 2. A
            // zero new radius makes the double division yield infinity or NaN.
            double scale = model.DefaultRadius / newData.DefaultRadius;

            DomeHeight *= scale;
            TopThickness *= scale;
            // SeatHeight is scaled before GlobalHeight so that ScaleFactor is computed from the
            // already scaled offset. The angle change made by its setter is then overwritten when
            // the old angle is restored.
            SeatHeight *= scale;
            SeatLength *= scale;
            GlobalHeight = oldGlobalHeight * scale;
            GlobalAngle = oldGlobalAngle;
            // The flag is restored before BottomThickness is scaled, so that last assignment runs
            // under the caller's flag value.
            FalseEvent = cache;
            BottomThickness *= scale;
        }

        protected override void Compute()
        {
            var bezelData = ReplayStateFactory.Compute(model);
            Planes = bezelData.Planes;
            SetGeometry(bezelData, null);
        }
        #endregion
    }
}
