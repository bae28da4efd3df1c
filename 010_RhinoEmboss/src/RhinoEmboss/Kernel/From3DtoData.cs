/*
 * Samples a mesh as a height field on the project's pixel grid. Compute resets a caller-supplied
 * float array, casts one vertical ray per pixel inside the mesh's padded XY footprint, and stores
 * the first hit Z at that pixel's 1D index. Every hit also widens MinCurrentZ and MaxCurrentZ, so
 * those hold meaningful values only after Compute. Grid origin, pixel size and bitmap size all
 * come from EmbossContext.Instance.Project.
 */
namespace RhinoEmboss.Kernel
{
  using System;
  using System.Collections.Generic;
  using EmbossOptions;
  using RhinoEmboss.Kernel.Tools;
  using Rhino.Geometry;
  using Rhino.Geometry.Intersect;

  /// <summary>Convert 3d into float data.</summary>
  public class From3DtoData
  {
    private readonly Mesh _mesh;
    private BoundingBox _bBox;
    private bool _upside;
    private double _maxCurrentZ;
    private double _minCurrentZ;

    /// <summary>Initializes a new instance of the <see cref="From3DtoData" /> .</summary>
    /// <param name="mesh">Mesh raised.</param>
    /// <param name="upside">Directionn.</param>
    public From3DtoData(Mesh mesh, bool upside)
    {
      this._mesh = mesh;
      this._bBox = mesh.GetBoundingBox(true);
      this._upside = upside;
    }

    /// <summary>Gets or sets maximum intersecting Z.</summary>
    public double MaxCurrentZ
    {
      get { return this._maxCurrentZ; }
      private set { this._maxCurrentZ = value; }
    }

    /// <summary>Gets or sets minimum intersecting Z.</summary>
    public double MinCurrentZ
    {
      get { return this._minCurrentZ; }
      private set { this._minCurrentZ = value; }
    }

    /// <summary>Compute.</summary>
    /// <param name="data">Float array.</param>
    public bool Compute(float[] data)
    {
      // Set all coordinates to negative infinity.
      for (int i = 0; i < data.Length; i++)
      {
        // Pixels outside the sampled window, or missed by their ray, keep negative infinity, which
        // marks them as having no surface.
        data[i] = float.NegativeInfinity;
      }

      // Start at opposite extremes so the first hit sets both; if no ray hits, they stay at these
      // values.
      this.MaxCurrentZ = double.MinValue;
      this.MinCurrentZ = double.MaxValue;

      // Check if mesh exist.
      if (this._mesh == null)
      {
        return false;
      }

      // Compute intersecting mesh bounding box.
      BoundingBox bBox = this._mesh.GetBoundingBox(true);

      // Set sampling area per mesh bounding box.
      int minXid = (int)((bBox.Min.X - EmbossContext.Instance.Project.Translation.X) / EmbossContext.Instance.Project.PixelSizeMmX);
      int minYid = (int)((bBox.Min.Y - EmbossContext.Instance.Project.Translation.Y) / EmbossContext.Instance.Project.PixelSizeMmY);
      int maxXid = (int)((bBox.Max.X - EmbossContext.Instance.Project.Translation.X) / EmbossContext.Instance.Project.PixelSizeMmX);
      int maxYid = (int)((bBox.Max.Y - EmbossContext.Instance.Project.Translation.Y) / EmbossContext.Instance.Project.PixelSizeMmY);
      // Example: bBox.Min.X 12.3, Translation.X 10 and PixelSizeMmX 0.5 give (int)4.6 = 4, padded
      // to 2. The cast truncates toward zero, and the two-pixel margin widens the range past the
      // footprint on every side.
      minXid -= 2;
      minYid -= 2;
      maxXid += 2;
      maxYid += 2;

      // Get intersection coordinates.
      for (int i = minYid; i < maxYid; i++)
      {
        // Max indices are exclusive, and pixels outside 0..BitmapX-1 and 0..BitmapY-1 are skipped,
        // so the padding never indexes outside the grid.
        for (int j = minXid; j < maxXid; j++)
        {
          // Compute XY point.
          if (j >= 0 && i >= 0 && j < EmbossContext.Instance.Project.BitmapX && i < EmbossContext.Instance.Project.BitmapY)
          {
            // Pixel (j, i) maps back to world XY by the inverse of the index formula above, and
            // the ray is cast from this point.
            double x = (j * EmbossContext.Instance.Project.PixelSizeMmX) + EmbossContext.Instance.Project.Translation.X;
            double y = (i * EmbossContext.Instance.Project.PixelSizeMmY) + EmbossContext.Instance.Project.Translation.Y;
            Point3d point = new Point3d(x, y, 0.0);

            // Intersect.
            this.MeshIntersection(this._mesh, point, out float z);

            // Save Z data. 2D coordinates to 1D index.
            int id = EmbossContext.Instance.Project.Get1DPositionFrom2D(j, i);
            // A miss writes negative infinity again, because the bool result of MeshIntersection
            // is not checked.
            data[id] = z;
          }
        }
      }

      // Flat naked vertices.
      List<int> ids = Tools.Geometry.GetNakedVertices(data, minXid, maxXid, minYid, maxYid);
      foreach (int id in ids)
      {
        // Indices returned for the sampled window are flattened to zero height.
        data[id] = 0f;
      }

      return true;
    }

    private bool MeshIntersection(Mesh mesh, Point3d xy, out float z)
    {
      // upside or not
      Point3d pFrom;
      Vector3d vTo;
      if (this._upside)
      {
        // The ray starts one unit beyond the bounding box stored by the constructor and points
        // toward the mesh, so the first hit is the top surface when upside and the bottom surface
        // otherwise.
        pFrom = new Point3d(xy.X, xy.Y, this._bBox.Max.Z + 1.0);
        vTo = -Plane.WorldXY.Normal;
      }
      else
      {
        pFrom = new Point3d(xy.X, xy.Y, this._bBox.Min.Z - 1.0);
        vTo = Plane.WorldXY.Normal;
      }

      // get ray intersection
      Ray3d ray = new Ray3d(pFrom, vTo);
      double rayIntersection = Intersection.MeshRay(mesh, ray);
      // MeshRay reports a miss as -1; any other value is the ray parameter, which PointAt turns
      // into the hit point.
      if (rayIntersection != -1.0)
      {
        Point3d point3d = ray.PointAt(rayIntersection);
        if (point3d.Z <= this.MinCurrentZ)
        {
          this.MinCurrentZ = point3d.Z;
        }

        if (point3d.Z >= this.MaxCurrentZ)
        {
          this.MaxCurrentZ = point3d.Z;
        }

        z = Convert.ToSingle(point3d.Z);
        return true;
      }

      z = float.NegativeInfinity;
      return false;
    }
  }
}
