/*
 * Two-rail counterpart of the single-rail sweep view model, wrapping a DoubleRailSweep built from
 * two rail references. Shared settings such as the point counts and the first rail are reached
 * through casts to SweepModel, while the second rail is reached through CurveRails2. Property
 * changes go to the base handler. Compute, which other classes can trigger through Recompute,
 * builds replay parameters from the model and passes them to the base geometry setter.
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
using HotKeysDefinition;

namespace Clay4Rhino.Commands.Creation
{
    public sealed class Sweep2ViewModel : ClayBaseViewModel
    {
        internal DoubleRailSweep SweepModel = null;
        bool _flipRail1 = false;
        bool _flipRail2 = false;

        public Sweep2ViewModel(ObjRef railRef1, ObjRef railRef2)
        {
            SweepModel = new DoubleRailSweep(railRef1, railRef2);
            this.EnableDisplay(true);
            this.PropertyChanged += PropertyChangedBase;
        }

        /// <summary>
        /// DivX maps to the model's initial point count and DivY to its maximum point count, both
        /// read through the SweepModel cast.
        /// </summary>
        public int DivX
        {
            get
            {
                return ((SweepModel)SweepModel).InitialPointCount;
            }
            set
            {
                ((SweepModel)SweepModel).InitialPointCount = value;
                this.RaisePropertyChangedEvent("DivX");
            }
        }

        public int DivY
        {
            get
            {
                return ((SweepModel)SweepModel).MaxPointCount;
            }
            set
            {
                ((SweepModel)SweepModel).MaxPointCount = value;
                this.RaisePropertyChangedEvent("DivY");
            }
        }

        public bool FlipRail1
        {
            get
            {
                return _flipRail1;
            }
            set
            {
                // This flip is not gated by FalseEvent: any change of value reverses the first
                // rail curve.
                if (_flipRail1 != value)
                    ((SweepModel)SweepModel).RailCurve.Reverse();
                _flipRail1 = value;
                this.RaisePropertyChangedEvent("FlipRail1");
            }
        }

        public bool FlipRail2
        {
            get
            {
                return _flipRail2;
            }
            set
            {
                // The second rail curve is reversed on any change of value, so the curve direction
                // stays paired with the flag.
                if (_flipRail2 != value)
                {
                    SweepModel.CurveRails2.Reverse();
                }
                _flipRail2 = value;
                this.RaisePropertyChangedEvent("FlipRail2");
            }
        }

        public override void Dispose()
        {
            this.EnableDisplay(false);
            ((SweepModel)SweepModel).ShowRailObject(RhinoDoc.ActiveDoc);
            ((SweepModel)SweepModel).HideRailObjects(RhinoDoc.ActiveDoc);
            // The second rail is the two-rail model's own, so it is shown again separately from
            // the shared profile.
            SweepModel.Dispose(RhinoDoc.ActiveDoc);
        }

        /// <summary>
        /// Gives other classes in the assembly a way to trigger the protected Compute.
        /// </summary>
        internal void Recompute()
        {
            Compute();
        }

        protected override void Compute()
        {
            var parameters = ReplayStateFactory.Compute(this.SweepModel);
            base.SetGeometry(parameters, null);
        }
    }
}
