/*
 * Carries reference-curve data from BuildCurveParameters to SampleCurves: start point, closed flag
 * and vertex length fractions, where empty fractions mean the whole curve is one segment.
 */
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;

namespace ClayMeshing
{
	internal class CurveParameters : ResultBase
	{
		internal Point3d StartPoint;

		internal List<double> Parameters;

		internal bool IsClosed;

		internal CurveParameters()
		{
			this.StartPoint = Point3d.Unset;
			this.Parameters = new List<double>();
			this.IsClosed = false;
		}

		internal bool HasParameters
		{
			get
			{
				return this.Parameters.Count > 0;
			}
		}

		internal int SegmentCount
		{
			get
			{
				// n+1 fractions bound n segments.
				return (this.Parameters.Count > 0) ? (this.Parameters.Count - 1) : 1;
			}
		}
	}
}
