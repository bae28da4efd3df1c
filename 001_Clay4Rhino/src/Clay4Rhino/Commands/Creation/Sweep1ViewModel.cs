/*
 * Exposes a single-rail sweep model to a bound view. The constructor builds the model from the
 * rail reference, turns on the display and routes property changes to the base handler. The
 * division settings read and write the model's point counts. Compute turns the model into replay
 * parameters and hands them to the base geometry setter.
 */
using System;

using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using ClayKernel.Geometry;
using ClayKernel.Parameters;
using Clay4Rhino.UI.RhinoPanels;

using Gumballs;

using Rhino;
using Rhino.DocObjects;

namespace Clay4Rhino.Commands.Creation
{
    public sealed class Sweep1ViewModel : ClayBaseViewModel
    {
        internal SweepModel SweepModel = null;
        bool _flipRail = false;

        public Sweep1ViewModel(ObjRef railRef)
        {
            SweepModel = new SweepModel(railRef);
            this.EnableDisplay(true);
            this.PropertyChanged += PropertyChangedBase;
        }

        /// <summary>
        /// DivX maps to the model's initial point count, and DivY below maps to its maximum point
        /// count; each set raises a change under its own name.
        /// </summary>
        public int DivX
        {
            get
            {
                return SweepModel.InitialPointCount;
            }
            set
            {
                SweepModel.InitialPointCount = value;
                this.RaisePropertyChangedEvent("DivX");
            }
        }

        public int DivY
        {
            get
            {
                return SweepModel.MaxPointCount;
            }
            set
            {
                SweepModel.MaxPointCount = value;
                this.RaisePropertyChangedEvent("DivY");
            }
        }

        public bool FlipRail
        {
            get
            {
                return _flipRail;
            }
            set
            {
                // The rail curve is reversed only when the value changes and FalseEvent is clear;
                // with FalseEvent set, the flag is updated without touching the curve.
                if (_flipRail != value)
                    if (!this.FalseEvent)
                    {
                        bool b = SweepModel.RailCurve.Reverse();
                    }
                _flipRail = value;
                this.RaisePropertyChangedEvent("FlipRail");
            }
        }

        public override void Dispose()
        {
            // The display is turned off, then on the active document the rail object is shown and
            // the model's rail objects are hidden.
            this.EnableDisplay(false);
            SweepModel.ShowRailObject(RhinoDoc.ActiveDoc);
            SweepModel.HideRailObjects(RhinoDoc.ActiveDoc);
        }

        protected override void Compute()
        {
            var parameters = ReplayStateFactory.Compute(this.SweepModel);
            base.SetGeometry(parameters, null);
        }
    }
}
