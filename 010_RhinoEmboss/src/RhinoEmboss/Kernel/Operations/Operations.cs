namespace RhinoEmboss.Kernel.Operations
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;
  using System.Linq;
  using EmbossOptions;
  using Rhino;
  using Rhino.Display;
  using Rhino.Geometry;
  using Rhino.Render;
  using RhinoEmboss.Kernel.Interfaces;

  /// <summary>
  /// Raises the inside of closed curves along a brush profile: at a distance d from the edge the
  /// height is Height times the brush's height at d / width, the width being Offset, or the
  /// deepest distance inside the region when no offset is set.
  /// </summary>
  public class EmbossOperationByProfile : EmbossOperation, IHeightBased
  {
    public EmbossOperationByProfile()
    {
      Height = 1.0;
      InflateCurves = new List<Curve>();
      InflateDistances = new Dictionary<NestedCurvesOneLevel, double>();
      if (EmbossContext.Instance.BrushLibrary != null && EmbossContext.Instance.BrushLibrary.Brushes.Any())
        Brush = EmbossContext.Instance.BrushLibrary.Brushes[0];
    }

    public BrushTemplate Brush { get; set; }

    public double Height { get; set; }

    /// <summary>Width of the profile from the edge inwards; 0 spans each region to its middle.</summary>
    public double Offset { get; set; }

    public bool AutoSmooth { get; set; }

    /// <summary>Each region spans its profile over its own inflate distance.</summary>
    public bool Inflate { get; set; }

    public bool InflateUniform { get; set; }

    public List<Curve> InflateCurves { get; set; }

    public Dictionary<NestedCurvesOneLevel, double> InflateDistances { get; set; }

    internal override void ComputeHeights(EmbossProject project, float[] values)
    {
      // The brush is read once into a table: its curve is intersected per entry, not per sample.
      double[] profile = new double[257];
      for (int i = 0; i < profile.Length; i++)
      {
        double t = i / 256.0;
        try
        {
          profile[i] = Brush == null ? t : Brush.GetHeigth(t);
        }
        catch (Exception)
        {
          profile[i] = i > 0 ? profile[i - 1] : 0.0;
        }
      }
      Dictionary<NestedCurvesOneLevel, double> widths = new Dictionary<NestedCurvesOneLevel, double>();
      foreach (NestedCurvesOneLevel level in GetNestedCurves())
      {
        double width = Offset;
        if (Inflate && InflateDistances != null)
        {
          KeyValuePair<NestedCurvesOneLevel, double> found = InflateDistances.FirstOrDefault(p => p.Key.TopCurve.GetBoundingBox(true).Center.DistanceTo(level.TopCurve.GetBoundingBox(true).Center) < RhinoMath.SqrtEpsilon);
          if (found.Key != null)
            width = found.Value;
        }
        widths[level] = width;
      }
      // Regions without a width take their deepest inside distance.
      Dictionary<NestedCurvesOneLevel, double> deepest = new Dictionary<NestedCurvesOneLevel, double>();
      ForEachSampleInside(project, (index, level, distance) => deepest[level] = Math.Max(deepest.TryGetValue(level, out double d) ? d : 0.0, distance));
      ForEachSampleInside(project, (index, level, distance) =>
      {
        double width = widths[level] > 0 ? widths[level] : deepest[level];
        double t = width > 0 ? Math.Min(1.0, distance / width) : 1.0;
        int i0 = Math.Min(255, (int)(t * 256));
        double v = Height * (profile[i0] + (profile[i0 + 1] - profile[i0]) * (t * 256 - i0));
        values[index] = float.IsNaN(values[index]) ? (float)v : Math.Max(values[index], (float)v);
      });
    }

    protected override void CopyTo()
    {
      InflateCurves = new List<Curve>(InflateCurves ?? new List<Curve>());
      InflateDistances = new Dictionary<NestedCurvesOneLevel, double>(InflateDistances ?? new Dictionary<NestedCurvesOneLevel, double>());
    }
  }

  /// <summary>Lifts the inside of closed curves flat, by Height.</summary>
  public class EmbossOperationExtrude : EmbossOperation, IHeightBased
  {
    public EmbossOperationExtrude()
    {
      Height = 1.0;
    }

    public double Height { get; set; }

    internal override void ComputeHeights(EmbossProject project, float[] values)
    {
      ForEachSampleInside(project, (index, level, distance) => values[index] = (float)Height);
    }
  }

  /// <summary>
  /// A landscape from open curves: each sample takes the heights of the curves' points, weighted by
  /// the inverse square of their distance; Down turns it below zero.
  /// </summary>
  public class EmbossOperationByCurves : EmbossOperation
  {
    public Side Side { get; set; }

    /// <summary>Curves stored with the step itself, besides the document curves.</summary>
    public List<Curve> Curves { get; set; } = new List<Curve>();

    internal override void ComputeHeights(EmbossProject project, float[] values)
    {
      List<Point3d> points = new List<Point3d>();
      RhinoDoc doc = RhinoDoc.ActiveDoc;
      foreach (Curve curve in CurvesID.Select(id => doc?.Objects.Find(id)?.Geometry as Curve).Concat(Curves))
      {
        if (curve == null || curve.IsClosed)
          continue;
        double[] ts = curve.DivideByCount(64, true);
        if (ts != null)
          points.AddRange(ts.Select(curve.PointAt));
      }
      if (points.Count == 0)
        return;
      for (int j = 0; j < project.SamplesY; j++)
      {
        for (int i = 0; i < project.SamplesX; i++)
        {
          Point3d p = project.GetPoint(i, j);
          double sum = 0, weights = 0;
          foreach (Point3d q in points)
          {
            double d2 = (p.X - q.X) * (p.X - q.X) + (p.Y - q.Y) * (p.Y - q.Y);
            if (d2 < 1e-12)
            {
              sum = q.Z;
              weights = 1;
              break;
            }
            sum += q.Z / d2;
            weights += 1 / d2;
          }
          double z = sum / weights;
          values[project.Get1DPositionFrom2D(i, j)] = (float)(Side == Side.Down ? -z : z);
        }
      }
    }
  }

  /// <summary>
  /// An image laid on the inside of closed curves as a height field: the image is tiled over the
  /// plane in cells of IntervalX by IntervalY, turned by Angle, and its gray level times Height
  /// raises each sample.
  /// </summary>
  public class EmbossOperationHeightField : EmbossOperation, IHeightBased
  {
    private Bitmap bitmapInput;

    public EmbossOperationHeightField()
    {
      Height = 1.0;
      Plane = Plane.WorldXY;
      IntervalX = new Interval(0, 10);
      IntervalY = new Interval(0, 10);
    }

    public double Height { get; set; }

    /// <summary>Turn of the image on its plane, in degrees.</summary>
    public double Angle { get; set; }

    public Interval IntervalX { get; set; }

    public Interval IntervalY { get; set; }

    public Plane Plane { get; set; }

    public BoundingBox BoundingBox { get; set; }

    public Bitmap BitmapInput
    {
      get { return bitmapInput; }
      set
      {
        bitmapInput = value;
        NeedToBeCalculate = true;
      }
    }

    /// <summary>The region's box with the image on it, for the preview.</summary>
    public Mesh Mesh { get; private set; }

    public DisplayMaterial DisplayMaterial { get; private set; }

    public override void ReloadCurves()
    {
      base.ReloadCurves();
      List<NestedCurvesOneLevel> levels = GetNestedCurves();
      BoundingBox = levels.Any() ? new BoundingBox(levels.SelectMany(l => l.TopCurve.ToPolyline())) : BoundingBox.Empty;
    }

    /// <summary>The flat box of the region, mapped with the image cells.</summary>
    public void ComputeBaseMesh()
    {
      if (!BoundingBox.IsValid)
      {
        Mesh = null;
        return;
      }
      Mesh mesh = new Mesh();
      mesh.Vertices.Add(BoundingBox.Min.X, BoundingBox.Min.Y, 0);
      mesh.Vertices.Add(BoundingBox.Max.X, BoundingBox.Min.Y, 0);
      mesh.Vertices.Add(BoundingBox.Max.X, BoundingBox.Max.Y, 0);
      mesh.Vertices.Add(BoundingBox.Min.X, BoundingBox.Max.Y, 0);
      mesh.Faces.AddFace(0, 1, 2, 3);
      Plane plane = Plane;
      plane.Rotate(RhinoMath.ToRadians(Angle), plane.ZAxis);
      TextureMapping mapping = TextureMapping.CreatePlaneMapping(plane, IntervalX, IntervalY, new Interval(-1, 1));
      if (mapping != null)
        mesh.TextureCoordinates.SetTextureCoordinates(mapping);
      Mesh = mesh;
    }

    /// <summary>The preview material with the image as its texture.</summary>
    public void CreateNormalMap(bool mesh, bool material)
    {
      if (mesh)
        ComputeBaseMesh();
      if (!material || BitmapInput == null)
        return;
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
      BitmapInput.Save(file, System.Drawing.Imaging.ImageFormat.Png);
      DisplayMaterial = new DisplayMaterial(Color.White);
      DisplayMaterial.SetBitmapTexture(file, true);
    }

    /// <summary>The step's heights; with recompute they are calculated again.</summary>
    public float[] GetEmbossHeights(bool recompute, bool apply)
    {
      EmbossProject project = EmbossContext.Instance.Project;
      if (project == null)
        return null;
      if (recompute || HeightsDataForShaderAlone == null || HeightsDataForShaderAlone.Length != project.SamplesX * project.SamplesY)
      {
        float[] values = Enumerable.Repeat(float.NaN, project.SamplesX * project.SamplesY).ToArray();
        ComputeHeights(project, values);
        HeightsDataForShaderAlone = values;
      }
      if (apply && project.HeightsDataForShader != null)
      {
        Apply(project.HeightsDataForShader, HeightsDataForShaderAlone);
        project.UpdateShader = true;
      }
      return HeightsDataForShaderAlone;
    }

    internal override void ComputeHeights(EmbossProject project, float[] values)
    {
      if (BitmapInput == null)
        return;
      float[,] gray = Tools.Graphical.GetGrayValues(BitmapInput);
      int w = gray.GetLength(0), h = gray.GetLength(1);
      double angle = RhinoMath.ToRadians(Angle);
      double cos = Math.Cos(angle), sin = Math.Sin(angle);
      double sizeX = IntervalX.Length, sizeY = IntervalY.Length;
      if (sizeX <= 0 || sizeY <= 0)
        return;
      Plane plane = Plane;
      ForEachSampleInside(project, (index, level, distance) =>
      {
        Point3d p = project.GetPoint(index % project.SamplesX, index / project.SamplesX);
        Vector3d v = p - plane.Origin;
        double x = v * plane.XAxis, y = v * plane.YAxis;
        double u = (x * cos + y * sin - IntervalX.Min) / sizeX;
        double t = (-x * sin + y * cos - IntervalY.Min) / sizeY;
        u -= Math.Floor(u);
        t -= Math.Floor(t);
        int px = Math.Min(w - 1, (int)(u * w));
        int py = Math.Min(h - 1, h - 1 - (int)(t * h));
        values[index] = (float)(Height * gray[px, Math.Max(0, py)]);
      });
    }
  }

  /// <summary>
  /// The placed image as a height field over the project: each sample is raised by the image's
  /// gray level times Height, the image centred on the project area as it is shown.
  /// </summary>
  public class EmbossOperationHeightOnly : EmbossOperation, IHeightBased
  {
    public EmbossOperationHeightOnly()
    {
      Height = 1.0;
    }

    public double Height { get; set; }

    internal override void ComputeHeights(EmbossProject project, float[] values)
    {
      if (project.PlaceImageBitmap == null)
        return;
      float[,] gray = Tools.Graphical.GetGrayValues(project.PlaceImageBitmap);
      int w = gray.GetLength(0), h = gray.GetLength(1);
      // The image is centred on the area, one pixel per PixelSizeMm.
      double left = project.Translation.X + (project.X - w * project.PixelSizeMm) / 2.0;
      double bottom = project.Translation.Y + (project.Y - h * project.PixelSizeMm) / 2.0;
      for (int j = 0; j < project.SamplesY; j++)
      {
        for (int i = 0; i < project.SamplesX; i++)
        {
          Point3d p = project.GetPoint(i, j);
          int px = (int)Math.Floor((p.X - left) / project.PixelSizeMm);
          int py = h - 1 - (int)Math.Floor((p.Y - bottom) / project.PixelSizeMm);
          if (px < 0 || py < 0 || px >= w || py >= h)
            continue;
          values[project.Get1DPositionFrom2D(i, j)] = (float)(Height * gray[px, py]);
        }
      }
    }
  }

  /// <summary>A step painted with the mouse: its heights are those the strokes left.</summary>
  public abstract class EmbossOperationMouse : EmbossOperation, IHeightBased
  {
    protected EmbossOperationMouse()
    {
      Height = 1.0;
      Size = 5.0;
    }

    public double Height { get; set; }

    /// <summary>Radius of the brush.</summary>
    public double Size { get; set; }

    internal override void ComputeHeights(EmbossProject project, float[] values)
    {
      if (HeightsDataForShaderAlone != null && HeightsDataForShaderAlone.Length == values.Length)
        Array.Copy(HeightsDataForShaderAlone, values, values.Length);
    }
  }

  /// <summary>Raises (or engraves) under the stroke.</summary>
  public class EmbossOperationSculpt : EmbossOperationMouse
  {
  }

  /// <summary>Smooths under the stroke; each dab is kept as a step.</summary>
  public class EmbossOperationSmooth : EmbossOperationMouse
  {
    public EmbossOperationSmooth()
    {
      StepFactor = 1;
      Steps = new List<SmoothAction>();
    }

    /// <summary>Smoothing passes per dab.</summary>
    public int StepFactor { get; set; }

    public List<SmoothAction> Steps { get; set; }

    protected override void CopyTo()
    {
      Steps = new List<SmoothAction>(Steps);
    }
  }

  /// <summary>One smoothing dab: where and how wide.</summary>
  public class SmoothAction
  {
    public Point3d Origin { get; set; }

    public float SizeMid { get; set; }
  }

  /// <summary>Copies the placed image's heights from the start of the stroke to its end.</summary>
  public class EmbossOperationCarbonBrush : EmbossOperationMouse
  {
    /// <summary>Strokes add to the relief instead of replacing the heights before the stroke.</summary>
    public bool Acumulate { get; set; }

    /// <summary>The image the brush copies from.</summary>
    public Bitmap Bitmap { get; set; }

    /// <summary>A copy of the project's placed image, or null when none is placed.</summary>
    public Bitmap GetBitmap()
    {
      Bitmap placed = EmbossContext.Instance.Project?.PlaceImageBitmap;
      return placed == null ? null : new Bitmap(placed);
    }
  }
}
