/*
 * Builds "clay" meshes from settings, from a pair of curves, and from one- or two-rail sweeps. For
 * curves, it duplicates and optionally reverses the inputs, samples both through CurveDivider, and
 * joins each sample pair with a straight or arced rail. When a bulge is set, each rail can also be
 * mirrored through the plane. ClayMeshBuilder then turns the flat row-major point array into a
 * Clay. Sweeps try the SweepOneRail or SweepTwoRail object first and fall back to
 * Brep.CreateFromSweep. The resulting faces are meshed, welded and passed to
 * ClayCutter.OffsetClay. Every failure path shown returns a ClayResult carrying a StringTable
 * message rather than a Clay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClayKernel.Geometry;
using ClayKernel.Parameters;
using Rhino;
using Rhino.Geometry;

namespace ClayMeshing
{
	internal static partial class ClayFactory
	{
		/// <summary>
		/// Returns a flat z=0 grid centred on the origin with (GridCountU+1)*(GridCountV+1) points
		/// in row-major order. For example, Width 10 with GridCountU 2 gives x values -5, 0 and 5.
		/// </summary>
		private static Point3f[] CreateGridPoints(WorldPlaneSettings settings)
		{
			float startX = Convert.ToSingle(0d - settings.Width / 2d);
			float startY = Convert.ToSingle(0d - settings.Depth / 2d);
			float z = Convert.ToSingle(0);
			float stepX = Convert.ToSingle(settings.Width) / settings.GridCountU;
			float stepY = Convert.ToSingle(settings.Depth) / settings.GridCountV;
			float y = startY;
			int rowCount = settings.GridCountV + 1;
			int columnCount = settings.GridCountU + 1;
			Point3f[] points = new Point3f[rowCount * columnCount];
			for (int row = 0; row < rowCount; row++)
			{
				float x = Convert.ToSingle(startX);
				for (int column = 0; column < columnCount; column++)
				{
					// Row-major slot: each row of columnCount points follows the previous one.
					int index = columnCount * row + column;
					Point3f point = new Point3f(x, y, z);
					// x is built up by repeated addition, so the last column can drift from
					// startX+Width by float rounding.
					x += stepX;
					points[index] = point;
				}
				y += stepY;
			}
			return points;
		}

		internal static ClayResult CreateClayFromCurves(CreateBy2CurvesParameters parameters)
		{
			Clay clay;
			if (parameters == null || parameters.PointCount <= 0 || parameters.SegmentCount <= 0 || !parameters.Plane.IsValid)
			{
				return new ClayResult()
				{
					ErrorMessage = StringTable.GetString(379)
				};
			}
			// Curve.Reverse changes a curve in place, so working on duplicates leaves the caller's
			// curves unchanged.
			Curve firstCurve = parameters.FirstCurve.DuplicateCurve();
			Curve secondCurve = parameters.SecondCurve.DuplicateCurve();
			if (parameters.IsSymmetric)
			{
				firstCurve.Reverse();
			}
			if (parameters.IsFlipped)
			{
				secondCurve.Reverse();
			}
			List<Curve> curves = new List<Curve>(2)
			{
				firstCurve,
				secondCurve
			};
			CurveParameters curveParameters = CurveDivider.BuildCurveParameters(curves);
			if (curveParameters.HasError)
			{
				return new ClayResult()
				{
					ErrorMessage = curveParameters.ErrorMessage
				};
			}
			// Mirroring applies only when UseCurveDirection is set and StartParameter is non-zero.
			// In that case each rail row holds 2*SegmentCount+1 points instead of SegmentCount+1.
			bool mirrored = (!parameters.UseCurveDirection ? false : Math.Abs(parameters.StartParameter) > 0);
			Point3f[] points = ClayFactory.SamplePointsFromCurvePair(parameters, curveParameters, curves, mirrored);
			if (points == null)
			{
				return new ClayResult()
				{
					ErrorMessage = StringTable.GetString(444)
				};
			}
			// ReverseOrder and TrimAtEnds together give Both; ReverseOrder alone gives End;
			// TrimAtEnds alone gives Start; neither gives None.
			ClayMeshBuilder.WrapMode wrapMode = ClayMeshBuilder.WrapMode.None;
			if (parameters.ReverseOrder && parameters.TrimAtEnds)
			{
				wrapMode = ClayMeshBuilder.WrapMode.Both;
			}
			else if (parameters.ReverseOrder)
			{
				wrapMode = ClayMeshBuilder.WrapMode.End;
			}
			else if (parameters.TrimAtEnds)
			{
				wrapMode = ClayMeshBuilder.WrapMode.Start;
			}
			// Rows run along the sampled curves and columns run across each rail. With
			// SegmentCount 4, there are 5 columns, or 5+5-1=9 when mirrored, matching the row
			// width used in BuildRailPoints.
			int rowCount = curveParameters.SegmentCount * parameters.PointCount + 1;
			int columnCount = parameters.SegmentCount + 1;
			if (!mirrored)
			{
				clay = new ClayMeshBuilder(points, columnCount, rowCount, wrapMode, parameters.EndIndex, parameters.StartIndex).Clay;
			}
			else
			{
				ClayMeshBuilder builder = new ClayMeshBuilder(points, columnCount + columnCount - 1, rowCount, wrapMode, parameters.EndIndex, parameters.StartIndex);
				clay = builder.Clay;
			}
			ClayResult result = new ClayResult();
			Clay[] clays = new Clay[1];
			clays[0] = clay;
			result.Clays = clays;
			return result;
		}

		/// <summary>
		/// Returns null when sampling reports an error, or when BuildRailPoints cannot measure the
		/// curve distances; the caller maps either case to message 444.
		/// </summary>
		private static Point3f[] SamplePointsFromCurvePair(CreateBy2CurvesParameters parameters, CurveParameters curveParameters, List<Curve> curves, bool mirrored)
		{
			SampledCurves sampledCurves = CurveDivider.SampleCurves(curveParameters, curves, parameters.PointCount, null);
			if (sampledCurves.HasError)
			{
				return null;
			}
			Point3d[] firstPoints = sampledCurves.Curves[0].ToArray();
			Point3d[] secondPoints = sampledCurves.Curves[1].ToArray();
			// The first curve's sample count sets the number of rows, so secondPoints is indexed
			// with the same range.
			return ClayFactory.BuildRailPoints(parameters, curves[0], curves[1], firstPoints.Length, firstPoints, secondPoints, mirrored);
		}

		/// <summary>
		/// Fills one row per sample pair, running from the second-curve point to the first-curve
		/// point. In mirrored mode the row is laid out symmetrically. With SegmentCount 2 the width
		/// is 5: j=0 fills slots 0 and 4 with the same point, j=1 fills slot 1 and its reflection
		/// in slot 3, and j=2 fills only the centre slot 2.
		/// </summary>
		private static Point3f[] BuildRailPoints(CreateBy2CurvesParameters parameters, Curve firstCurve, Curve secondCurve, int sampleCount, Point3d[] firstPoints, Point3d[] secondPoints, bool mirrored)
		{
			int pointsPerRail = parameters.SegmentCount + 1;
			int totalCount = sampleCount * pointsPerRail;
			if (mirrored)
			{
				totalCount = sampleCount * (pointsPerRail + pointsPerRail - 1);
			}
			Point3f[] points = new Point3f[totalCount];
			double maxDistance;
			double minDistance;
			if (!ClayFactory.TryGetDistanceRange(firstCurve, secondCurve, out maxDistance, out minDistance))
			{
				return null;
			}
			for (int i = 0; i < sampleCount; i++)
			{
				// Mirrored rows are pointsPerRail+SegmentCount wide, which equals
				// 2*SegmentCount+1.
				int rowStart = (mirrored ? i * (pointsPerRail + parameters.SegmentCount) : i * pointsPerRail);
				int rowEnd = rowStart + pointsPerRail + parameters.SegmentCount;
				Curve segment = ClayFactory.CreateRailSegment(parameters, secondPoints[i], firstPoints[i], maxDistance);
				// DivideByCount with ends included yields SegmentCount+1 parameters. If it returns
				// null, every column in the row falls back to the first-curve sample.
				double[] segmentParameters = segment.DivideByCount(parameters.SegmentCount, true);
				for (int j = 0; j < pointsPerRail; j++)
				{
					int index = rowStart + j;
					Point3f point = (segmentParameters == null ? PointExtensions.ToPoint3f(firstPoints[i]) : PointExtensions.ToPoint3f(segment.PointAt(segmentParameters[j])));
					points[index] = point;
					if (mirrored && j < pointsPerRail - 1)
					{
						int mirrorIndex = rowEnd - j - 1;
						// The first rail point is copied unreflected to the opposite end, so both
						// row ends share the second-curve point.
						if (j != 0)
						{
							Transform transform = Transform.Mirror(parameters.Plane);
							Point3f mirroredPoint = point;
							mirroredPoint.Transform(transform);
							points[mirrorIndex] = mirroredPoint;
						}
						else
						{
							points[mirrorIndex] = point;
						}
					}
				}
			}
			return points;
		}

		/// <summary>
		/// Samples the first curve at DefaultResolution divisions and finds the closest point on
		/// the second curve for each sample. The search radius is the diagonal of both curves'
		/// combined bounding box. It reports the largest and smallest gaps found, and returns false
		/// only if no sample changed the sentinel values.
		/// </summary>
		private static bool TryGetDistanceRange(Curve firstCurve, Curve secondCurve, out double maxDistance, out double minDistance)
		{
			BoundingBox boundingBox = firstCurve.GetBoundingBox(false);
			boundingBox.Union(secondCurve.GetBoundingBox(false));
			double[] curveParameters = firstCurve.DivideByCount(DefaultResolution, true);
			maxDistance = double.MinValue;
			minDistance = double.MaxValue;
			foreach (double parameter in curveParameters)
			{
				Point3d point = firstCurve.PointAt(parameter);
				double closestParameter;
				secondCurve.ClosestPoint(point, out closestParameter, boundingBox.Diagonal.Length);
				Point3d closestPoint = secondCurve.PointAt(closestParameter);
				double distance = point.DistanceTo(closestPoint);
				if (distance > maxDistance)
				{
					maxDistance = distance;
				}
				if (distance < minDistance)
				{
					minDistance = distance;
				}
			}
			if (maxDistance <= double.MinValue || minDistance >= double.MaxValue)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Bulges the rail by lifting its midpoint along the plane normal by StartParameter scaled
		/// by length/referenceDistance. The longest span therefore gets the full offset:
		/// StartParameter 2, length 5 and maximum 10 give an offset of 1. A near-zero
		/// StartParameter yields a straight LineCurve instead of an arc.
		/// </summary>
		private static Curve CreateRailSegment(CreateBy2CurvesParameters parameters, Point3d start, Point3d end, double referenceDistance)
		{
			Line line = new Line(start, end);
			Point3d midPoint = line.PointAt(0.5);
			double ratio = line.Length / referenceDistance;
			double offset = parameters.StartParameter * ratio;
			midPoint.Transform(Transform.Translation(parameters.Plane.Normal * offset));
			if (Math.Abs(parameters.StartParameter) <= Tolerance)
			{
				return new LineCurve(start, end);
			}
			return new ArcCurve(new Arc(start, midPoint, end));
		}

		/// <summary>
		/// An empty or missing section list is rejected before sweeping. MiterType 2 is passed to
		/// the sweep, and an empty sweep result triggers the Brep.CreateFromSweep fallback using
		/// the model tolerance.
		/// </summary>
		internal static ClayResult CreateSweepOneRailClay(RailCurveSet curveSet)
		{
			if (curveSet.SectionCurves == null || curveSet.SectionCurves.Count < 1)
			{
				return new ClayResult()
				{
					ErrorMessage = StringTable.GetString(525)
				};
			}
			Brep[] breps = new SweepOneRail()
			{
				ClosedSweep = curveSet.IsRailClosed,
				MiterType = 2
			}.PerformSweep(curveSet.RailCurve, curveSet.SectionCurves);
			if (!breps.Any<Brep>())
			{
				breps = Brep.CreateFromSweep(curveSet.RailCurve, curveSet.SectionCurves, curveSet.HasClosedSection, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
			}
			if (breps.Any<Brep>())
			{
				// The meshed sweep is wrapped in a Clay and passed through OffsetClay with the
				// model absolute tolerance and no BitArray.
				return ClayCutter.OffsetClay(new Clay(ClayFactory.ConvertBrepsToMesh(breps, curveSet.InitialPointCount, curveSet.MaxPointCount)), RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, (BitArray)null);
			}
			return new ClayResult()
			{
				ErrorMessage = StringTable.GetString(592)
			};
		}

		/// <summary>
		/// Same flow as the one-rail sweep, but it needs both rails and sets MaintainHeight on the
		/// two-rail sweep.
		/// </summary>
		internal static ClayResult CreateSweepTwoRailClay(DualRailCurveSet curveSet)
		{
			if (curveSet.RailCurve == null || curveSet.SecondRailCurve == null || curveSet.SectionCurves == null || curveSet.SectionCurves.Count < 1)
			{
				return new ClayResult()
				{
					ErrorMessage = StringTable.GetString(669)
				};
			}
			Brep[] breps = new SweepTwoRail()
			{
				ClosedSweep = curveSet.IsRailClosed,
				MaintainHeight = true
			}.PerformSweep(curveSet.RailCurve, curveSet.SecondRailCurve, curveSet.SectionCurves);
			if (!breps.Any<Brep>())
			{
				breps = Brep.CreateFromSweep(curveSet.RailCurve, curveSet.SecondRailCurve, curveSet.SectionCurves, curveSet.HasClosedSection, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
			}
			if (breps.Any<Brep>())
			{
				return ClayCutter.OffsetClay(new Clay(ClayFactory.ConvertBrepsToMesh(breps, curveSet.InitialPointCount, curveSet.MaxPointCount)), RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, (BitArray)null);
			}
			return new ClayResult()
			{
				ErrorMessage = StringTable.GetString(736)
			};
		}

		/// <summary>
		/// Meshes each face through its NURBS form with the given u and v counts; a face without a
		/// NURBS form adds an empty mesh. Each brep's mesh is welded and has identical vertices
		/// merged before it is appended, and the combined mesh is welded once more.
		/// </summary>
		private static Mesh ConvertBrepsToMesh(Brep[] breps, int uCount, int vCount)
		{
			Mesh mesh = new Mesh();
			foreach (Brep brep in breps)
			{
				Mesh brepMesh = new Mesh();
				foreach (BrepFace face in brep.Faces)
				{
					NurbsSurface nurbsSurface = face.ToNurbsSurface();
					Mesh faceMesh = new Mesh();
					if (nurbsSurface != null)
					{
						PointExtensions.ConvertSurfaceToMesh(nurbsSurface, uCount, vCount, out faceMesh);
					}
					brepMesh.Append(faceMesh);
				}
				brepMesh.Weld(RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
				brepMesh.Vertices.CombineIdentical(true, true);
				mesh.Append(brepMesh);
			}
			mesh.Weld(RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
			return mesh;
		}

		/// <summary>
		/// Builds a cone-like clay around world XY and then maps it onto ConstructionPlane. Columns
		/// run around each ring (LoftSegmentsU+1) and rows run up the rings (LoftSegmentsV+1).
		/// IsFlipped selects Start wrapping instead of Both.
		/// </summary>
		internal static ClayResult CreateCircularClay(LoftSettings settings)
		{
			if (settings == null || settings.LoftSegmentsU < 1 || settings.LoftSegmentsV < 1)
			{
				return new ClayResult()
				{
					ErrorMessage = StringTable.GetString(813)
				};
			}
			ClayMeshBuilder builder = new ClayMeshBuilder(ClayFactory.CreateRadialPoints(settings), settings.LoftSegmentsU + 1, settings.LoftSegmentsV + 1, (settings.IsFlipped ? ClayMeshBuilder.WrapMode.Start : ClayMeshBuilder.WrapMode.Both), -1, settings.SelectedIndex);
			builder.Clay.TransformVertices(Transform.PlaneToPlane(Plane.WorldXY, settings.ConstructionPlane));
			ClayResult result = new ClayResult();
			Clay[] clays = new Clay[1];
			clays[0] = builder.Clay;
			result.Clays = clays;
			return result;
		}

		/// <summary>
		/// Ring i has radius LoftWidth-i*radiusStep and height i*heightStep, and the final ring
		/// collapses to an apex at LoftHeight. For example, width 4, height 6 and LoftSegmentsV 2
		/// give radius 4 at z 0, radius 2 at z 3, and the apex at z 6.
		/// </summary>
		private static Point3f[] CreateRadialPoints(LoftSettings settings)
		{
			double angleStep = 2 * Math.PI / (double)settings.LoftSegmentsU;
			Point3d origin = Plane.WorldXY.Origin;
			Vector3d normal = Plane.WorldXY.Normal;
			int pointsPerRing = settings.LoftSegmentsU + 1;
			int ringCount = settings.LoftSegmentsV + 1;
			Point3f[] points = new Point3f[pointsPerRing * ringCount];
			float radiusStep = Convert.ToSingle(settings.LoftWidth / (double)settings.LoftSegmentsV);
			double heightStep = settings.LoftHeight / (double)settings.LoftSegmentsV;
			int index = 0;
			for (int i = 0; i < ringCount - 1; i++)
			{
				Point3f ringStart = new Point3f((float)origin.X, (float)origin.Y, (float)origin.Z);
				ringStart.X += Convert.ToSingle(settings.LoftWidth - radiusStep * (float)i);
				for (int j = 0; j < pointsPerRing; j++)
				{
					// The last column reaches angle 2π, repeating the first column's position to
					// close the seam.
					double angle = angleStep * (double)j;
					Point3f point = new Point3f(ringStart.X, ringStart.Y, ringStart.Z);
					point.Transform(Transform.Rotation(angle, normal, origin));
					point.Transform(Transform.Translation((double)i * heightStep * normal));
					points[index] = point;
					index++;
				}
			}
			Transform transform = Transform.Translation(normal * settings.LoftHeight);
			Point3f apex = new Point3f(Convert.ToSingle(origin.X), Convert.ToSingle(origin.Y), Convert.ToSingle(origin.Z));
			apex.Transform(transform);
			for (int k = 0; k < pointsPerRing; k++)
			{
				// Fills the final ring's slots, which the loop above skipped, with the apex point.
				points[points.Length - k - 1] = apex;
			}
			return points;
		}
	}
}
