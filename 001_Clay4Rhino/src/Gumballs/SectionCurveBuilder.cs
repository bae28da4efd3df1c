using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using Rhino.Geometry.Intersect;
namespace Gumballs
{
    /// <summary>
    /// Contains helper methods for working with InstanceObjects
    /// </summary>
    class SectionCurveBuilder
    {
        /// <summary>
        /// Returns a BezelParameters pairing a section profile with the world XY plane moved by the
        /// instance transform. The profile is the first definition object cut by world XY in
        /// definition space, then moved into instance space, and it stays null when no cut is
        /// found.
        /// </summary>
        internal static BezelParameters BuildSectionFromInstance(ObjRef objRef)
        {
            Curve _profile = null;
            Plane _xy = Plane.WorldXY;
            var _iObj = (InstanceObject)objRef.Object();
            // The plane gets the same instance transform as the profile at the end, so both end up
            // in the instance's position.
            _xy.Transform(_iObj.InstanceXform);
            Curve[] _rhinoCrvs = null;
            bool _isValidIntx = false;
            Brep _brep;
            if ((_brep = _iObj.InstanceDefinition.Object(0).Geometry as Brep) != null)
            {
                // The cut is taken against the untransformed world XY plane, so it slices the
                // definition geometry in its own coordinates.
                _isValidIntx = Intersection.BrepPlane(_brep, Plane.WorldXY, 1e-3, out _rhinoCrvs, out var _rhinoPts);
            }
            else
            {
                if ((_iObj.InstanceDefinition.Object(0).Geometry is Mesh _planarMesh))
                {
                    var _polylns = Intersection.MeshPlane(_planarMesh, Plane.WorldXY);
                    if ((_polylns != null) && (_polylns.Length > 0))
                    {
                        _rhinoCrvs = new Curve[_polylns.Length];
                        for (var x = 0; x < _polylns.Length; x++)
                            _rhinoCrvs[x] = _polylns[x].ToPolylineCurve();
                        _isValidIntx = true;
                    }
                }
            }
            if (_isValidIntx)
            {
                // Only the first joined curve is kept, and any other separate loops from the cut
                // are dropped.
                var _crv = Curve.JoinCurves(_rhinoCrvs)[0];
                var _ptsParams = new List <double > ();

                // When the tangents at start and end differ, the seam is itself a kink, so T0
                // becomes a candidate point.
                if (!_crv.TangentAtStart.EpsilonEquals(_crv.TangentAtEnd, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
                    _ptsParams.Add(_crv.Domain.T0);

                double _c = _crv.Domain.T0,
                    _d;

                // Each pass looks for a C1 break after the previous one, collecting every tangent
                // break in domain order.
                while (_crv.GetNextDiscontinuity(Continuity.C1_continuous, _c, _crv.Domain.T1, out _d))
                {
                    _c = _d;
                    _ptsParams.Add(_d);
                }

                var _pts = new List <Point3d> (_ptsParams.Count + 1);
                var _corners = new Dictionary <int, bool> (_ptsParams.Count);
                var _tangentsAtStart = new Dictionary <int, Vector3d> (_ptsParams.Count);
                var _tangentsAtEnd = new Dictionary <int, Vector3d> (_ptsParams.Count);
                var _hasCorners = false;
                var _idxCorners = new List <int> (_ptsParams.Count);
                for (var _e = 0; _e < _ptsParams.Count; _e++)
                {
                    var _pt = _crv.PointAt(_ptsParams[_e]);
                    var _tan = _crv.TangentAt(_ptsParams[_e]);

                    // The tangents are sampled 0.001 before and after the parameter. A step before
                    // T0 wraps to T1, and a step past T1 wraps to T0, so the seam of a closed
                    // curve compares both of its sides.
                    var _t0 = _ptsParams[_e] - 0.001;
                    if (_t0 < _crv.Domain.T0) _t0 = _crv.Domain.T1;
                    var _k0 = _crv.TangentAt(_t0);

                    var _t1 = _ptsParams[_e] + 0.001;
                    if (_t1 > _crv.Domain.T1) _t1 = _crv.Domain.T0;
                    var _k1 = _crv.TangentAt(_t1);

                    _pts.Add(_pt);
                    // VectorAngle returns radians, so a turn of more than 0.67 rad between the
                    // incoming and outgoing tangent marks the point as a corner.
                    if (Vector3d.VectorAngle(_k0, _k1) > 0.67)
                    {
                        _idxCorners.Add(_e);
                        _corners.Add(_e, true);
                        _hasCorners = true;
                    }
                    else
                    {
                        _corners.Add(_e, false);
                    }

                    // Both maps are keyed by the point's index in _pts. The start tangent is the
                    // outgoing direction from the point, and the end tangent is the incoming one.
                    _tangentsAtStart.Add(_e, _k1);
                    _tangentsAtEnd.Add(_e, _k0);
                }

                if (_hasCorners)
                {
                    if (_idxCorners.Count == 1)
                        _profile = GetSingleCornerProfileSegmentation(_pts, _idxCorners[0], _tangentsAtStart, _tangentsAtEnd);
                    else
                        _profile = GetMultipleCornerProfileSegmentation(_pts, _idxCorners, _tangentsAtStart, _tangentsAtEnd);
                }
                else
                {
                    // With no break points the joined curve is used as it is. With breaks that are
                    // all smooth enough, a closed spline through them replaces it.
                    _profile = _pts.Count == 0 ? _crv : CreateClosedSplineCurveProfile(_pts);
                }

                // Moves the profile from definition space into the instance's placement, to match
                // the plane.
                var _success = _profile != null && _profile.Transform(_iObj.InstanceXform);
            }

            return new BezelParameters(_profile, _xy);
        }

        /// <summary>
        /// Returns true only for an instance whose definition name contains one of the three
        /// profile substrings, and false for any other object.
        /// </summary>
        internal static bool IsSectionBlock(RhinoObject rhinoObject)
        {
            if (rhinoObject is InstanceObject)
            {
                var _iObj = (InstanceObject)rhinoObject;
                if (_iObj.InstanceDefinition.Name.Contains("curve_profile"))
                    return true;
                if (_iObj.InstanceDefinition.Name.Contains("surface_profile"))
                    return true;
                if (_iObj.InstanceDefinition.Name.Contains("mesh_profile"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Appends the first point to the caller's list to close the loop, then fits a degree-3
        /// chord-spaced curve. The curve becomes an exact circle or ellipse if it fits one within
        /// tolerance, and is rebuilt otherwise.
        /// </summary>
        private static Curve CreateClosedSplineCurveProfile(List<Point3d> points)
        {
            points.Add(points[0]);

            var _crv = Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Chord);
            var _tol = GetFitTolerance(_crv);

            if (_crv.TryGetCircle(out var _circle, _tol))
                _crv = _circle.ToNurbsCurve();
            else if (_crv.TryGetEllipse(out var _ellipse, _tol))
                _crv = _ellipse.ToNurbsCurve();
            else _crv = RebuildToTolerance(_crv, _tol);
            return _crv;
        }

        /// <summary>
        /// The tolerance is 0.5% of the curve length, for example 1.0 for a curve 200 units long.
        /// </summary>
        private static double GetFitTolerance(Curve curve)
        {
            var _tol = curve.GetLength() * 0.005;
            return _tol;
        }

        /// <summary>
        /// Builds one segment between each pair of consecutive corners, wrapping from the last
        /// corner to the first, then joins them. With 6 points and corners [1,4], the segments run
        /// through indices 1,2,3,4 and 4,5,0,1.
        /// </summary>
        private static Curve GetMultipleCornerProfileSegmentation(
            List<Point3d> points,
            List<int> cornerIndices,
            Dictionary<int, Vector3d> tangentsAtStart,
            Dictionary<int, Vector3d> tangentsAtEnd)

        {
            var _ptLists = new List <Curve> ();
            for (var _r = 0; _r < cornerIndices.Count; _r++)
            {
                var _u = cornerIndices[_r];
                var _v = cornerIndices[(_r + 1) % cornerIndices.Count];

                var _w = _u;
                var _x = new List <int> ();
                while (_w != _v)
                {
                    _x.Add(_w);
                    _w = _w + 1;
                    _w = _w % points.Count;
                }
                _x.Add(_v);

                var _pts = new List <Point3d> (_x.Count);
                foreach (var _y in _x)
                    _pts.Add(points[_y]);

                var _profileSegment = default(Curve);
                var _startTangent = tangentsAtStart[_u];
                // When the direction leaving corner u matches the direction arriving at v, the
                // span is drawn as a straight line and its inner points are ignored.
                if (_startTangent.EpsilonEquals(
                    tangentsAtEnd[_v],
                    RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
                {
                    _profileSegment = new LineCurve(new Line(_pts.First(), _pts.Last()));
                }
                else
                {
                    // Fixing both end tangents keeps each corner's kink sharp where the segments
                    // meet.
                    _profileSegment = Curve.CreateInterpolatedCurve(
                        _pts, 3, CurveKnotStyle.Chord,
                        tangentsAtStart[_u], tangentsAtEnd[_v]);

                    var _iTol = GetFitTolerance(_profileSegment);
                    _profileSegment = RebuildToTolerance(_profileSegment, _iTol);
                }
                _ptLists.Add(_profileSegment);
            }

            var _crvBits = Curve.JoinCurves(_ptLists);
            // Returns null unless all the segments join into a single curve.
            return _crvBits.Length == 1 ? _crvBits[0] : null;
        }
        /// <summary>
        /// Rebuilds the curve as degree 3 with 3, 4, 5 and more control points, preserving
        /// tangents, until the largest distance to the original is within tolerance.
        /// </summary>
        private static Curve RebuildToTolerance(Curve curve, double tolerance)
        {
            var _epsilon = double.MaxValue;

            var _i = 3;

            Curve _unrolled = null;

            while (_epsilon > tolerance)
            {
                _unrolled = curve.Rebuild(_i, 3, true);
                _i++;
                // _epsilon receives the maximum deviation between the original and the rebuilt
                // curve, which drives the loop condition.
                var _cccResultTypes = Curve.GetDistancesBetweenCurves(
                    curve,
                    _unrolled,
                    tolerance,
                    out _epsilon,
                    out var _tA,
                    out var _tB,
                    out var _cAs,
                    out var _cBs,
                    out var _cOvr);
            }

            if (_unrolled != default (Curve))
                return _unrolled;

            return curve;
        }

        /// <summary>
        /// Rotates the points so the corner comes first, then repeats it at the end. For 5 points
        /// with the corner at 2, the order is 2,3,4,0,1,2. The corner's outgoing and incoming
        /// tangents are used as the end conditions, so the single kink sits at the curve's seam.
        /// </summary>
        private static Curve GetSingleCornerProfileSegmentation(
            List<Point3d> points,
            int cornerIndex,
            Dictionary<int, Vector3d> tangentsAtStart,
            Dictionary<int, Vector3d> tangentsAtEnd)
        {
            var _pts = new List <Point3d> (points.Count);
            for (var x = cornerIndex; x < points.Count; x++)
                _pts.Add(points[x]);
            for (var y = 0; y < cornerIndex; y++)
                _pts.Add(points[y]);
            _pts.Add(_pts[0]);
            return Curve.CreateInterpolatedCurve(
                _pts,
                3, CurveKnotStyle.Chord,
                tangentsAtStart[cornerIndex],
                tangentsAtEnd[cornerIndex]);
        }
    }
}
