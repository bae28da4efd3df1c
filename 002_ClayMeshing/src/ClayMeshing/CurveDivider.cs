/*
 * Turns a set of curves into per-curve lists of sample points. Call BuildCurveParameters first: it
 * checks that every curve is open or every curve is closed, and picks the curve with the most
 * polyline segments as the reference. For a multi-segment polyline it records the length fraction
 * at each vertex. SampleCurves then samples each curve in input order. With fractions, each curve
 * is cut at the same fractions, shifted by its offset, and each piece is divided separately.
 * Without them, each curve is divided whole, and a closed freeform curve may have its seam moved
 * first. Failures come back as results carrying a StringTable message, except a failed seam move,
 * which throws.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClayMeshing
{
	internal static class CurveDivider
	{
		internal static SampledCurves SampleCurves(CurveParameters curveParameters, List<Curve> curves, int divisionCount, List<double> offsets = null)
		{
			// Failed parameters, no curves or a non-positive count give an error result and no
			// curve is sampled.
			if (curveParameters == null || curveParameters.HasError || curves == null || curves.Count == 0 || divisionCount <= 0)
			{
				return new SampledCurves
				{
					ErrorMessage = StringTable.GetString(3780)
				};
			}
			// Offsets are read as offsets[j] for each curve, so a supplied list needs at least
			// curves.Count entries; a missing list means 0.0 for every curve.
			bool noOffsets = offsets == null;
			if (noOffsets)
			{
				offsets = new List<double>(curves.Count);
				for (int i = 0; i < curves.Count; i++)
				{
					offsets.Add(0.0);
				}
			}
			SampledCurves sampledCurves = new SampledCurves();
			for (int j = 0; j < curves.Count; j++)
			{
				sampledCurves.Curves.Add(SampleCurve(curveParameters, curves[j], divisionCount, offsets[j]));
			}
			return sampledCurves;
		}

		private static List<Point3d> SampleCurve(CurveParameters curveParameters, Curve curve, int divisionCount, double offset)
		{
			// When parameters exist, both branches end in SampleBySegments. They differ only
			// without parameters: a polyline is divided whole and its offset ignored, while a
			// freeform curve may have its seam shifted first.
			return curve.IsPolyline() ? SamplePolylineCurve(curveParameters, curve, divisionCount, offset) : SampleFreeformCurve(curveParameters, curve, divisionCount, offset);
		}

		private static List<Point3d> SampleFreeformCurve(CurveParameters curveParameters, Curve curve, int divisionCount, double offset)
		{
			bool hasParameters = curveParameters.HasParameters;
			List<Point3d> result;
			if (hasParameters)
			{
				result = SampleBySegments(curveParameters, curve, divisionCount, offset);
			}
			else
			{
				// The offset is a fraction of the domain: on domain [0,4], ParameterAt(0.25) gives
				// t = 1. The curve is duplicated so the caller's curve keeps its seam.
				bool moveSeam = curve.IsClosed && offset > 0.0;
				if (moveSeam)
				{
					Curve seamCurve = curve.DuplicateCurve();
					double t = seamCurve.Domain.ParameterAt(offset);
					bool seamFailed = !seamCurve.ChangeClosedCurveSeam(t);
					if (seamFailed)
					{
						throw new ArgumentException(StringTable.GetString(3857));
					}
					result = DivideCurve(seamCurve, divisionCount);
				}
				else
				{
					result = DivideCurve(curve, divisionCount);
				}
			}
			return result;
		}

		private static List<Point3d> SampleBySegments(CurveParameters curveParameters, Curve curve, int divisionCount, double offset)
		{
			List<Point3d> points = new List<Point3d>();
			double length = curve.GetLength();
			// Parameters holds n+1 fractions for n segments, so this loop runs once per segment.
			// Each fraction is shifted by the offset and wrapped into [0,1): 0.5 with offset 0.7
			// gives 0.2.
			for (int i = 0; i < curveParameters.Parameters.Count - 1; i++)
			{
				double startFraction = (curveParameters.Parameters[i] + offset) % 1.0;
				double endFraction = (curveParameters.Parameters[i + 1] + offset) % 1.0;
				double startLength = startFraction * length;
				double endLength = endFraction * length;
				double startParameter;
				curve.LengthParameter(startLength, out startParameter);
				double endParameter;
				curve.LengthParameter(endLength, out endParameter);
				// With divisionCount > 1, each piece yields its start point, its interior division
				// points and its end point.
				List<Point3d> segmentPoints = DivideCurve(curve.Trim(startParameter, endParameter), divisionCount);
				bool notFirst = i > 0;
				if (notFirst)
				{
					// A later piece begins where the previous one ended, so its first point is
					// dropped. n pieces at count d then give n*d+1 points, e.g. 3 pieces at 4 give
					// 13.
					segmentPoints.RemoveAt(0);
				}
				points.AddRange(segmentPoints);
			}
			return points;
		}

		private static List<Point3d> DivideCurve(Curve curve, int divisionCount)
		{
			Point3d[] divisionPoints;
			// DivideByCount is called without end points, and the two ends are added explicitly
			// below. On an open curve, a count of 4 gives 3 interior points, so 5 points in all; a
			// count of 1 gives only the two ends.
			if (divisionCount > 1)
			{
				curve.DivideByCount(divisionCount, false, out divisionPoints);
			}
			else
			{
				divisionPoints = new Point3d[0];
			}
			Point3d[] allPoints = new Point3d[divisionPoints.Length + 2];
			allPoints[0] = curve.PointAtStart;
			Array.Copy(divisionPoints, 0, allPoints, 1, divisionPoints.Length);
			allPoints[allPoints.Length - 1] = curve.PointAtEnd;
			return Enumerable.ToList<Point3d>(allPoints);
		}

		private static List<Point3d> SamplePolylineCurve(CurveParameters curveParameters, Curve curve, int divisionCount, double offset)
		{
			bool noParameters = !curveParameters.HasParameters;
			List<Point3d> result;
			if (noParameters)
			{
				result = DivideCurve(curve, divisionCount);
			}
			else
			{
				result = SamplePolylineSegments(curveParameters, curve, divisionCount, offset);
			}
			return result;
		}

		private static List<Point3d> SamplePolylineSegments(CurveParameters curveParameters, Curve curve, int divisionCount, double offset)
		{
			return SampleBySegments(curveParameters, curve, divisionCount, offset);
		}

		/// <summary>
		/// An empty input, or curves that are not all open or all closed, give an error result
		/// instead of parameters.
		/// </summary>
		internal static CurveParameters BuildCurveParameters(List<Curve> curves)
		{
			bool noCurves = curves == null || curves.Count == 0;
			if (noCurves)
			{
				return new CurveParameters
				{
					ErrorMessage = StringTable.GetString(3958)
				};
			}
			Curve referenceCurve = FindReferenceCurve(curves);
			bool found = referenceCurve != null;
			CurveParameters result;
			if (found)
			{
				result = CreateParameters(referenceCurve);
			}
			else
			{
				result = new CurveParameters
				{
					ErrorMessage = StringTable.GetString(3999)
				};
			}
			return result;
		}

		private static CurveParameters CreateParameters(Curve referenceCurve)
		{
			CurveParameters curveParameters = new CurveParameters
			{
				StartPoint = referenceCurve.PointAtStart,
				IsClosed = referenceCurve.IsClosed
			};
			// A single-segment reference leaves Parameters empty, so HasParameters is false and
			// every curve is later divided whole.
			bool singleSegment = GetSegmentCount(referenceCurve) == 1;
			CurveParameters result;
			if (singleSegment)
			{
				result = curveParameters;
			}
			else
			{
				List<double> parameters = GetSegmentParameters(referenceCurve);
				bool hasParameters = parameters != null;
				if (hasParameters)
				{
					curveParameters.Parameters = parameters;
					result = curveParameters;
				}
				else
				{
					result = new CurveParameters
					{
						ErrorMessage = StringTable.GetString(4078)
					};
				}
			}
			return result;
		}

		/// <summary>
		/// Segment lengths 2, 3 and 5 (total 10) give [0, 0.2, 0.5, 1.0]. The loop skips the last
		/// segment and appends exactly 1.0, so the final fraction carries no rounding error.
		/// </summary>
		private static List<double> GetSegmentParameters(Curve referenceCurve)
		{
			Polyline polyline;
			bool notPolyline = !referenceCurve.TryGetPolyline(out polyline);
			List<double> result;
			if (notPolyline)
			{
				result = null;
			}
			else
			{
				double length = referenceCurve.GetLength();
				Line[] segments = polyline.GetSegments();
				List<double> list = new List<double>(segments.Length + 1)
				{
					0.0
				};
				double runningLength = 0.0;
				for (int i = 0; i < segments.Length - 1; i++)
				{
					runningLength += segments[i].Length;
					list.Add(runningLength / length);
				}
				list.Add(1.0);
				result = list;
			}
			return result;
		}

		/// <summary>
		/// Any curve whose open/closed state differs from the first curve's gives null. On equal
		/// segment counts, the earlier curve stays the reference, because a later curve must have
		/// strictly more segments to replace it.
		/// </summary>
		private static Curve FindReferenceCurve(List<Curve> curves)
		{
			Curve curve = null;
			bool isClosed = curves[0].IsClosed;
			int maxSegments = -1;
			using (List<Curve>.Enumerator enumerator = curves.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Curve current = enumerator.Current;
					bool mismatch = current.IsClosed != isClosed;
					if (mismatch)
					{
						return null;
					}
					int segmentCount = GetSegmentCount(current);
					bool more = segmentCount > maxSegments;
					if (more)
					{
						curve = current;
						maxSegments = segmentCount;
					}
				}
			}
			return curve;
		}

		private static int GetSegmentCount(Curve curve)
		{
			// A curve that is not a polyline, or whose polyline cannot be extracted, counts as one
			// segment.
			bool isPolyline = curve.IsPolyline();
			if (isPolyline)
			{
				Polyline polyline;
				bool gotPolyline = curve.TryGetPolyline(out polyline);
				if (gotPolyline)
				{
					return polyline.SegmentCount;
				}
			}
			return 1;
		}
	}
}
