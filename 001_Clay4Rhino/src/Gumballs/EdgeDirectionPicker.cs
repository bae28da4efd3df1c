/*
 * Lets the user choose the direction and starting point of a chain of edge points taken from one
 * clay object, measured from a common point on another. The constructor captures the points once.
 * Activate raises Reversed at once for a closed curve. For an open curve it runs a picking loop
 * that snaps to the edge points and reports each choice through Reversed or StartPointChanged,
 * while a preview draws the current order. Handlers have to be attached before Activate, since the
 * events fire during it.
 */
using ClayKernel;
using ClayKernel.Geometry;
using Rhino.ApplicationSettings;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Gumballs
{
    internal class EdgeDirectionPicker
    {
        private readonly Point3d _commonPoint;
        private readonly bool _openCurve;

        private List<Point3d> _edgePoints;
        private Vector3d _direction;

        internal event EventHandler Reversed;
        internal event EventHandler<int> StartPointChanged;

        /// <summary>
        /// operationVerticesA needs one index, and two when openCurve is true, because _direction
        /// is the unit vector from its first vertex to its second. Only the first vertex of A
        /// becomes _commonPoint.
        /// </summary>
        internal EdgeDirectionPicker(Clay objA, Clay objB, List<int> operationVerticesA, List<int> operationVerticesB, bool openCurve)
        {
            _commonPoint = (Point3d)objA.Vertices[operationVerticesA[0]].Location;
            _edgePoints = new List<Point3d>(operationVerticesB.Count);
            foreach (int v in operationVerticesB)
            {
                _edgePoints.Add((Point3d)objB.Vertices[v].Location);
            }
            _openCurve = openCurve;
            if (_openCurve)
            {
                _direction = (Vector3d)(objA.Vertices[operationVerticesA[1]].Location - objA.Vertices[operationVerticesA[0]].Location);
                _direction.Unitize();
            }
        }
        /// <summary>
        /// Main function to do rotations through free vertices
        /// </summary>
        internal void Activate()
        {
            if (_openCurve)
            {
                TriggerOpenCurveGripRotation();
            }
            else
            {
                Reversed?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Main function to do rotations through free vertices of open curves
        /// </summary>
        private void TriggerOpenCurveGripRotation()
        {
            // The user's osnap settings are saved here and restored after the loop, because the
            // picker forces point osnap so that clicks land on the edge points.
            bool snap = Rhino.ApplicationSettings.ModelAidSettings.Osnap;
            OsnapModes osnapModes = Rhino.ApplicationSettings.ModelAidSettings.OsnapModes;
            using (GetPoint getPoint = new GetPoint())
            {
                getPoint.ClearSnapPoints();

                Rhino.ApplicationSettings.ModelAidSettings.Osnap = true;
                Rhino.ApplicationSettings.ModelAidSettings.OsnapModes = OsnapModes.Point;

                getPoint.AcceptNothing(true);

                // Only the edge points are offered as snap targets, since snap points were cleared
                // just before.
                int edgeToRotateIndex = getPoint.AddSnapPoints(_edgePoints.ToArray());
                getPoint.DynamicDraw += GetPoint_DynamicDraw;
                GetResult result = GetResult.NoResult;

                while (result != GetResult.Cancel || result != GetResult.Nothing)
                {
                    result = getPoint.Get();

                    if (result != GetResult.Point)
                    {
                        // Any result other than a picked point, such as Enter or Escape, ends the
                        // loop.
                        break;
                    }

                    Point3d p = getPoint.Point();
                    // Matching uses exact equality, so only a click that snapped onto an edge
                    // point is acted on; any other click gives -1 and is ignored.
                    int index = Array.IndexOf(_edgePoints.ToArray(), p);
                    if (index > -1)
                    {
                        if (index == 0)
                        {
                            // Picking the current first point flips the whole chain and raises
                            // Reversed.
                            this._edgePoints.Reverse();
                            Reversed?.Invoke(this, null);
                        }
                        else
                        {
                            // The last point is dropped before reordering and the new first point
                            // is appended afterwards, so the list keeps its length. For example,
                            // [A,B,C,A] with C picked goes through [A,B,C] and becomes [C,A,B,C]
                            // when SetFirst starts the circular list at C.
                            List<Point3d> copyOfOriginal = new List<Point3d>(_edgePoints);
                            if (_openCurve)
                            {
                                copyOfOriginal.RemoveAt(copyOfOriginal.Count - 1);
                            }
                            CircularList<Point3d> circularEdgePoints = new CircularList<Point3d>(copyOfOriginal);
                            bool setFirst = circularEdgePoints.SetFirst(_edgePoints[index]);
                            List<Point3d> newEdgePoints = circularEdgePoints.ToList();
                            if (_openCurve)
                            {
                                newEdgePoints.Add(newEdgePoints[0]);
                            }

                            this._edgePoints = newEdgePoints;
                            // The index sent is the picked point's position in the order before
                            // this change.
                            StartPointChanged?.Invoke(this, index);
                        }
                    }
                }
            }
            Rhino.ApplicationSettings.ModelAidSettings.Osnap = snap;
            Rhino.ApplicationSettings.ModelAidSettings.OsnapModes = osnapModes;
        }

        /// <summary>
        /// Runs on each mouse move. It draws the common point and its direction, a line to the
        /// current start point, an arrow along the first edge segment and every edge point. It
        /// needs at least two edge points because it reads _edgePoints[1].
        /// </summary>
        private void GetPoint_DynamicDraw(object sender, GetPointDrawEventArgs e)
        {
            e.Display.DrawPoint(_commonPoint, Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor);
            e.Display.DrawDirectionArrow(_commonPoint, _direction, Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor);

            e.Display.DrawLine(_commonPoint, _edgePoints[0], Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor, 1);
            Vector3d v = _edgePoints[1] - _edgePoints[0];
            v.Unitize();
            e.Display.DrawDirectionArrow(_edgePoints[0], v, Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor);
            foreach (Point3d p in _edgePoints)
            {
                e.Display.DrawPoint(p, Rhino.ApplicationSettings.AppearanceSettings.TrackingColor);
            }
        }
    }
}
