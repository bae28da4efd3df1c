namespace RhinoEmboss.Kernel.Tools
{
  using System;
  using System.Collections.Generic;
  using Rhino.Geometry;

  /// <summary>Plane geometry of the emboss tools, in XY.</summary>
  public static class Geometry
  {
    /// <summary>The curve as a polyline flattened to the XY plane, or null.</summary>
    public static Polyline ToFlatPolyline(Curve curve)
    {
      if (curve == null)
        return null;
      Polyline polyline;
      if (!curve.TryGetPolyline(out polyline))
      {
        // About a point every 0.1 units, between 16 and 2000 points.
        int count = Math.Min(2000, Math.Max(16, (int)(curve.GetLength() / 0.1)));
        double[] ts = curve.DivideByCount(count, true);
        if (ts == null)
          return null;
        polyline = new Polyline();
        foreach (double t in ts)
          polyline.Add(curve.PointAt(t));
        if (curve.IsClosed && polyline.Count > 1 && polyline[0].DistanceTo(polyline[polyline.Count - 1]) > 1e-9)
          polyline.Add(polyline[0]);
      }
      Polyline flat = new Polyline();
      foreach (Point3d p in polyline)
        flat.Add(p.X, p.Y, 0.0);
      return flat;
    }

    /// <summary>True when (x, y) lies inside the closed polyline (even-odd rule).</summary>
    public static bool Contains(Polyline polyline, double x, double y)
    {
      bool inside = false;
      int n = polyline.Count;
      for (int i = 0, j = n - 1; i < n; j = i++)
      {
        Point3d a = polyline[i], b = polyline[j];
        if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
          inside = !inside;
      }
      return inside;
    }

    /// <summary>Distance in XY from (x, y) to the polyline.</summary>
    public static double DistanceTo(Polyline polyline, double x, double y)
    {
      double best = double.MaxValue;
      for (int i = 0; i + 1 < polyline.Count; i++)
      {
        Point3d a = polyline[i], b = polyline[i + 1];
        double dx = b.X - a.X, dy = b.Y - a.Y;
        double length2 = dx * dx + dy * dy;
        double t = length2 > 0 ? Math.Max(0, Math.Min(1, ((x - a.X) * dx + (y - a.Y) * dy) / length2)) : 0;
        double px = a.X + t * dx - x, py = a.Y + t * dy - y;
        best = Math.Min(best, px * px + py * py);
      }
      return Math.Sqrt(best);
    }

    /// <summary>
    /// Samples of the project grid inside the given index range that have a height but a neighbour
    /// without one (negative infinity): the rim of what was sampled.
    /// </summary>
    public static List<int> GetNakedVertices(float[] data, int minX, int maxX, int minY, int maxY)
    {
      List<int> ids = new List<int>();
      EmbossProject project = EmbossOptions.EmbossContext.Instance.Project;
      minX = Math.Max(0, minX);
      minY = Math.Max(0, minY);
      maxX = Math.Min(project.SamplesX - 1, maxX);
      maxY = Math.Min(project.SamplesY - 1, maxY);
      for (int j = minY; j <= maxY; j++)
      {
        for (int i = minX; i <= maxX; i++)
        {
          int id = project.Get1DPositionFrom2D(i, j);
          if (float.IsNegativeInfinity(data[id]))
            continue;
          bool naked = false;
          for (int dj = -1; dj <= 1 && !naked; dj++)
          {
            for (int di = -1; di <= 1 && !naked; di++)
            {
              int ni = i + di, nj = j + dj;
              if (ni < 0 || nj < 0 || ni >= project.SamplesX || nj >= project.SamplesY)
                continue;
              naked = float.IsNegativeInfinity(data[project.Get1DPositionFrom2D(ni, nj)]);
            }
          }
          if (naked)
            ids.Add(id);
        }
      }
      return ids;
    }
  }
}
