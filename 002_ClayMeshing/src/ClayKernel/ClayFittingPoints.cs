using System.Collections.Generic;
using ClayKernel.Geometry;
using ClayKernel.MathTools;
using ClayMeshing;
using Rhino.Geometry;

namespace ClayKernel
{
    public static class ClayFittingPoints
    {
        private static double PlaneFitting = 0.1;

        /// <summary>
        /// limitPositions must line up one-to-one with c.Vertices, because GetTransVector and the
        /// loop below both index it by vertex number. An empty result leaves the mesh untouched.
        /// </summary>
        internal static void RelaxPoints(ref Clay c, int geodesicsTimes)
        {
            var limitPositions = Subdivider.GetLimitPositions(c, geodesicsTimes);
            if (limitPositions.Length != 0)
            {
                // Vector de movimiento por vertice
                var transVector = GetTransVector(c, limitPositions, geodesicsTimes, null);
                for (var i = 0; i < c.Vertices.Length; ++i)
                {
                    c.Vertices[i].Location.Transform(Transform.Translation(transVector[i]));
                }
            }
        }

        internal static bool ProjectPointsToCurve(Clay c, List<int> indices,
            Curve curve, int geodesicsTimes)
        {
            if (indices == null || indices.Count == 0) return false;

            var diagonal = curve.GetBoundingBox(true).Diagonal.Length;

            // The limit positions come back in the same order as `indices`, and entry i belongs to
            // vertex indices[i].
            var limitPositions = Subdivider.GetLimitPositions(c, geodesicsTimes, indices);
            for (var i = 0; i < limitPositions.Length; ++i)
            {
                // The ray starts at the limit position and points toward the control vertex.
                // Scaling by the curve's bounding-box diagonal lets it span the whole curve.
                var direction = c.Vertices[indices[i]].Location - limitPositions[i];
                const double tolerance = 1e-12;
                // When the vertex sits on its own limit position there is no direction to follow,
                // so the vertex normal is used instead. A missing normal ends the call with false,
                // and any vertices moved before this one stay moved.
                if (direction.Length < tolerance)
                {
                    c.ComputeVertexNormal(indices[i], c.NextVisitStamp());
                    direction = c.Vertices[indices[i]].Normal;
                    if (direction == Vector3f.Unset || direction.Length < 1e-12) return false;

                    var normalLine = new Line(limitPositions[i], diagonal * new Vector3d(direction));
                    var normalIntersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(curve, new LineCurve(normalLine), 1e-12, 1e-12);
                    if (normalIntersections.Count == 0)
                    {
                        continue;
                    }
                    // Only the first intersection is used. A vertex whose ray misses the curve
                    // keeps its old location.
                    var normalHit = normalIntersections[0].PointA;
                    c.Vertices[indices[i]].Location = new Point3f
                    {
                        X = (float)normalHit.X,
                        Y = (float)normalHit.Y,
                        Z = (float)normalHit.Z
                    };
                    continue;
                }
                var line = new Line(limitPositions[i], diagonal * new Vector3d(direction));
                var intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(curve, new LineCurve(line), 1e-12, 1e-12);
                if (intersections.Count == 0)
                {
                    continue;
                }
                var hit = intersections[0].PointA;
                c.Vertices[indices[i]].Location = new Point3f
                {
                    X = (float)hit.X,
                    Y = (float)hit.Y,
                    Z = (float)hit.Z
                };
            }
            // Calculate the translation vector for the given vertices and move them by it
            var newLimitPositions = Subdivider.GetLimitPositions(c, geodesicsTimes, indices);
            var transVector = GetTransVector(c, newLimitPositions, geodesicsTimes, indices);
            for (var i = 0; i < newLimitPositions.Length; ++i)
            {
                c.Vertices[indices[i]].Location.Transform(Transform.Translation(transVector[i]));
            }
            return true;
        }

        /// <summary>
        /// Returns distance² / (distance − offset) while that gap is positive, otherwise distance,
        /// where offset is how far the vertex sits from its limit position. With distance 4 and
        /// offset 2 this gives 16 / 2 = 8.
        /// </summary>
        private static double ComputeDistanceRatio(Clay c, int index, double distance, int geodesicsTimes)
        {
            var limitPositions =
               Subdivider.GetLimitPositions(c, geodesicsTimes, new List<int> { index });
            var limitPosition = limitPositions[0];
            var difference = distance - (c.Vertices[index].Location - limitPosition).Length;
            if (difference <= 0) return distance;
            return distance * distance / difference;
        }

        /// <summary>
        /// Returns distance² divided by the gap between the two limit positions. A distance of 3
        /// and a gap of 1.5 give 6.
        /// </summary>
        private static double ComputePairDistanceRatio(Clay c, int firstIndex, int secondIndex, double distance, int geodesicsTimes)
        {
            var l = Subdivider.GetLimitPositions(c, geodesicsTimes, new List<int> { firstIndex, secondIndex });
            var first = l[0];
            var second = l[1];
            var separation = new Vector3f(first.X - second.X,
                           first.Y - second.Y,
                           first.Z - second.Z);
            var separationLength = separation.Length;
            return distance * distance / separationLength;
        }

        #region ShortestControlPointsVector
        /// <summary>
        /// Every vertex moves toward its own limit position, but all vertices share one magnitude.
        /// That magnitude comes from the vertex closest to the centroid of the limit positions.
        /// </summary>
        private static Vector3d[] GetTransVector(Clay c, Point3f[] limitPositions, int geodesicsTimes, List<int> indices = null)
        {

            // Obtener centro de todos los puntos
            Point3d center = new Point3d();
            for (var i = 0; i < limitPositions.Length; ++i) center += limitPositions[i];
            center /= (double)(limitPositions.Length);


            var dmin = double.MaxValue;
            var dmax = double.MaxValue;
            var normTotal = double.MaxValue;
            var t = new Vector3d[limitPositions.Length];
            if (indices == null)
            {
                for (var i = 0; i < limitPositions.Length; ++i)
                {
                    var n1 = ((Point3d)(c.Vertices[i].Location) - center).Length;
                    var v1 = new Vector3d(c.Vertices[i].Location - limitPositions[i]);
                    // The strict < keeps the vertex nearest the centroid. dmax then holds the
                    // smallest distance rather than the largest.
                    if (n1 < dmax)
                    {
                        dmax = n1;
                        normTotal = v1.Length;
                        dmin = ComputeDistanceRatio(c, i, n1, geodesicsTimes);
                    }
                    v1.Unitize();
                    t[i] = v1;
                }
                // The shared length is (ratio / nearest distance) × that vertex's offset. A ratio
                // of 8, a distance of 4 and an offset of 2 give 4.
                var scale = dmin / dmax * normTotal;
                for (var i = 0; i < limitPositions.Length; ++i)
                    t[i] = t[i] * scale;
            }
            else
            {
                for (var i = 0; i < limitPositions.Length; ++i)
                {
                    var n1 = ((Point3d)(c.Vertices[indices[i]].Location) - center).Length;
                    var v1 = new Vector3d(c.Vertices[indices[i]].Location - limitPositions[i]);
                    if (n1 < dmax)
                    {
                        dmax = n1;
                        normTotal = v1.Length;
                        dmin = ComputeDistanceRatio(c, indices[i], n1, geodesicsTimes);
                    }
                    v1.Unitize();
                    t[i] = v1;
                }
                var scale = dmin / dmax * normTotal;
                for (var i = 0; i < limitPositions.Length; ++i)
                    t[i] = t[i] * scale;
            }

            return t;

        }

        #endregion

        /// <summary>
        /// Fewer than 4 points always count as planar, but the normal stays Unset. An empty list
        /// returns false.
        /// </summary>
        private static bool PlaneFittingVertex_Basic(Clay c, List<int> list, out Vector3f planeNormalVector)
        {
            planeNormalVector = Vector3f.Unset;
            if (list.Count == 0) return false;
            if (list.Count < 4)
            {
                return true;
            }

            var p0 = c.Vertices[list[0]].Location;
            var v1 = c.Vertices[list[1]].Location - p0;
            var v2 = c.Vertices[list[2]].Location - p0;

            planeNormalVector = Vector3f.CrossProduct(v1, v2);

            var index = 2;
            // The search moves on to later points until one is not collinear with the first two.
            // If every point is collinear, the result is false.
            while (planeNormalVector.Length < 1e-12)
            {
                index++;
                if (index == list.Count) return false;
                v2 = c.Vertices[list[index]].Location - p0;
                planeNormalVector = Vector3f.CrossProduct(v1, v2);
            }
            planeNormalVector.Unitize();
            // The points skipped during the search are tested with a determinant against the 0.1
            // limit.
            for (int i = 2; i < index; i++)
            {
                var newVector = (c.Vertices[list[i]].Location - p0);
                if (System.Math.Abs(Vec3Tools.DeterminantFromVectors(v1, v2, newVector)) > PlaneFitting) return false;
            }
            for (int i = index + 1; i < list.Count; i++)
            {
                // planeNormalVector is unit length, so this dot product is the signed distance
                // from the plane. Any later point more than 2 away fails the test.
                if (System.Math.Abs(Point3fTools.Dot(c.Vertices[list[i]].Location - p0, planeNormalVector)) > 2) return false;
            }

            return true;
        }
    }
}
