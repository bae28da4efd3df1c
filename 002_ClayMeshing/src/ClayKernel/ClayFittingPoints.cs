/*
 * Moves clay mesh vertices relative to their subdivision limit positions, which
 * Subdivider.GetLimitPositions returns for a given geodesicsTimes. RelaxPoints and
 * ProjectPointsToCurve both end by asking GetTransVector for one translation per vertex and
 * applying it to the vertex locations in place, so the clay passed in is changed.
 * ProjectPointsToCurve first snaps selected vertices onto a curve by casting rays from their limit
 * positions, then recomputes those limit positions before the final translation. GetTransVector
 * relies on ComputeDistanceRatio, which recomputes a single vertex's limit position.
 * PlaneFittingVertex_Basic is a separate coplanarity test over a vertex list.
 */
using System.Collections.Generic;
using ClayKernel.Geometry;
using ClayKernel.MathTools;
using ClayMeshing;
using Rhino.Geometry;

namespace ClayKernel
{
    public static class ClayFittingPoints
    {
        /// <summary>
        /// Bound on the absolute triple product that PlaneFittingVertex_Basic allows for points it
        /// skipped while searching for a non-degenerate normal.
        /// </summary>
        private static double PlaneFitting = 0.1;

        /// <summary>
        /// limitPositions must line up one-to-one with clay.Vertices, because GetTransVector and the
        /// loop below both index it by vertex number. An empty result leaves the mesh untouched.
        /// </summary>
        internal static void RelaxPoints(ref Clay clay, int geodesicsTimes)
        {
            var limitPositions = Subdivider.GetLimitPositions(clay, geodesicsTimes);
            if (limitPositions.Length != 0)
            {
                // Vector de movimiento por vertice
                var transVector = GetTransVector(clay, limitPositions, geodesicsTimes, null);
                for (var i = 0; i < clay.Vertices.Length; ++i)
                {
                    // Each vertex moves along its own direction away from its limit position, but
                    // every vertex moves by the one shared length that GetTransVector computed.
                    clay.Vertices[i].Location.Transform(Transform.Translation(transVector[i]));
                }
            }
        }

        internal static bool ProjectPointsToCurve(Clay clay, List<int> indices,
            Curve curve, int geodesicsTimes)
        {
            // A null or empty selection returns false before any limit position is computed or any
            // vertex moves.
            if (indices == null || indices.Count == 0) return false;

            // The curve's bounding-box diagonal sets how far the rays below reach, so a ray can
            // span the curve's whole extent.
            var diagonal = curve.GetBoundingBox(true).Diagonal.Length;

            var limitPositions = Subdivider.GetLimitPositions(clay, geodesicsTimes, indices);
            for (var i = 0; i < limitPositions.Length; ++i)
            {
                // The ray starts at the limit position and points through the vertex's current
                // location.
                var direction = clay.Vertices[indices[i]].Location - limitPositions[i];
                const double tolerance = 1e-12;
                // A vertex lying on its own limit position gives no direction, so its vertex
                // normal is used instead.
                if (direction.Length < tolerance)
                {
                    clay.ComputeVertexNormal(indices[i], clay.NextVisitStamp());
                    direction = clay.Vertices[indices[i]].Normal;
                    // Returning false here leaves any vertices handled earlier in this loop
                    // already moved onto the curve.
                    if (direction == Vector3f.Unset || direction.Length < 1e-12) return false;

                    var normalLine = new Line(limitPositions[i], diagonal * new Vector3d(direction));
                    var normalIntersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(curve, new LineCurve(normalLine), 1e-12, 1e-12);
                    if (normalIntersections.Count == 0)
                    {
                        // With no intersection the vertex keeps its location but is still
                        // translated by the final pass.
                        continue;
                    }
                    // Only the first intersection event is used, and PointA is the point on the
                    // first argument, the input curve.
                    var normalHit = normalIntersections[0].PointA;
                    clay.Vertices[indices[i]].Location = new Point3f
                    {
                        X = (float)normalHit.X,
                        Y = (float)normalHit.Y,
                        Z = (float)normalHit.Z
                    };
                    continue;
                }
                // Direction is not unitized here, so the ray length is the diagonal times the
                // vertex-to-limit distance.
                var line = new Line(limitPositions[i], diagonal * new Vector3d(direction));
                var intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(curve, new LineCurve(line), 1e-12, 1e-12);
                if (intersections.Count == 0)
                {
                    continue;
                }
                var hit = intersections[0].PointA;
                clay.Vertices[indices[i]].Location = new Point3f
                {
                    X = (float)hit.X,
                    Y = (float)hit.Y,
                    Z = (float)hit.Z
                };
            }
            // Calculate the translation vector for the given vertices and move them by it
            var newLimitPositions = Subdivider.GetLimitPositions(clay, geodesicsTimes, indices);
            // Limit positions are recomputed because the snapped vertices changed them, and
            // transVector[i] lines up with indices[i].
            var transVector = GetTransVector(clay, newLimitPositions, geodesicsTimes, indices);
            for (var i = 0; i < newLimitPositions.Length; ++i)
            {
                clay.Vertices[indices[i]].Location.Transform(Transform.Translation(transVector[i]));
            }
            return true;
        }

        /// <summary>
        /// Returns distance² / (distance − offset) while that gap is positive, otherwise distance,
        /// where offset is how far the vertex sits from its limit position. With distance 4 and
        /// offset 2 this gives 16 / 2 = 8.
        /// </summary>
        private static double ComputeDistanceRatio(Clay clay, int index, double distance, int geodesicsTimes)
        {
            // A one-element list makes limitPositions[0] the limit position of this vertex.
            var limitPositions =
               Subdivider.GetLimitPositions(clay, geodesicsTimes, new List<int> { index });
            var limitPosition = limitPositions[0];
            var difference = distance - (clay.Vertices[index].Location - limitPosition).Length;
            if (difference <= 0) return distance;
            return distance * distance / difference;
        }

        /// <summary>
        /// Divides distance squared by the distance between the two vertices' limit positions. With
        /// distance 3 and limit positions 2 apart it returns 9 / 2 = 4.5.
        /// </summary>
        private static double ComputePairDistanceRatio(Clay clay, int firstIndex, int secondIndex, double distance, int geodesicsTimes)
        {
            var limitPositions = Subdivider.GetLimitPositions(clay, geodesicsTimes, new List<int> { firstIndex, secondIndex });
            var first = limitPositions[0];
            var second = limitPositions[1];
            var separation = new Vector3f(first.X - second.X,
                           first.Y - second.Y,
                           first.Z - second.Z);
            var separationLength = separation.Length;
            return distance * distance / separationLength;
        }

        #region ShortestControlPointsVector
        /// <summary>
        /// Builds one translation per entry of limitPositions. Each translation is the unit vector
        /// from that limit position toward its vertex, and all of them are scaled by one shared
        /// length. The vertex closest to the centroid of the limit positions sets that length as
        /// (ratio / its distance) × its offset, where ratio comes from ComputeDistanceRatio. With
        /// indices null, entry i is vertex i; otherwise entry i is vertex indices[i].
        /// </summary>
        private static Vector3d[] GetTransVector(Clay clay, Point3f[] limitPositions, int geodesicsTimes, List<int> indices = null)
        {

            // Obtener centro de todos los puntos
            Point3d center = new Point3d();
            // The center averages the limit positions, while the distances below are measured from
            // the current vertex locations.
            for (var i = 0; i < limitPositions.Length; ++i) center += limitPositions[i];
            center /= (double)(limitPositions.Length);


            var dmin = double.MaxValue;
            var dmax = double.MaxValue;
            var normTotal = double.MaxValue;
            var translations = new Vector3d[limitPositions.Length];
            if (indices == null)
            {
                for (var i = 0; i < limitPositions.Length; ++i)
                {
                    var distanceToCenter = ((Point3d)(clay.Vertices[i].Location) - center).Length;
                    var direction = new Vector3d(clay.Vertices[i].Location - limitPositions[i]);
                    // The strict comparison keeps the first vertex found at the smallest distance
                    // to the center, and dmax holds that smallest distance.
                    if (distanceToCenter < dmax)
                    {
                        dmax = distanceToCenter;
                        normTotal = direction.Length;
                        dmin = ComputeDistanceRatio(clay, i, distanceToCenter, geodesicsTimes);
                    }
                    direction.Unitize();
                    translations[i] = direction;
                }
                // Worked case: the closest vertex is at distance 4 with offset 2, so dmin = 16 /
                // (4 − 2) = 8. Then scale = 8 / 4 × 2 = 4, and every vertex moves 4 units.
                var scale = dmin / dmax * normTotal;
                for (var i = 0; i < limitPositions.Length; ++i)
                    translations[i] = translations[i] * scale;
            }
            else
            {
                // Entry i of limitPositions must belong to vertex indices[i], since both are read
                // with the same i.
                for (var i = 0; i < limitPositions.Length; ++i)
                {
                    var distanceToCenter = ((Point3d)(clay.Vertices[indices[i]].Location) - center).Length;
                    var direction = new Vector3d(clay.Vertices[indices[i]].Location - limitPositions[i]);
                    if (distanceToCenter < dmax)
                    {
                        dmax = distanceToCenter;
                        normTotal = direction.Length;
                        dmin = ComputeDistanceRatio(clay, indices[i], distanceToCenter, geodesicsTimes);
                    }
                    direction.Unitize();
                    translations[i] = direction;
                }
                var scale = dmin / dmax * normTotal;
                for (var i = 0; i < limitPositions.Length; ++i)
                    translations[i] = translations[i] * scale;
            }

            return translations;

        }

        #endregion

        /// <summary>
        /// Checks whether the listed vertices lie near one plane through the first of them and
        /// returns that plane's unit normal. The normal comes from list[1] and the first later
        /// point that is not collinear with list[0] and list[1]. Points passed over during that
        /// search are checked by triple product against PlaneFitting. The rest are checked by
        /// distance to the plane, with a limit of 2.
        /// </summary>
        private static bool PlaneFittingVertex_Basic(Clay clay, List<int> list, out Vector3f planeNormalVector)
        {
            planeNormalVector = Vector3f.Unset;
            if (list.Count == 0) return false;
            // One to three points count as planar, but the normal stays Unset.
            if (list.Count < 4)
            {
                return true;
            }

            var p0 = clay.Vertices[list[0]].Location;
            var v1 = clay.Vertices[list[1]].Location - p0;
            var v2 = clay.Vertices[list[2]].Location - p0;

            planeNormalVector = Vector3f.CrossProduct(v1, v2);

            var index = 2;
            // While list[0], list[1] and list[index] are collinear, the next point is tried;
            // running out of points returns false.
            while (planeNormalVector.Length < 1e-12)
            {
                index++;
                if (index == list.Count) return false;
                v2 = clay.Vertices[list[index]].Location - p0;
                planeNormalVector = Vector3f.CrossProduct(v1, v2);
            }
            planeNormalVector.Unitize();
            // For the skipped points, the triple product with v1 and v2 equals the area v1 and v2
            // span times the point's distance from the plane.
            for (int i = 2; i < index; i++)
            {
                var newVector = (clay.Vertices[list[i]].Location - p0);
                if (System.Math.Abs(Vec3Tools.DeterminantFromVectors(v1, v2, newVector)) > PlaneFitting) return false;
            }
            for (int i = index + 1; i < list.Count; i++)
            {
                if (System.Math.Abs(Point3fTools.Dot(clay.Vertices[list[i]].Location - p0, planeNormalVector)) > 2) return false;
            }

            return true;
        }
    }
}
