namespace RhinoEmboss.Kernel
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Linq;
  using System.Threading;
  using Rhino.Display;
  using Rhino.Geometry;
  using RhinoEmboss.Kernel.Operations;

  /// <summary>
  /// An emboss project: a grid of SamplesX x SamplesY height samples over an X x Y area centred on the
  /// origin, raised by its operations in order of position. Preview computes the heights on a
  /// worker thread; CreateMesh turns them into the output mesh with the project's cap.
  /// </summary>
  public class EmbossProject : IDisposable
  {
    private List<EmbossOperation> operations = new List<EmbossOperation>();
    private Thread thread;
    private volatile bool cancel;

    public EmbossProject(double x, double y, int samplesX, int samplesY, ProjectCapType capType)
    {
      X = x;
      Y = y;
      SamplesX = samplesX;
      SamplesY = samplesY;
      ProjectCapType = capType;
      FactorResolution = 1;
      BlackList = new List<int>();
      ShowBoundingBox = true;
      Translation = new Vector3d(-x / 2.0, -y / 2.0, 0.0);
    }

    #region Events

    public event EventHandler OnChange;
    public event EventHandler<ProjectFinishEventArgs> OnComputeFinish;
    public event EventHandler<ProjectProgressEventArgs> OnProgressChanged;
    public event EventHandler<ProjectInfoTextEventArgs> OnTextInfoChanged;
    public event EventHandler OnMeshLowDensityGenerated;

    #endregion

    #region Properties

    /// <summary>Size of the relief area.</summary>
    public double X { get; private set; }
    public double Y { get; private set; }

    /// <summary>Size of the bitmap along X and along Y, one sample fewer than the grid.</summary>
    public int BitmapX => SamplesX - 1;
    public int BitmapY => SamplesY - 1;

    /// <summary>Height samples along X and along Y.</summary>
    public int SamplesX { get; private set; }
    public int SamplesY { get; private set; }

    /// <summary>Bitmap points per unit of size, as chosen in the settings dialog.</summary>
    public int FactorResolution { get; set; }

    public ProjectCapType ProjectCapType { get; private set; }

    /// <summary>Samples that no operation raises are left out of the mesh.</summary>
    public bool DeleteBase { get; set; }

    public bool ShowBoundingBox { get; set; }

    public bool FlipU { get; set; }
    public bool FlipV { get; set; }
    public bool FlipW { get; set; }

    public Guid SurfaceOriginID { get; set; }
    public Guid SurfaceTargetID { get; set; }

    /// <summary>Corner of the area: the sample (0, 0) lies at Translation.</summary>
    public Vector3d Translation { get; set; }

    public double PixelSizeMmX => X / Math.Max(1, SamplesX - 1);
    public double PixelSizeMmY => Y / Math.Max(1, SamplesY - 1);

    /// <summary>Size of one sample, the larger of its two sides.</summary>
    public double PixelSizeMm => Math.Max(PixelSizeMmX, PixelSizeMmY);

    public BoundingBox BoundingBox { get; set; }

    /// <summary>Highest sample.</summary>
    public float MaxZ { get; private set; }

    public List<EmbossOperation> Operations
    {
      get { return operations; }
      set { operations = value ?? new List<EmbossOperation>(); }
    }

    /// <summary>One height per sample, row by row; NaN where the base is deleted.</summary>
    public float[] HeightsDataForShader { get; set; }

    /// <summary>The heights before the current mouse stroke.</summary>
    public float[] HeightsDataForShaderCopy { get; set; }

    /// <summary>The heights changed since the shader last read them.</summary>
    public bool UpdateShader { get; set; }

    /// <summary>Samples without height, which the shader leaves out.</summary>
    public List<int> BlackList { get; private set; }

    /// <summary>A coarse mesh of the relief for picking with the mouse.</summary>
    public Mesh LowDensityMesh { get; private set; }

    /// <summary>The object the project is saved in.</summary>
    public GeometryBase Geometry { get; set; }

    public bool NeedToSave { get; set; }

    public bool IsComputing => thread != null && thread.IsAlive;

    public bool CanceledByUser { get; set; }

    public Bitmap PlaceImageBitmapOriginal { get; set; }

    /// <summary>The placed image scaled to one pixel per sample.</summary>
    public Bitmap PlaceImageBitmap { get; set; }

    public DisplayMaterial PlaceImageDisplayMaterial { get; set; }

    public Mesh PlaceImageMesh { get; set; }

    #endregion

    #region Grid

    public int Get1DPositionFrom2D(int x, int y)
    {
      return y * SamplesX + x;
    }

    /// <summary>Point of a sample on the XY plane.</summary>
    public Point3d GetPoint(int x, int y)
    {
      return new Point3d(x * PixelSizeMmX + Translation.X, y * PixelSizeMmY + Translation.Y, 0.0);
    }

    /// <summary>Changes the size and density of the grid; the heights are computed again.</summary>
    public void SetParameters(double x, double y, int bitmapX, int bitmapY, ProjectCapType capType, bool deleteBase)
    {
      X = x;
      Y = y;
      SamplesX = bitmapX + 1;
      SamplesY = bitmapY + 1;
      ProjectCapType = capType;
      DeleteBase = deleteBase;
      Translation = new Vector3d(-x / 2.0, -y / 2.0, 0.0);
      if (HeightsDataForShader != null && HeightsDataForShader.Length != SamplesX * SamplesY)
        HeightsDataForShader = null;
      foreach (EmbossOperation operation in operations)
      {
        operation.HeightsDataForShaderAlone = null;
        operation.NeedToBeCalculate = true;
      }
      BoundingBox = new BoundingBox(new Point3d(Translation), new Point3d(Translation) + new Vector3d(X, Y, MaxZ));
      NeedToSave = true;
      OnChange?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>New number of samples, same size.</summary>
    public void SetDensity(Size size)
    {
      SetParameters(X, Y, size.Width, size.Height, ProjectCapType, DeleteBase);
    }

    #endregion

    #region Operations

    /// <summary>Adds the operation at the end.</summary>
    public bool AddOperation(EmbossOperation operation)
    {
      if (operation == null || operations.Contains(operation))
        return false;
      operation.Position = operations.Count;
      operation.NeedToBeCalculate = true;
      operations.Add(operation);
      NeedToSave = true;
      return true;
    }

    /// <summary>Moves the operation at one index to another, as the panel moves its control.</summary>
    public void SwapOperation(int source, int destination)
    {
      if (source < 0 || source >= operations.Count || destination < 0)
        return;
      EmbossOperation operation = operations[source];
      if (source < destination)
        destination--;
      operations.RemoveAt(source);
      operations.Insert(Math.Min(destination, operations.Count), operation);
      for (int i = 0; i < operations.Count; i++)
      {
        operations[i].Position = i;
        operations[i].NeedToBeCalculate = true;
      }
      NeedToSave = true;
    }

    /// <summary>The operations that use any of these document objects.</summary>
    public List<EmbossOperation> OperationsUsingThisObjects(List<Guid> ids)
    {
      return operations.Where(o => o.GetUsedIds().Any(ids.Contains)).ToList();
    }

    #endregion

    #region Compute

    /// <summary>Computes the heights of every enabled operation on a worker thread.</summary>
    public void Preview()
    {
      if (IsComputing)
        return;
      cancel = false;
      CanceledByUser = false;
      thread = new Thread(Compute) { IsBackground = true };
      thread.Start();
    }

    public void CancelThread()
    {
      cancel = true;
      CanceledByUser = true;
    }

    private void Compute()
    {
      object result = null;
      try
      {
        OnTextInfoChanged?.Invoke(this, new ProjectInfoTextEventArgs(LocalizationGlobal.Localization.Localize.sGenerating_Bitmap___));
        OnProgressChanged?.Invoke(this, new ProjectProgressEventArgs(string.Empty, 0, operations.Count + 1));
        float[] heights = NewHeights();
        foreach (EmbossOperation operation in operations.OrderBy(o => o.Position))
        {
          if (cancel)
            break;
          if (operation.Enable)
          {
            if (operation.NeedToBeCalculate || operation.HeightsDataForShaderAlone == null || operation.HeightsDataForShaderAlone.Length != heights.Length)
            {
              float[] values = new float[heights.Length];
              for (int i = 0; i < values.Length; i++)
                values[i] = float.NaN;
              operation.ComputeHeights(this, values);
              operation.HeightsDataForShaderAlone = values;
            }
            operation.Apply(heights, operation.HeightsDataForShaderAlone);
            operation.NeedToBeCalculate = false;
          }
          OnProgressChanged?.Invoke(this, new ProjectProgressEventArgs(string.Empty, null, null, true));
        }
        if (!cancel)
        {
          SetHeights(heights);
          NeedToSave = true;
        }
      }
      catch (Exception ex)
      {
        result = ex;
      }
      OnComputeFinish?.Invoke(this, new ProjectFinishEventArgs(false, result));
    }

    /// <summary>A flat grid at zero, or without base when it is deleted.</summary>
    internal float[] NewHeights()
    {
      float[] heights = new float[SamplesX * SamplesY];
      if (DeleteBase)
      {
        for (int i = 0; i < heights.Length; i++)
          heights[i] = float.NaN;
      }
      return heights;
    }

    /// <summary>Takes new heights: the highest sample, the box, the black list and the pick mesh.</summary>
    internal void SetHeights(float[] heights)
    {
      HeightsDataForShader = heights;
      MaxZ = 0f;
      BlackList.Clear();
      for (int i = 0; i < heights.Length; i++)
      {
        if (float.IsNaN(heights[i]))
          BlackList.Add(i);
        else if (heights[i] > MaxZ)
          MaxZ = heights[i];
      }
      BoundingBox = new BoundingBox(new Point3d(Translation), new Point3d(Translation) + new Vector3d(X, Y, MaxZ));
      LowDensityMesh = CreateGridMesh(heights, Math.Max(1, Math.Max(SamplesX, SamplesY) / 100));
      UpdateShader = true;
      OnMeshLowDensityGenerated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Keeps the heights before a mouse stroke.</summary>
    public void CopyMesh()
    {
      HeightsDataForShaderCopy = HeightsDataForShader == null ? null : (float[])HeightsDataForShader.Clone();
    }

    #endregion

    #region Mouse tools

    /// <summary>Samples within the radius of a point, inside the outlines when there are any, with their weight.</summary>
    private IEnumerable<KeyValuePair<int, double>> SamplesAround(Point3d center, double radius, List<PolylineCurve> outlines)
    {
      if (HeightsDataForShader == null || radius <= 0)
        yield break;
      List<Polyline> polylines = outlines == null ? new List<Polyline>() : outlines.Select(c => c.ToPolyline()).ToList();
      int minX = Math.Max(0, (int)((center.X - radius - Translation.X) / PixelSizeMmX));
      int maxX = Math.Min(SamplesX - 1, (int)Math.Ceiling((center.X + radius - Translation.X) / PixelSizeMmX));
      int minY = Math.Max(0, (int)((center.Y - radius - Translation.Y) / PixelSizeMmY));
      int maxY = Math.Min(SamplesY - 1, (int)Math.Ceiling((center.Y + radius - Translation.Y) / PixelSizeMmY));
      for (int j = minY; j <= maxY; j++)
      {
        for (int i = minX; i <= maxX; i++)
        {
          Point3d p = GetPoint(i, j);
          double d = Math.Sqrt((p.X - center.X) * (p.X - center.X) + (p.Y - center.Y) * (p.Y - center.Y));
          if (d > radius)
            continue;
          if (polylines.Count > 0 && !polylines.Any(pl => Tools.Geometry.Contains(pl, p.X, p.Y)))
            continue;
          // Smooth fall-off: 1 at the centre, 0 at the rim.
          double w = 0.5 * (1.0 + Math.Cos(Math.PI * d / radius));
          yield return new KeyValuePair<int, double>(Get1DPositionFrom2D(i, j), w);
        }
      }
    }

    /// <summary>Raises (or lowers, subtracting) the relief around the end of a sculpt stroke.</summary>
    public void UpdateHeightsDataForShader(EmbossOperationSculpt operation, List<Point3d> orientation, List<PolylineCurve> outlines)
    {
      if (operation == null || orientation == null || orientation.Count == 0)
        return;
      float[] alone = operation.HeightsDataForShaderAlone;
      foreach (KeyValuePair<int, double> sample in SamplesAround(orientation[orientation.Count - 1], operation.Size, outlines).ToList())
      {
        float delta = (float)(operation.Height * sample.Value * 0.1);
        if (operation.OperationType == EmbossOperation.OperationTypeEnum.Subtract)
          delta = -delta;
        alone[sample.Key] = (float.IsNaN(alone[sample.Key]) ? 0f : alone[sample.Key]) + delta;
        HeightsDataForShader[sample.Key] = (float.IsNaN(HeightsDataForShader[sample.Key]) ? 0f : HeightsDataForShader[sample.Key]) + delta;
      }
      UpdateShader = true;
      NeedToSave = true;
    }

    /// <summary>Averages the relief around the point with its neighbours, StepFactor times.</summary>
    public void SmoothHeight(EmbossOperationSmooth operation, Point3d point, List<PolylineCurve> outlines)
    {
      if (operation == null)
        return;
      List<KeyValuePair<int, double>> samples = SamplesAround(point, operation.Size, outlines).ToList();
      operation.Steps.Add(new SmoothAction { Origin = point, SizeMid = (float)operation.Size });
      for (int step = 0; step < Math.Max(1, operation.StepFactor); step++)
      {
        float[] before = (float[])HeightsDataForShader.Clone();
        foreach (KeyValuePair<int, double> sample in samples)
        {
          int i = sample.Key % SamplesX;
          int j = sample.Key / SamplesX;
          double sum = 0;
          int count = 0;
          for (int dj = -1; dj <= 1; dj++)
          {
            for (int di = -1; di <= 1; di++)
            {
              int ni = i + di, nj = j + dj;
              if (ni < 0 || nj < 0 || ni >= SamplesX || nj >= SamplesY)
                continue;
              float h = before[Get1DPositionFrom2D(ni, nj)];
              if (float.IsNaN(h))
                continue;
              sum += h;
              count++;
            }
          }
          if (count == 0 || float.IsNaN(before[sample.Key]))
            continue;
          float smoothed = (float)(before[sample.Key] + (sum / count - before[sample.Key]) * sample.Value);
          float delta = smoothed - before[sample.Key];
          HeightsDataForShader[sample.Key] = smoothed;
          float[] alone = operation.HeightsDataForShaderAlone;
          alone[sample.Key] = (float.IsNaN(alone[sample.Key]) ? 0f : alone[sample.Key]) + delta;
        }
      }
      UpdateShader = true;
      NeedToSave = true;
    }

    /// <summary>
    /// Copies the brush's image heights under the stroke: the image is read at the start of the
    /// stroke and laid at its end. Without accumulating, the heights replace those before the stroke.
    /// </summary>
    public void CarbonCopyBrush(EmbossOperationCarbonBrush operation, Point3d finalPoint, Point3d initialPoint)
    {
      if (operation == null || operation.Bitmap == null)
        return;
      float[,] gray = Tools.Graphical.GetGrayValues(operation.Bitmap);
      Vector3d offset = initialPoint - finalPoint;
      float[] source = operation.Acumulate || HeightsDataForShaderCopy == null ? HeightsDataForShader : HeightsDataForShaderCopy;
      float[] alone = operation.HeightsDataForShaderAlone;
      foreach (KeyValuePair<int, double> sample in SamplesAround(finalPoint, operation.Size, null).ToList())
      {
        Point3d p = GetPoint(sample.Key % SamplesX, sample.Key / SamplesX) + offset;
        int px = (int)((p.X - Translation.X) / X * gray.GetLength(0));
        int py = gray.GetLength(1) - 1 - (int)((p.Y - Translation.Y) / Y * gray.GetLength(1));
        if (px < 0 || py < 0 || px >= gray.GetLength(0) || py >= gray.GetLength(1))
          continue;
        float delta = (float)(operation.Height * gray[px, py] * sample.Value);
        float baseHeight = float.IsNaN(source[sample.Key]) ? 0f : source[sample.Key];
        HeightsDataForShader[sample.Key] = baseHeight + delta;
        alone[sample.Key] = (float.IsNaN(alone[sample.Key]) ? 0f : alone[sample.Key]) + delta;
      }
      UpdateShader = true;
      NeedToSave = true;
    }

    #endregion

    #region Output

    /// <summary>Writes the heights as a grayscale image, white the highest.</summary>
    public bool GetBitmapGrayScale(string fileName, BackgroundWorker worker, Size? size)
    {
      if (HeightsDataForShader == null)
        return false;
      float[,] coord = new float[SamplesX, SamplesY];
      for (int j = 0; j < SamplesY; j++)
        for (int i = 0; i < SamplesX; i++)
          coord[i, SamplesY - 1 - j] = HeightsDataForShader[Get1DPositionFrom2D(i, j)];
      return Tools.Graphical.GenerateBitmapGrayScale(fileName, coord, worker, 0, 100);
    }

    /// <summary>
    /// The output mesh: the relief, closed by the project's cap. Thickness repeats the relief below
    /// itself, Core closes it with a flat bottom below the lowest sample, Mirror with the relief
    /// mirrored below zero; None leaves it open.
    /// </summary>
    public Mesh CreateMesh(BackgroundWorker worker)
    {
      if (HeightsDataForShader == null || HeightsDataForShader.Length != SamplesX * SamplesY)
        return null;
      Mesh mesh = CreateGridMesh(HeightsDataForShader, 1, worker);
      if (mesh == null || mesh.Faces.Count == 0)
        return null;
      if (ProjectCapType != ProjectCapType.None)
        CloseMesh(mesh);
      mesh.Normals.ComputeNormals();
      mesh.Compact();
      return mesh;
    }

    /// <summary>A mesh of the samples, every step-th one; quads whose corners all have heights.</summary>
    private Mesh CreateGridMesh(float[] heights, int step, BackgroundWorker worker = null)
    {
      Mesh mesh = new Mesh();
      int countX = (SamplesX - 1) / step + 1;
      int countY = (SamplesY - 1) / step + 1;
      int[] index = new int[countX * countY];
      for (int j = 0; j < countY; j++)
      {
        for (int i = 0; i < countX; i++)
        {
          float h = heights[Get1DPositionFrom2D(i * step, j * step)];
          index[j * countX + i] = float.IsNaN(h) ? -1 : mesh.Vertices.Add(GetPoint(i * step, j * step) + new Vector3d(0, 0, h));
        }
        if (worker != null)
        {
          if (worker.CancellationPending)
            return null;
          if (worker.WorkerReportsProgress)
            worker.ReportProgress(j * 50 / countY);
        }
      }
      for (int j = 0; j + 1 < countY; j++)
      {
        for (int i = 0; i + 1 < countX; i++)
        {
          int a = index[j * countX + i], b = index[j * countX + i + 1];
          int c = index[(j + 1) * countX + i + 1], d = index[(j + 1) * countX + i];
          if (a >= 0 && b >= 0 && c >= 0 && d >= 0)
            mesh.Faces.AddFace(a, b, c, d);
        }
      }
      return mesh;
    }

    /// <summary>Adds the cap under the relief and the walls along its open edges.</summary>
    private void CloseMesh(Mesh mesh)
    {
      int top = mesh.Vertices.Count;
      double bottom = HeightsDataForShader.Where(h => !float.IsNaN(h)).DefaultIfEmpty(0f).Min() - Settings.LastZDistance;
      for (int i = 0; i < top; i++)
      {
        Point3f p = mesh.Vertices[i];
        double z;
        switch (ProjectCapType)
        {
          case ProjectCapType.Thickness:
            z = p.Z - Settings.LastMeshThickness;
            break;
          case ProjectCapType.Mirror:
            z = -p.Z - Settings.LastZDistance;
            break;
          default:
            z = bottom;
            break;
        }
        mesh.Vertices.Add(p.X, p.Y, z);
      }
      int faces = mesh.Faces.Count;
      Dictionary<long, int> edges = new Dictionary<long, int>();
      for (int f = 0; f < faces; f++)
      {
        MeshFace face = mesh.Faces[f];
        mesh.Faces.AddFace(face.D + top, face.C + top, face.B + top, face.A + top);
        int[] v = { face.A, face.B, face.C, face.D };
        for (int k = 0; k < 4; k++)
        {
          int a = v[k], b = v[(k + 1) % 4];
          long key = Math.Min(a, b) * (long)top + Math.Max(a, b);
          edges[key] = edges.TryGetValue(key, out int n) ? n + 1 : 1;
        }
      }
      for (int f = 0; f < faces; f++)
      {
        MeshFace face = mesh.Faces[f];
        int[] v = { face.A, face.B, face.C, face.D };
        for (int k = 0; k < 4; k++)
        {
          int a = v[k], b = v[(k + 1) % 4];
          if (edges[Math.Min(a, b) * (long)top + Math.Max(a, b)] == 1)
            mesh.Faces.AddFace(b, a, a + top, b + top);
        }
      }
    }

    #endregion

    public void Dispose()
    {
      cancel = true;
      if (PlaceImageDisplayMaterial != null)
        PlaceImageDisplayMaterial.Dispose();
      PlaceImageDisplayMaterial = null;
      HeightsDataForShaderCopy = null;
      LowDensityMesh = null;
    }
  }
}
