/*
 * Builds Clay meshes from generated point grids: a ring-of-circles grid, a polar trim grid and a
 * swept curve profile, plus helpers that cap open ends and a general grid-to-clay routine. Each
 * generator fills a flat point array row by row, with the index along a row varying fastest. The
 * array, its row length and its row count go to ClayMeshBuilder, which produces the Clay. Boolean
 * settings choose a ClayMeshBuilder.WrapMode, which is passed on together with two index values.
 * Caps are built as separate clays and merged through ClayCutter.JoinClays, and validation or
 * sampling failures come back as a ClayResult whose ErrorMessage holds a StringTable text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ClayKernel;
using ClayKernel.Geometry;

using Rhino.Geometry;

namespace ClayMeshing {
    internal static partial class ClayFactory {
        // Create a grid of points
        private static Point3f[] BuildRadialPoints(ProfileDefaults defaults) {
            // Both counts are one more than the number of divisions because the point at angle 2π
            // repeats the point at angle 0, which closes the seam. For example, SideCount 4 gives
            // rings at 0°, 90°, 180°, 270° and 360°.
            int ringCount = defaults.SideCount + 1;
            int stepCount = defaults.StepCount + 1;
            Point3f[] points = new Point3f[ringCount * stepCount];
            double ringAngle = Math.PI * 2 / defaults.SideCount;
            double stepAngle = Math.PI * 2 / defaults.StepCount;
            Vector3f xAxis = new Vector3f(
                Convert.ToSingle(defaults.ConstructionPlane.XAxis.X),
                Convert.ToSingle(defaults.ConstructionPlane.XAxis.Y),
                Convert.ToSingle(defaults.ConstructionPlane.XAxis.Z)
            );
            xAxis.Unitize();
            float scale = Convert.ToSingle(defaults.Scale);
            Point3f start = new Point3f(
                Convert.ToSingle(defaults.ConstructionPlane.Origin.X),
                Convert.ToSingle(defaults.ConstructionPlane.Origin.Y),
                Convert.ToSingle(defaults.ConstructionPlane.OriginZ)
            );
            // Moves the seed point out along the unit X axis by Radius + Scale. Once each small
            // circle of radius Scale is centred Scale further in, the innermost point of every
            // circle sits at distance Radius from the plane origin.
            start.Transform(Transform.Translation((Vector3d)Vector3f.Multiply(Convert.ToSingle(defaults.Radius) + scale, xAxis)));
            for (int ring = 0; ring < ringCount; ring++) {
                Point3f ringPoint = new Point3f(start.X, start.Y, start.Z);
                Vector3d axis = new Vector3d(defaults.ConstructionPlane.YAxis);
                axis.Unitize();
                // Rotates about the plane normal through the origin. The same rotation is applied
                // to the Y axis, so every ring's circle axis stays tangent to the large circle.
                Transform rotation = Transform.Rotation(ring * ringAngle, defaults.ConstructionPlane.Normal, defaults.ConstructionPlane.Origin);
                ringPoint.Transform(rotation);
                axis.Transform(rotation);
                Vector3d toCenter = defaults.ConstructionPlane.Origin - (Point3d)ringPoint;
                toCenter.Unitize();
                Point3f center = new Point3f(ringPoint.X, ringPoint.Y, ringPoint.Z);
                // The centre of this ring's small circle lies Scale toward the plane origin from
                // ringPoint. The steps below sweep ringPoint around that centre, which traces a
                // circle of radius Scale.
                center.Transform(Transform.Translation(scale * toCenter));
                // Points are stored ring-major: ring r occupies indices r * stepCount up to r *
                // stepCount + stepCount - 1.
                int offset = ring * stepCount;
                for (int step = 0;step < stepCount;step++) {
                    Point3f point = new Point3f(ringPoint.X, ringPoint.Y, ringPoint.Z);
                    point.Transform(Transform.Rotation(step * stepAngle, axis, center));
                    points[offset + step] = point;
                }
            }
            return points;
        }
        internal static ClayResult CreatePolarClay(TrimSettings settings) {
            // Zero or negative segment counts are rejected before any division by them in
            // BuildPlanarGridPoints.
            if (settings.TrimSegmentsU < 1 || settings.TrimSegmentsV < 1) {
                return new ClayResult {
                    ErrorMessage = StringTable.GetString(2928)
                };
            }
            // The grid is built on the world XY plane and moved into ConstructionPlane only after
            // the mesh exists.
            Point3f[] points = BuildPlanarGridPoints(settings);
            ClayMeshBuilder.WrapMode wrapMode = ClayMeshBuilder.WrapMode.None;
            // Both flags set gives Both. When only one flag is set, the mode names the opposite
            // end: a trimmed end gives Start, and a trimmed start gives End.
            if (settings.IsTrimmedStart && settings.IsTrimmedEnd) {
                wrapMode = ClayMeshBuilder.WrapMode.Both;
            } else if (settings.IsTrimmedEnd) {
                wrapMode = ClayMeshBuilder.WrapMode.Start;
            } else if (settings.IsTrimmedStart) {
                wrapMode = ClayMeshBuilder.WrapMode.End;
            }
            // The row length is TrimSegmentsU + 1 columns and the row count is TrimSegmentsV + 1
            // rows, matching the layout from BuildPlanarGridPoints. EndTrimIndex is passed before
            // StartTrimIndex.
            ClayMeshBuilder builder = new ClayMeshBuilder(points,
              settings.TrimSegmentsU + 1,
              settings.TrimSegmentsV + 1, wrapMode,
              settings.EndTrimIndex,
              settings.StartTrimIndex);
            Clay clay = builder.Clay;
            clay.TransformVertices(Transform.PlaneToPlane(Plane.WorldXY, settings.ConstructionPlane));
            return new ClayResult {
                Clays = new Clay[1] { clay }
            };
        }
        // Creates the points of a polar grid mesh
        private static Point3f[] BuildPlanarGridPoints(TrimSettings settings) {
            Point3d origin = Plane.WorldXY.Origin;
            Vector3d normal = Plane.WorldXY.Normal;
            int segmentsU = settings.TrimSegmentsU;
            int segmentsV = settings.TrimSegmentsV;
            int countU = segmentsU + 1;
            int countV = segmentsV + 1;
            Point3f[] points = new Point3f[countU * countV];
            double angleStep = Math.PI * 2 / segmentsU;
            // The radius shrinks linearly from TrimWidth at row 0 to TrimDepth at the last row
            // while the height rises to TrimHeight. For example, width 10, depth 4, height 6 and 3
            // V segments give radii 10, 8, 6, 4 at heights 0, 2, 4, 6.
            double radiusStep = (settings.TrimWidth - settings.TrimDepth) / segmentsV;
            double heightStep = settings.TrimHeight / segmentsV;
            int index = 0;
            for (int row = 0;row < countV;row++) {
                Point3f rowStart = new Point3f((float)origin.X, (float)origin.Y, (float)origin.Z);
                rowStart.X += Convert.ToSingle(settings.TrimWidth - radiusStep * row);
                // The last column is at angle 2π and lands on the first column's position, giving
                // a closed seam with a duplicated point.
                for (int column = 0;column < countU;column++) {
                    double angle = angleStep * column;
                    Point3f point = new Point3f(rowStart.X, rowStart.Y, rowStart.Z);
                    point.Transform(Transform.Rotation(angle, normal, origin));
                    Transform lift = Transform.Translation(row * heightStep * normal);
                    point.Transform(lift);
                    points[index] = point;
                    index++;
                }
            }
            return points;
        }
        internal static ClayResult CreateCurveClay(CurveProfile profile) {
            // StartIndex is used as a row divisor in BuildCurveSweepPoints, so it has to be at
            // least 1.
            if (profile.StartIndex < 1) {
                return new ClayResult { ErrorMessage = string.Format(StringTable.GetString(3058), profile.StartIndex)};
            }
            if (profile.PointCount < 1) {
                return new ClayResult { ErrorMessage = string.Format(StringTable.GetString(3151), profile.PointCount)};
            }
            CurveParameters built = CurveDivider.BuildCurveParameters(new List<Curve> { profile.ProfileCurve });
            CurveParameters parameters = built;
            Point3f[] points = BuildCurveSweepPoints(profile, parameters);
            // A null array signals that curve sampling failed.
            if (points == null) {
                return new ClayResult { ErrorMessage = StringTable.GetString(3324) };
            }
            // This row count has to match the one BuildCurveSweepPoints uses: StartIndex + 1, or 2
            // * StartIndex + 1 when IsSelected is true.
            int rowCount = profile.StartIndex + 1;
            if (profile.IsSelected) {
                rowCount += profile.StartIndex;
            }
            ClayMeshBuilder.WrapMode wrapMode = ClayMeshBuilder.WrapMode.None;
            // The same pattern as CreatePolarClay: IsFlipped alone selects Start, and IsDirty
            // alone selects End.
            if (profile.IsFlipped && profile.IsDirty) {
                wrapMode = ClayMeshBuilder.WrapMode.Both;
            } else if (profile.IsFlipped) {
                wrapMode = ClayMeshBuilder.WrapMode.Start;
            } else if (profile.IsDirty) {
                wrapMode = ClayMeshBuilder.WrapMode.End;
            }
            // The row length handed to the builder is SegmentCount * PointCount + 1, taken from
            // the curve parameters rather than from the sampled array. The two have to agree for
            // the grid to line up.
            ClayMeshBuilder builder = new ClayMeshBuilder(points,
              parameters.SegmentCount * profile.PointCount + 1,
              rowCount, wrapMode,
              profile.LastIndex, profile.SelectedIndex);
            return new ClayResult {
                Clays = new Clay[1] { builder.Clay }
            };
        }
        // Creates the points of a curve sweep mesh
        private static Point3f[] BuildCurveSweepPoints(CurveProfile profile, CurveParameters parameters) {
            // When IsSelected is true the sweep extends on both sides of the curve, so it needs
            // StartIndex rows each way plus the base row.
            int rowCount = profile.IsSelected ? profile.StartIndex + 1 + profile.StartIndex : profile.StartIndex + 1;
            SampledCurves sampled = CurveDivider.SampleCurves(parameters, new List<Curve>(new Curve[1] { profile.ProfileCurve }), profile.PointCount, null);
            SampledCurves samples = sampled;
            if (samples.HasError) {
                return null;
            }
            Point3d[] curvePoints = samples.Curves[0].ToArray();
            // This is the per-row offset distance. For example, Margin 2 and StartIndex 4 give
            // 0.5, so with IsSelected the 9 rows sit at -2, -1.5, … up to +2 along a unit normal.
            float step = (float)(profile.Margin / profile.StartIndex);
            int pointCount = curvePoints.Length;
            Point3f[] points = new Point3f[rowCount * pointCount];
            for (int index = 0; index < pointCount; index++)
            {
                points[index] = new Point3f((float)curvePoints[index].X, (float)curvePoints[index].Y, (float)curvePoints[index].Z);
                if (profile.IsSelected)
                {
                    // With IsSelected, the base row is pushed back by Margin against the unitized
                    // normal so that later rows can climb through the curve to the other side.
                    Vector3d offset = profile.PlaneNormal;
                    offset.Reverse();
                    offset.Unitize();
                    points[index].Transform(Transform.Translation(offset * profile.Margin));
                }
            }
            // Every later row is a copy of row 0 shifted by step * row along PlaneNormal as given,
            // not unitized. The offsets therefore equal the Margin fractions only when the normal
            // has unit length.
            for (int row = 1; row < rowCount; row++)
            {
                int rowOffset = pointCount * row;
                for (int column = 0; column < pointCount; column++)
                {
                    Point3f point = new Point3f(points[column].X, points[column].Y, points[column].Z);
                    point.Z += step * row * (float)profile.PlaneNormal.Z;
                    point.Y += step * row * (float)profile.PlaneNormal.Y;
                    point.X += step * row * (float)profile.PlaneNormal.X;
                    points[rowOffset + column] = point;
                }
            }
            return points;
        }
        // Adds end caps to a clay and joins them
        internal static ClayResult AddEndCapsToClay(Clay clay, int startCapSegments, Point3f[] startPoints, int endCapSegments, Point3f[] endPoints) {
            List<Clay> clays = new List<Clay>();
            clays.Add(clay);
            ClayMeshBuilder builder;
            Point3f[] ring;
            // Make the front cap
            if (startCapSegments > -1) {
                builder = new ClayMeshBuilder();
                if (startCapSegments == 0) {
                    // Planar mesh
                    builder.AllocateStorage(startPoints.Length + 1, startPoints.Length, startPoints.Length);
                    builder.AddNGonFace(startPoints);
                } else if (startCapSegments != -1) {
                    // Create an interpolated ring mesh representing the cap
                    builder.AllocateStorage((startPoints.Length + 1) * startCapSegments * 2, startPoints.Length * startCapSegments * 2, startPoints.Length * startCapSegments);
                    // A positive count makes segments + 1 interpolated rings, which are then
                    // meshed as a grid with the boundary point count as row length.
                    ring = ClayMeshBuilder.InterpolateRing(startPoints.Length, startCapSegments + 1, startPoints);
                    builder.DetectMeshTypeFromPoints(ring, startPoints.Length, startCapSegments + 1);
                }
                builder.InitializeClay();
                // A builder that produced no clay is skipped rather than passed to the join.
                if (builder.Clay != null) { clays.Add(builder.Clay); }
            }
            // Make the back cap
            if (endCapSegments > -1) {
                builder = new ClayMeshBuilder();
                if (endCapSegments == 0) {
                    // Planar mesh
                    builder.AllocateStorage(endPoints.Length + 1, endPoints.Length, endPoints.Length);
                    builder.AddNGonFace(endPoints);
                } else {
                    // Create an interpolated ring mesh representing the cap
                    builder.AllocateStorage((endPoints.Length + 1) * endCapSegments * 2, endPoints.Length * endCapSegments * 2, endPoints.Length * endCapSegments);
                    ring = ClayMeshBuilder.InterpolateRing(endPoints.Length, endCapSegments + 1, endPoints);
                    builder.DetectMeshTypeFromPoints(ring, endPoints.Length, endCapSegments + 1);
                }
                builder.InitializeClay();
                if (builder.Clay != null) { clays.Add(builder.Clay); }
            }
            // Only the original clay remains, either because both ends were skipped or because
            // both builders failed. The result is then an error rather than a join of a single
            // clay.
            if (clays.Count <= 1) {
                return new ClayResult { ErrorMessage = StringTable.GetString(3236) };
            }
            return ClayCutter.JoinClays(clays.ToArray(), true, false);
        }
        // Adds end caps to a clay from its vertex indices
        internal static ClayResult AddEndCapsToClay(Clay clay, int startCapSegments, List<int> startIndices, int endCapSegments, List<int> endIndices) {
            // Looks up the positions of the given vertex indices in the clay and delegates to the
            // point-based overload.
            return AddEndCapsToClay(clay, startCapSegments, PointExtensions.GetVertexPoints3f(clay, startIndices), endCapSegments, PointExtensions.GetVertexPoints3f(clay, endIndices));
        }
        private static ClayResult BuildGridClay(Point3f[] points, int uCount, int vCount, int startCap, int endCap, Point3d center, bool closed = true, ClayMeshBuilder.WrapMode wrapMode = ClayMeshBuilder.WrapMode.None) {
            // The closed flag stays true only when the first and last points of row 0 are more
            // than Tolerance apart. A row whose last point repeats its first gives false, so the
            // seam is not closed twice.
            if (closed) {
                Vector3f gap = points[0] - points[uCount - 1];
                closed = gap.Length > Tolerance;
            }
            // Check the points
            if (uCount < 2 || vCount < 2) {
                return new ClayResult {
                    ErrorMessage = StringTable.GetString(3265)
                };
            }
            if (!points.Any()) {
                return new ClayResult {
                    ErrorMessage = StringTable.GetString(3324)
                };
            }
            if (points.Length != uCount*vCount) {
                return new ClayResult {
                    ErrorMessage = StringTable.GetString(3324)
                };
            }
            ClayMeshBuilder builder = new ClayMeshBuilder();
            int startVertices, startEdges;
            int startFaces, endVertices;
            int endEdges, endFaces;
            // Counting vertices/faces
            GetGridIndices(uCount, startCap, endCap, closed, out startVertices, out startEdges, out startFaces, out endVertices, out endEdges, out endFaces);
            // The grid alone has (u - 1)(v - 1) faces, u * v vertices and (u - 1)v + (v - 1)u
            // edges, and the cap counts from GetGridIndices are added on top. For example, u = 4
            // and v = 3 give 6 faces, 12 vertices and 17 edges before caps.
            int faceCount = (uCount - 1) * (vCount - 1) + endFaces + startFaces;
            int vertexCount = uCount * vCount + startVertices + endVertices;
            int edgeCount = (uCount - 1) * vCount + (vCount - 1) * uCount + startEdges + endEdges;
            builder.AllocateStorage(vertexCount, edgeCount, faceCount);
            // Create mesh data for the mesh
            int[] startVertexIndices, endVertexIndices, endEdgeIndices, startEdgeIndices;
            // Alongside building the grid, this returns the vertex and edge indices of the first
            // and last rows. FlagBoundaryEdges uses the edge indices later.
            builder.DetectMeshType(points, uCount, vCount, out startVertexIndices, out startEdgeIndices, out endVertexIndices, out endEdgeIndices);
            Point3f[] startRing;
            if (startCap != -1) {
                startRing = new Point3f[uCount];
                Array.Copy(points, startRing, uCount);
                // The first row is reversed before capping, so the start cap winds opposite to the
                // end cap, which uses the last row in its stored order.
                startRing = startRing.Reverse().ToArray();
                // A row whose points all coincide has collapsed to a point, so it gets no cap.
                if (!ClayMeshBuilder.AllPointsEqual(startRing)) {
                    if (startCap == 0) {
                        AddFaceFromPoints(builder, startRing, closed);
                    } else {
                        // A positive cap count fills the ring with startCap + 1 rings running
                        // toward center, meshed as a grid.
                        Point3f[] capPoints = BuildPlanarGrid(uCount, startCap + 1, startRing, center);
                        builder.DetectMeshTypeFromPoints(capPoints, uCount, startCap + 1);
                    }
                }
            }
            Point3f[] endRing;
            if (endCap != -1) {
                endRing = new Point3f[uCount];
                Array.Copy(points, uCount * vCount - uCount, endRing, 0, uCount);
                if (!ClayMeshBuilder.AllPointsEqual(endRing)) {
                    if (endCap == 0) {
                        AddFaceFromPoints(builder, endRing, closed);
                    } else {
                        Point3f[] capPoints = BuildPlanarGrid(uCount, endCap + 1, endRing, center);
                        builder.DetectMeshTypeFromPoints(capPoints, uCount, endCap + 1);
                    }
                }
            }
            builder.InitializeClay();
            if (wrapMode != ClayMeshBuilder.WrapMode.None) {
                builder.FlagBoundaryEdges(startEdgeIndices, endEdgeIndices, wrapMode, startCap, endCap);
            }
            // The type is chosen from the requested cap counts even when a collapsed ring skipped
            // that cap. Any zero count implies an n-gon face, so the result is typed as NGons.
            if (startCap != -1 || endCap != -1) {
                if (startCap == 0 || endCap == 0) {
                    builder.Clay.ClayType = ClayMeshType.NGons;
                } else {
                    builder.Clay.ClayType = ClayMeshType.RhinoMesh;
                }
            }
            return new ClayResult {
                Clays = new Clay[1] { builder.Clay }
            };
        }
    }
}
