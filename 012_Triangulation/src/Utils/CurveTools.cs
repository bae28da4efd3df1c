using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace Utils
{
	public static class CurveTools
	{
		/// <summary>
		/// Splits the curve at G1 kinks; returns false when no split happens (open curve with no
		/// kinks, or closed curve with no kinks and a smooth seam).
		/// </summary>
		public static bool HasKinks(NurbsCurve curve, out List<Curve> segments, out List<double> points)
		{
			segments = new List<Curve>();
			points = new List<double>();
			List<double> source = new List<double>();
			
			if (curve.IsClosed)
			{
				// A closed curve whose end tangents differ by more than half a degree counts the
				// seam as a kink.
				if (RhinoMath.ToDegrees(Vector3d.VectorAngle(curve.TangentAtStart, curve.TangentAtEnd)) > 0.5)
				{
					points.Add(curve.Domain.T0);
					source.Add(curve.Domain.T0);
				}
			}
			else
			{
				source.Add(curve.Domain.T0);
			}
			double c2 = curve.Domain.T0;
			while (curve.GetNextDiscontinuity(Continuity.G1_continuous, c2, curve.Domain.T1, out c2))
			{
				Point3d aa = curve.PointAt(c2);
				points.Add(c2);
				source.Add(c2);
			}
			if (!curve.IsClosed)
			{
				source.Add(curve.Domain.T1);
			}
			bool isClosed = curve.IsClosed;
			if (isClosed)
			{
				int xc = source.Count;
				int i;
				if (xc != 0)
				{
					if (xc != 1)
					{
						for (i = 0; i < xc; i++)
						{
							double c = source[i];
							// The modulo wraps the last segment from the final kink back to the
							// first, covering the whole loop.
							double c2c = source[(i + 1) % source.Count];
							Curve c8 = curve.Trim(c, c2c);
							if (c8 != null)
							{
								segments.Add(c8);
							}
						}
					}
					else
					{
						Curve curve2 = curve.DuplicateCurve();
						bool flag = curve2.ChangeClosedCurveSeam(points[0]);
						segments.Add(curve2);
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				int xc = source.Count;
				if (xc != 2)
				{
					for (int i = 0; i < xc - 1; i++)
					{
						double a = source[i];
						double b = source[(i + 1) % source.Count];
						Curve curve2 = curve.Trim(a, b);
						if (curve2 != null)
						{
							segments.Add(curve2);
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
			double num;
			NurbsCurve dd = inputCurve.DuplicateCurve().ToNurbsCurve();
			// Moving the seam to the first kink lets Simplify see the curve joined at a corner
			// rather than mid-span.
			bool flag = dd.GetNextDiscontinuity(Continuity.G1_continuous, dd.Domain.T0, dd.Domain.T1, out num);
			if (flag)
			{
				bool flag2 = dd.ChangeClosedCurveSeam(num);
			}
			Curve c2 = dd.Simplify(CurveSimplifyOptions.All, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
			if (c2 != null)
			{
				result = c2.ToNurbsCurve();
			}
			return result;
		}
		public static Curve SimplifyCurve(Curve curve)
		{
			if (curve == null)
			{
				return null;
			}
			// Arcs are raised to degree 3 instead of simplified, which would turn them back into
			// arcs.
			if (curve.IsArc())
			{
				NurbsCurve nurbsCurve = curve.ToNurbsCurve();
				if (nurbsCurve != null)
				{
					bool flag2 = nurbsCurve.IncreaseDegree(3);
				}
				return nurbsCurve;
			}
			Curve curve2 = curve.Simplify(CurveSimplifyOptions.All, 0.001, 0.001);
			if (curve2 == null)
			{
				return curve.ToNurbsCurve();
			}
			if (curve2.IsClosed)
			{
				Curve[] array = curve2.DuplicateSegments();
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = array[i].ToNurbsCurve();
				}
				if (array.Length > 1)
				{
					// With several segments the seam is moved to the end of the first one and
					// simplified again, keeping the original when that fails.
					Curve curve3 = curve2.DuplicateCurve();
					bool flag3 = curve3.ChangeClosedCurveSeam(array[0].Domain.T1);
					curve3 = curve3.Simplify(CurveSimplifyOptions.All, 0.001, 0.001);
					if (curve3 != null)
					{
						curve2 = curve3;
					}
				}
			}
			return curve2.ToNurbsCurve();
		}
	}
}
