/*
 * Counts vectors as equal only when they are parallel and point the same way within the tolerance.
 * Every vector gets the comparer's own hash code, so hashed collections always fall through to
 * Equals.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace Triangulation
{
	public class ParallelVectorsComparer : IEqualityComparer<Vector3d>
	{
		public ParallelVectorsComparer(double tolerance)
		{
			this.tolerance = tolerance;
		}
		public bool Equals(Vector3d v1, Vector3d v2)
		{
			return v1.IsParallelTo(v2, tolerance) >= 1;
		}
		public int GetHashCode(Vector3d v)
		{
			return GetHashCode();
		}
		double tolerance;
	}
}
