/*
 * Collects the inputs for revolving a profile curve in a plane. The defaults are a control-point
 * count taken from the curve, 12 steps, a 360 sweep, and an axis chosen from the active
 * construction plane.
 */
using Rhino.Geometry;








using ClayKernel.Parameters;

using Rhino;



namespace ClayMeshing

{
    internal class RevolveParameters

    {

        internal double SweepAngle;

        internal RevolveAxisMode Axis;

        internal int EndIndex;

        internal int StartIndex;

        internal Curve Profile;

        internal int PointCount;

        internal int StepCount;

        internal Plane WorkPlane;



        internal RevolveParameters(Curve curve, Plane plane)

        {

            this.Profile = curve;

            this.WorkPlane = plane;



            // Every control point of the NURBS form is counted, with no closed-curve reduction.
            this.PointCount = this.Profile.ToNurbsCurve().Points.Count;

            this.StepCount = 12;



            this.SweepAngle = 360;



            // The axis is Z when the normal's Z is positive, otherwise Y when its Y is positive,
            // otherwise X. For example, a normal of (0,0,-1) gives X. This needs an active view.
            Vector3d normal = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane().Normal;

            if (normal.Z > 0)

            {

                this.Axis = RevolveAxisMode.Z;

            }

            else if (normal.Y > 0)

            {

                this.Axis = RevolveAxisMode.Y;

            }

            else

            {

                this.Axis = RevolveAxisMode.X;

            }

            this.StartIndex = -1;

            this.EndIndex = -1;

        }

    }

}
