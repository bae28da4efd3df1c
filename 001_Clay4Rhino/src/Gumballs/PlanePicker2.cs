using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Gumballs
{
    /// <summary>
    /// Picks a plane by three points, as Rhino's three-point construction plane does: the origin, a
    /// point on the X axis and a point on the Y side. Enter after the origin keeps the active
    /// construction plane's axes there; Enter after the X point keeps its normal.
    /// </summary>
    internal class PlanePicker2
    {
        private readonly string _prompt;

        internal PlanePicker2(string prompt)
        {
            _prompt = prompt;
            Plane = Plane.Unset;
        }

        /// <summary>The picked plane; unset until a pick succeeds.</summary>
        internal Plane Plane { get; private set; }

        /// <summary>False when a pick is cancelled or the points give no plane.</summary>
        internal bool Get()
        {
            var active = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();

            if (!PickPoint(false, null, out Point3d origin))
                return false;
            if (!PickPoint(true, origin, out Point3d xPoint))
            {
                if (xPoint != Point3d.Unset)
                    return false;
                active.Origin = origin;
                return SetPlane(active);
            }

            var xAxis = xPoint - origin;
            if (!PickPoint(true, origin, out Point3d yPoint))
            {
                if (yPoint != Point3d.Unset)
                    return false;
                return SetPlane(new Plane(origin, xAxis, Vector3d.CrossProduct(active.ZAxis, xAxis)));
            }

            return SetPlane(new Plane(origin, xPoint, yPoint));
        }

        private bool SetPlane(Plane plane)
        {
            if (!plane.IsValid)
                return false;
            Plane = plane;
            return true;
        }

        /// <summary>
        /// True with the picked point; false with Point3d.Unset when Enter ends the pick, or with
        /// the origin when it is cancelled.
        /// </summary>
        private bool PickPoint(bool acceptNothing, Point3d? basePoint, out Point3d point)
        {
            var getPoint = new GetPoint();
            getPoint.SetCommandPrompt(_prompt);
            getPoint.AcceptNothing(acceptNothing);
            if (basePoint.HasValue)
                getPoint.SetBasePoint(basePoint.Value, true);

            var result = getPoint.Get();
            point = result == GetResult.Point ? getPoint.Point() : result == GetResult.Nothing ? Point3d.Unset : Point3d.Origin;
            return result == GetResult.Point;
        }
    }
}
