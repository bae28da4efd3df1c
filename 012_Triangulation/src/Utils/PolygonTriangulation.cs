using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Utils
{
	/// <summary>
	/// Splits a planar polygon into triangles by ear clipping. The corners are measured in the
	/// given plane; the returned sets hold positions in the corner array, in the polygon's own
	/// winding.
	/// </summary>
	public class PolygonTriangulation
	{
		public PolygonTriangulation(Point3f[] points, Plane plane)
		{
			corners = new Point2d[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				plane.ClosestParameter(points[i], out double u, out double v);
				corners[i] = new Point2d(u, v);
			}
			double area = 0;
			for (int i = 0; i < corners.Length; i++)
			{
				Point2d p = corners[i], q = corners[(i + 1) % corners.Length];
				area += p.X * q.Y - q.X * p.Y;
			}
			// A clockwise outline (seen from the plane's normal) turns the other way at its convex
			// corners.
			orientation = area < 0 ? -1 : 1;
		}

		/// <summary>
		/// Corners where the outline turns with its winding are convex, the others reflex.
		/// </summary>
		public void GetVertexTypes(out HashSet<int> convex, out HashSet<int> reflex)
		{
			convex = new HashSet<int>();
			reflex = new HashSet<int>();
			int n = corners.Length;
			for (int i = 0; i < n; i++)
			{
				if (Turn(corners[(i + n - 1) % n], corners[i], corners[(i + 1) % n]) >= 0)
				{
					convex.Add(i);
				}
				else
				{
					reflex.Add(i);
				}
			}
		}

		public List<List<int>> Triangulate()
		{
			var triangles = new List<List<int>>();
			var remaining = new List<int>();
			for (int i = 0; i < corners.Length; i++)
			{
				remaining.Add(i);
			}
			while (remaining.Count > 3)
			{
				int ear = FindEar(remaining);
				int n = remaining.Count;
				triangles.Add(new List<int> { remaining[(ear + n - 1) % n], remaining[ear], remaining[(ear + 1) % n] });
				remaining.RemoveAt(ear);
			}
			if (remaining.Count == 3)
			{
				triangles.Add(remaining);
			}
			return triangles;
		}

		// The first convex corner whose triangle holds no other corner; a degenerate outline
		// without one is cut at its first corner.
		int FindEar(List<int> remaining)
		{
			int n = remaining.Count;
			for (int i = 0; i < n; i++)
			{
				Point2d a = corners[remaining[(i + n - 1) % n]], b = corners[remaining[i]], c = corners[remaining[(i + 1) % n]];
				if (Turn(a, b, c) <= 0)
				{
					continue;
				}
				bool empty = true;
				for (int j = 0; j < n && empty; j++)
				{
					int k = remaining[j];
					if (j == i || j == (i + n - 1) % n || j == (i + 1) % n)
					{
						continue;
					}
					empty = !(Turn(a, b, corners[k]) >= 0 && Turn(b, c, corners[k]) >= 0 && Turn(c, a, corners[k]) >= 0);
				}
				if (empty)
				{
					return i;
				}
			}
			return 0;
		}

		// Positive when a, b, c turn with the outline's winding.
		double Turn(Point2d a, Point2d b, Point2d c)
		{
			return orientation * ((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));
		}

		readonly Point2d[] corners;
		readonly int orientation;
	}
}
