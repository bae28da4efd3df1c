/*
 * Keeps the bezel view model and a set of on-screen gumballs in step in both directions. Four
 * length gumballs and two angle gumballs are built from the model's Planes list, which must hold
 * at least seven planes. Model property changes reposition the gumballs through RefreshGumballs,
 * and gumball drags write distances, angles and heights back into the model. The model's
 * FalseEvent flag stops the echo: drag handling sets it while writing, and the property handler
 * ignores changes while it is set. Handlers are attached only by RefreshGumballs or
 * SetGumballEvents(true).
 */
using System;
using System.ComponentModel;
using Clay4Rhino.Commands.Creation;
using Clay4Rhino.Gumballs;
using Rhino;
using Rhino.Geometry;

namespace Gumballs
{
    internal class BezelGumballController
    {
        private Gumball1D _domeHeightGumball1D;
        private Gumball1D _topThicknessGumball1D;
        private Gumball1D _seatHeightGumball1D;
        private Gumball1D _bottomThicknessGumball1D;
        private GumballOnPlaneAngle _seatAngleGP;
        private GumballOnPlaneAngle _globalAngleGP;
        private readonly ClayBezelViewModel _vm;
        /// <summary>
        /// Set when an angle gumball is dragged, so the next refresh leaves both angle gumballs
        /// where the user put them. Each refresh clears it again.
        /// </summary>
        private bool _isGlobalAngle;

        public BezelGumballController(ClayBezelViewModel vm)
        {
            _vm = vm;
            _vm.PropertyChanged += VmPropertyChanged;
            CreateGumball1D();
        }

        internal void DisposeGumballs()
        {
            _domeHeightGumball1D?.Dispose();
            _topThicknessGumball1D?.Dispose();
            _seatHeightGumball1D?.Dispose();
            _seatAngleGP?.Dispose();
            _globalAngleGP?.Dispose();
            _bottomThicknessGumball1D?.Dispose();
        }

        /// <summary>
        /// Every gumball must already exist, because handlers are added and removed without null
        /// checks. Attaching twice registers each handler twice.
        /// </summary>
        internal void SetGumballEvents(bool attach)
        {
            if (attach)
            {
                _domeHeightGumball1D.OnDragging += GumballChangedEvent;
                _domeHeightGumball1D.OnChange += GumballChangedEvent;
                _topThicknessGumball1D.OnDragging += GumballChangedEvent;
                _topThicknessGumball1D.OnChange += GumballChangedEvent;
                _seatHeightGumball1D.OnDragging += GumballChangedEvent;
                _seatHeightGumball1D.OnChange += GumballChangedEvent;
                _seatAngleGP.onDragging += GumballChangedEvent;
                _seatAngleGP.OnChange += GumballChangedEvent;
                _globalAngleGP.onDragging += GumballChangedEvent;
                _globalAngleGP.OnChange += GumballChangedEvent;
                _bottomThicknessGumball1D.OnDragging += GumballChangedEvent;
                _bottomThicknessGumball1D.OnChange += GumballChangedEvent;
            }
            else
            {
                _domeHeightGumball1D.OnDragging -= GumballChangedEvent;
                _domeHeightGumball1D.OnChange -= GumballChangedEvent;
                _topThicknessGumball1D.OnDragging -= GumballChangedEvent;
                _topThicknessGumball1D.OnChange -= GumballChangedEvent;
                _seatHeightGumball1D.OnDragging -= GumballChangedEvent;
                _seatHeightGumball1D.OnChange -= GumballChangedEvent;
                _seatAngleGP.onDragging -= GumballChangedEvent;
                _seatAngleGP.OnChange -= GumballChangedEvent;
                _globalAngleGP.onDragging -= GumballChangedEvent;
                _globalAngleGP.OnChange -= GumballChangedEvent;
                _bottomThicknessGumball1D.OnDragging -= GumballChangedEvent;
                _bottomThicknessGumball1D.OnChange -= GumballChangedEvent;
            }
        }

        internal void RefreshGumballs()
        {
            // Handlers stay off while planes and distances are reset, so any change events these
            // setters raise are not handled as drags.
            SetGumballEvents(false);
            _domeHeightGumball1D?.SetPlane(_vm.Planes[0], true);
            _topThicknessGumball1D?.SetPlane(_vm.Planes[1], true);
            if (!_isGlobalAngle)
            {
                // Origin at plane 2, x along plane 2's normal and y along plane 3's normal, then
                // shifted along plane 3's normal by SeatLength. For example, normal (0,1,0) with
                // SeatLength 2 moves the plane by (0,2,0). CreateGumball1D builds the same plane,
                // so the two must change together.
                Plane planeSeat = new Plane(_vm.Planes[2].Origin, _vm.Planes[2].Normal,
                                            _vm.Planes[3].Normal);
                planeSeat.Transform(Transform.Translation(_vm.Planes[3].Normal * _vm.SeatLength));
                _seatAngleGP.CurrentPlane = planeSeat;

                // The axes are swapped here: x runs along plane 3's normal and y along plane 2's
                // normal. The plane is centred on plane 4, while the gumball origin sits at plane
                // 6.
                Plane planeGlobalAngle = new Plane(_vm.Planes[4].Origin,
                                                   _vm.Planes[3].Normal,
                                                   _vm.Planes[2].Normal);
                _globalAngleGP.SetOrigin(_vm.Planes[6].Origin);
                _globalAngleGP.CurrentPlane = planeGlobalAngle;
            }
            _bottomThicknessGumball1D.SetPlane(_vm.Planes[5], true);
            _domeHeightGumball1D.Distance = _vm.DomeHeight;
            _topThicknessGumball1D.Distance = _vm.TopThickness;
            _seatHeightGumball1D.Distance = _vm.SeatHeight;
            _bottomThicknessGumball1D.Distance = _vm.BottomThickness;
            _isGlobalAngle = false;
            SetGumballEvents(true);
        }

        private void CreateGumball1D()
        {
            _domeHeightGumball1D = new Gumball1D(_vm.Planes[0], Gumball1D.Gumball1DMode.Length)
            {
                Distance = _vm.DomeHeight
            };
            _topThicknessGumball1D = new Gumball1D(_vm.Planes[1], Gumball1D.Gumball1DMode.Length)
            {
                Distance = _vm.TopThickness
            };
            _seatHeightGumball1D = new Gumball1D(_vm.Planes[2], Gumball1D.Gumball1DMode.Length)
            {
                Distance = _vm.SeatHeight
            };
            Plane seatAngleGumball = new Plane(_vm.Planes[2].Origin,
                                                  _vm.Planes[2].Normal,
                                                  _vm.Planes[3].Normal);
            seatAngleGumball.Transform(Transform.Translation(_vm.Planes[3].Normal * _vm.SeatLength));
            _seatAngleGP = new GumballOnPlaneAngle(_vm.Planes[2].Origin, seatAngleGumball) { Enabled = true };

            Plane globalAngleGumball = new Plane(_vm.Planes[4].Origin, _vm.Planes[3].Normal, _vm.Planes[2].Normal);
            _globalAngleGP = new GumballOnPlaneAngle(_vm.Planes[6].Origin, globalAngleGumball) { Enabled = true };
            _bottomThicknessGumball1D = new Gumball1D(_vm.Planes[5], Gumball1D.Gumball1DMode.Length)
            {
                Distance = _vm.BottomThickness
            };
        }

        private void VmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes written during GumballChangedEvent arrive with FalseEvent set and are
            // ignored, so a drag does not reposition the gumballs mid-drag.
            if (!_vm.FalseEvent)
            {
                RefreshGumballs();
            }
        }

        private void GumballChangedEvent(object sender, EventArgs e)
        {
            // The previous flag value is saved and restored rather than reset to false, so a
            // caller that already set it stays in control.
            bool falseEvent = _vm.FalseEvent;
            _vm.FalseEvent = true;

            _vm.DomeHeight = _domeHeightGumball1D.Distance;
            _vm.TopThickness = _topThicknessGumball1D.Distance;
            _vm.SeatHeight = _seatHeightGumball1D.Distance;

            if (sender == _seatAngleGP)
            {
                _isGlobalAngle = true;
                _vm.SeatLength = _seatAngleGP.DistanceMoved();
                // The gumball reports radians, while the model stores degrees measured from the
                // reference plane's origin.
                _vm.SeatAngle = RhinoMath.ToDegrees(_seatAngleGP.AngleMovedFrom(_vm.model.ReferencePlane.Origin));
            }

            if (sender == _globalAngleGP)
            {
                _isGlobalAngle = true;
                // The angle is measured against the reversed reference normal. The height scales
                // the moved distance by the cosine of model.SpacingLength, taken in radians, so
                // distance 3 with SpacingLength 0 gives 3.
                var dividingPlane = new Plane(_globalAngleGP.CurrentPlane.Origin, -_globalAngleGP.CurrentPlane.Normal);
                _vm.GlobalAngle = RhinoMath.ToDegrees(_globalAngleGP.AngleMovedFrom(-_vm.model.ReferencePlane.Normal, dividingPlane));
                _vm.GlobalHeight = _globalAngleGP.DistanceMoved() * Math.Cos(_vm.model.SpacingLength);
            }
            // The flag is restored before BottomThickness is written, so when it was false a
            // change raised by that write can trigger a refresh. After an angle drag, that refresh
            // keeps the angle gumballs in place and clears _isGlobalAngle.
            _vm.FalseEvent = falseEvent;

            _vm.BottomThickness = _bottomThicknessGumball1D.Distance;
        }
    }
}
