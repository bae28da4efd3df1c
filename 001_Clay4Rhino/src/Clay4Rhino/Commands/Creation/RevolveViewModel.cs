/*
 * Exposes the settings of a revolve to a bound view and writes each edit straight into the held
 * RevolveData, then raises a change notification. The constructor orients the profile against the
 * current axis, maps the stored start and end indices to cap modes, turns display on and hooks
 * change handling. Changing the axis mode rebuilds the work plane and reruns the same orientation
 * check. Compute passes the data to ReplayStateFactory and shows the resulting model.
 */
using System;
using Clay4Rhino.App;
using ClayKernel.Parameters;
using Gumballs;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using System.Collections.Generic;
using System.Linq;

namespace Clay4Rhino.Commands.Creation
{
    public sealed class RevolveViewModel : ClayBaseViewModel
    {
        /// <summary>
        /// Every property reads from and writes to these parameters, and Compute reads them when
        /// rebuilding the model.
        /// </summary>
        internal RevolveData revolveParameters;
        /// <summary>
        /// Cap modes are held as enum values, and the CapStart and CapEnd setters keep them in step
        /// with StartIndex and EndIndex.
        /// </summary>
        private CapMode _capStart;
        private CapMode _capEnd;

        internal RevolveViewModel(ref RevolveData revolveParameters)
        {
            this.revolveParameters = revolveParameters;
            // Runs before display is enabled, so the profile is already oriented against the
            // initial axis.
            CheckAxisDirection();
            _capStart = CapModeConverter.GetCapModeValue(revolveParameters.StartIndex);
            _capEnd = CapModeConverter.GetCapModeValue(revolveParameters.EndIndex);
            EnableDisplay(true);
            PropertyChanged += PropertyChangedBase;
        }

        public double AngleToFill
        {
            get { return revolveParameters.SweepAngle; }
            set
            {
                revolveParameters.SweepAngle = value;
                RaisePropertyChangedEvent("AngleToFill");
            }
        }

        public int AxisMode
        {
            get { return (int)revolveParameters.Axis; }
            set
            {
                revolveParameters.Axis = (RevolveAxisMode)value;
                var axisModeValue = revolveParameters.Axis;

                // For X, Y and Z the plane keeps its origin and takes that world axis as its
                // normal, which CheckAxisDirection then uses as the revolve axis.
                switch (axisModeValue)
                {
                    case (RevolveAxisMode.X):
                        revolveParameters.WorkPlane = new Plane(revolveParameters.WorkPlane.Origin, Plane.WorldXY.XAxis);
                        break;

                    case (RevolveAxisMode.Y):
                        revolveParameters.WorkPlane = new Plane(revolveParameters.WorkPlane.Origin, Plane.WorldXY.YAxis);
                        break;

                    case (RevolveAxisMode.Z):
                        revolveParameters.WorkPlane = new Plane(revolveParameters.WorkPlane.Origin, Plane.WorldXY.ZAxis);
                        break;

                    case (RevolveAxisMode.Custom):
                        Line line;
                        Result result = RhinoGet.GetLine(out line);
                        // If the line pick does not succeed, Axis stays Custom but the work plane
                        // keeps its previous axis.
                        if (result != Result.Success)
                            break;
                        revolveParameters.WorkPlane = new Plane(line.From, line.UnitTangent);
                        break;

                    default:
                        // Axis has already been assigned the out-of-range value before this
                        // throws.
                        throw new ArgumentOutOfRangeException();
                }

                // The new axis can flip which profile end lies nearer the origin, so orientation
                // is checked again.
                CheckAxisDirection();
                RaisePropertyChangedEvent("AxisMode");
            }
        }

        public CapMode CapEnd
        {
            get { return _capEnd; }
            set
            {
                _capEnd = value;
                revolveParameters.EndIndex = CapModeConverter.GetIntegerValue(_capEnd);
                RaisePropertyChangedEvent("CapEnd");
            }
        }

        public CapMode CapStart
        {
            get { return _capStart; }
            set
            {
                _capStart = value;
                revolveParameters.StartIndex = CapModeConverter.GetIntegerValue(_capStart);
                RaisePropertyChangedEvent("CapStart");
            }
        }

        public int DivX
        {
            get { return revolveParameters.PointCount; }
            set
            {
                revolveParameters.PointCount = value;
                RaisePropertyChangedEvent("DivX");
            }
        }

        public int DivY
        {
            get { return revolveParameters.StepCount; }
            set
            {
                revolveParameters.StepCount = value;
                RaisePropertyChangedEvent("DivY");
            }
        }

        public List<string> ListAxis
        {
            get { return Enum.GetNames(typeof(RevolveAxisMode)).ToList(); }
        }

        public Plane Plane
        {
            get { return revolveParameters.WorkPlane; }
            set
            {
                // Only the origin is taken from the incoming plane; the axis direction is set only
                // through AxisMode.
                revolveParameters.WorkPlane.Origin = value.Origin;
                RaisePropertyChangedEvent("Plane");
            }
        }

        protected override void Compute()
        {
            var model = ReplayStateFactory.Compute(revolveParameters);
            SetGeometry(model, null);
        }

        private void CheckAxisDirection()
        {
            // The line runs from the plane origin along the normal, so the signed parameters place
            // each profile end before or after the origin along the axis.
            var axis = new Line(Plane.Origin, Plane.Normal);
            var startParameter = axis.ClosestParameter(revolveParameters.Profile.PointAtStart);
            var endParameter = axis.ClosestParameter(revolveParameters.Profile.PointAtEnd);
            // Reverses the profile when both ends lie on the positive side with the end nearer the
            // origin (start 3, end 1), when both lie on the negative side with the start farther
            // away (start -3, end -1), or when the start is positive and the end negative. If
            // either end sits exactly at parameter 0, the profile is left unchanged.
            if (0 < startParameter && 0 < endParameter && endParameter < startParameter)
                revolveParameters.Profile.Reverse();
            else if (0 > startParameter && 0 > endParameter && startParameter < endParameter)
                revolveParameters.Profile.Reverse();
            else if (0 < startParameter && 0 > endParameter)
                revolveParameters.Profile.Reverse();
        }
    }
}
