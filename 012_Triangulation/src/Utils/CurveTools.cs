/*
 * Splits NURBS curves at tangent kinks and simplifies curves. HasKinks collects split parameters
 * from G1 discontinuities, then trims the curve between consecutive parameters. On a closed curve
 * it also adds the seam as a split when the end tangents differ by more than half a degree. Both
 * SimplifyCurve overloads work on a copy and fall back when simplification returns null. The
 * NurbsCurve overload reads its tolerance from the active Rhino document.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace Utils
{
	public static class CurveTools
	{
		public static bool HasKinks(NurbsCurve curve, out List<Curve> segments, out List<double> kinks)
		{
			segments = new List<Curve>();
			kinks = new List<double>();
			List<double> splits = new List<double>();
			
			if (curve.IsClosed)
			{
				if (RhinoMath.ToDegrees(Vector3d.VectorAngle(curve.TangentAtStart, curve.TangentAtEnd)) > 0.5)
				{
					kinks.Add(curve.Domain.T0);
					splits.Add(curve.Domain.T0);
				}
			}
			else
			{
				splits.Add(curve.Domain.T0);
			}
			double kink = curve.Domain.T0;
			while (curve.GetNextDiscontinuity(Continuity.G1_continuous, kink, curve.Domain.T1, out kink))
			{
				kinks.Add(kink);
				splits.Add(kink);
			}
			if (!curve.IsClosed)
			{
				splits.Add(curve.Domain.T1);
			}
			if (curve.IsClosed)
			{
				int splitCount = splits.Count;
				int i;
				if (splitCount != 0)
				{
					if (splitCount != 1)
					{
						for (i = 0; i < splitCount; i++)
						{
							double start = splits[i];
							// The modulo wraps the last pair around the ring. With splits 0.3 and
							// 0.7, the segments run from 0.3 to 0.7 and from 0.7 back around to
							// 0.3.
							double end = splits[(i + 1) % splits.Count];
							Curve segment = curve.Trim(start, end);
							if (segment != null)
							{
								segments.Add(segment);
							}
						}
					}
					else
					{
						// One split cannot bound two pieces, so the whole curve is returned with
						// its seam moved to that kink.
						Curve reseamed = curve.DuplicateCurve();
						reseamed.ChangeClosedCurveSeam(kinks[0]);
						segments.Add(reseamed);
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				int splitCount = splits.Count;
				// An open curve's splits are bracketed by both domain ends, so exactly two splits
				// means there is no interior kink.
				if (splitCount != 2)
				{
					// Stopping one short of the count pairs each split with the next one without
					// wrapping. For example, splits 0, 0.3, 0.7 and 1 give three segments.
					for (int i = 0; i < splitCount - 1; i++)
					{
						double start = splits[i];
						double end = splits[(i + 1) % splits.Count];
						Curve segment = curve.Trim(start, end);
						if (segment != null)
						{
							segments.Add(segment);
						}
					}
				}
				else
				{
					return false;
				}
			}
			return true;
		}
		public static NurbsCurve SimplifyCurve(NurbsCurve inputCurve)
		{
			NurbsCurve result = inputCurve;
			double kink;
			NurbsCurve reseamed = inputCurve.DuplicateCurve().ToNurbsCurve();
			if (reseamed.GetNextDiscontinuity(Continuity.G1_continuous, reseamed.Domain.T0, reseamed.Domain.T1, out kink))
			{
				reseamed.ChangeClosedCurveSeam(kink);
			}
			// The model absolute tolerance is passed as both the distance and the angle argument.
			Curve simplified = reseamed.Simplify(CurveSimplifyOptions.All, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
			if (simplified != null)
			{
				result = simplified.ToNurbsCurve();
			}
			return result;
		}
		public static Curve SimplifyCurve(Curve curve)
		{
			if (curve == null)
			{
				return null;
			}
			if (curve.IsArc())
			{
				NurbsCurve nurbsCurve = curve.ToNurbsCurve();
				if (nurbsCurve != null)
				{
					// Arcs skip Simplify and are returned as NURBS raised to degree 3.
					nurbsCurve.IncreaseDegree(3);
				}
				return nurbsCurve;
			}
			Curve simplified = curve.Simplify(CurveSimplifyOptions.All, 0.001, 0.001);
			if (simplified == null)
			{
				return curve.ToNurbsCurve();
			}
			if (simplified.IsClosed)
			{
				Curve[] segments = simplified.DuplicateSegments();
				for (int i = 0; i < segments.Length; i++)
				{
					segments[i] = segments[i].ToNurbsCurve();
				}
				if (segments.Length > 1)
				{
					// A closed result with several segments gets its seam moved to the end of the
					// first segment and is simplified again. The earlier result is kept if this
					// second pass fails.
					Curve reseamed = simplified.DuplicateCurve();
					reseamed.ChangeClosedCurveSeam(segments[0].Domain.T1);
					reseamed = reseamed.Simplify(CurveSimplifyOptions.All, 0.001, 0.001);
					if (reseamed != null)
					{
						simplified = reseamed;
					}
				}
			}
			return simplified.ToNurbsCurve();
		}
	}
}
