namespace RhinoEmboss.Kernel.Operations
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Linq;
  using Rhino;
  using Rhino.DocObjects;
  using Rhino.Geometry;

  /// <summary>
  /// One step of an emboss project: it gives heights to the samples its curves or images cover, and
  /// the project combines them with the heights of the steps before it by the operation type.
  /// </summary>
  public abstract class EmbossOperation
  {
    /// <summary>How the step's heights meet those below it.</summary>
    public enum OperationTypeEnum
    {
      /// <summary>Raised on top of the relief.</summary>
      Add = 0,
      /// <summary>Engraved into the relief.</summary>
      Subtract = 1,
      /// <summary>The higher of the relief and the step, from ZStart.</summary>
      Max = 2,
      /// <summary>The lower of the relief and the step, from ZStart.</summary>
      Min = 3
    }

    private List<Guid> curvesId = new List<Guid>();
    private List<NestedCurvesOneLevel> nestedCurves = new List<NestedCurvesOneLevel>();
    private List<PolylineCurve> openCurves = new List<PolylineCurve>();

    protected EmbossOperation()
    {
      Color = Color.OrangeRed;
      Enable = true;
      NeedToBeCalculate = true;
      DeleteInsideNestedCurves = true;
      OperationType = OperationTypeEnum.Add;
    }

    #region Properties

    public Color Color { get; set; }

    /// <summary>The document curves of the step.</summary>
    public List<Guid> CurvesID
    {
      get { return curvesId; }
      set
      {
        curvesId = value ?? new List<Guid>();
        NeedToBeCalculate = true;
        ReloadCurves();
      }
    }

    /// <summary>Curves inside a closed curve cut holes in it; otherwise they are filled.</summary>
    public bool DeleteInsideNestedCurves { get; set; }

    public bool Enable { get; set; }

    public bool NeedToBeCalculate { get; set; }

    public OperationTypeEnum OperationType { get; set; }

    /// <summary>Place of the step in the project, from 0.</summary>
    public int Position { get; set; }

    public bool ShowGumballs { get; set; }

    /// <summary>Level the Max and Min steps start from.</summary>
    public double ZStart { get; set; }

    /// <summary>The step's own heights, NaN where it gives none.</summary>
    public float[] HeightsDataForShaderAlone { get; set; }

    #endregion

    #region Curves

    /// <summary>The closed curves, each with the curves inside it.</summary>
    public List<NestedCurvesOneLevel> GetNestedCurves()
    {
      return nestedCurves;
    }

    public List<PolylineCurve> GetOpenCurves()
    {
      return openCurves;
    }

    /// <summary>Every document object the step uses.</summary>
    internal virtual IEnumerable<Guid> GetUsedIds()
    {
      return curvesId;
    }

    /// <summary>Reads the curves from the document again and sorts them.</summary>
    public virtual void ReloadCurves()
    {
      SortCurves();
    }

    /// <summary>
    /// Flattens the step's curves to polylines on the XY plane and sorts the closed ones by nesting:
    /// a curve inside an even number of others starts a level, one inside an odd number is a hole
    /// of the curve just around it.
    /// </summary>
    public void SortCurves()
    {
      List<Curve> curves = new List<Curve>();
      RhinoDoc doc = RhinoDoc.ActiveDoc;
      if (doc != null)
      {
        foreach (Guid id in curvesId)
        {
          RhinoObject obj = doc.Objects.Find(id);
          if (obj != null && obj.Geometry is Curve)
            curves.Add((Curve)obj.Geometry);
        }
      }
      SortCurves(curves);
    }

    internal void SortCurves(IEnumerable<Curve> curves)
    {
      List<PolylineCurve> closed = new List<PolylineCurve>();
      openCurves = new List<PolylineCurve>();
      foreach (Curve curve in curves)
      {
        Polyline polyline = Tools.Geometry.ToFlatPolyline(curve);
        if (polyline == null)
          continue;
        if (curve.IsClosed)
          closed.Add(new PolylineCurve(polyline));
        else
          openCurves.Add(new PolylineCurve(polyline));
      }
      nestedCurves = new List<NestedCurvesOneLevel>();
      // Each closed curve with the curves around it, the outermost first.
      List<KeyValuePair<PolylineCurve, List<PolylineCurve>>> parents = closed
        .Select(c => new KeyValuePair<PolylineCurve, List<PolylineCurve>>(c, closed.Where(o => o != c && Tools.Geometry.Contains(o.ToPolyline(), c.ToPolyline()[0].X, c.ToPolyline()[0].Y)).ToList()))
        .OrderBy(p => p.Value.Count).ToList();
      foreach (KeyValuePair<PolylineCurve, List<PolylineCurve>> entry in parents)
      {
        if (entry.Value.Count % 2 == 0)
        {
          nestedCurves.Add(new NestedCurvesOneLevel(entry.Key));
        }
        else
        {
          // The hole belongs to the innermost curve around it.
          PolylineCurve parent = entry.Value.OrderByDescending(p => parents.First(q => q.Key == p).Value.Count).First();
          NestedCurvesOneLevel level = nestedCurves.FirstOrDefault(n => n.TopCurve == parent);
          if (level != null)
            level.InsideCurves.Add(entry.Key);
        }
      }
      NeedToBeCalculate = true;
    }

    #endregion

    #region Heights

    /// <summary>Writes the step's heights into values; samples it does not reach stay NaN.</summary>
    internal abstract void ComputeHeights(EmbossProject project, float[] values);

    /// <summary>Combines the step's values with the heights below them.</summary>
    internal void Apply(float[] heights, float[] values)
    {
      if (values == null || values.Length != heights.Length)
        return;
      for (int i = 0; i < heights.Length; i++)
      {
        float v = values[i];
        if (float.IsNaN(v))
          continue;
        float h = float.IsNaN(heights[i]) ? 0f : heights[i];
        switch (OperationType)
        {
          case OperationTypeEnum.Subtract:
            heights[i] = h - v;
            break;
          case OperationTypeEnum.Max:
            heights[i] = Math.Max(h, (float)ZStart + v);
            break;
          case OperationTypeEnum.Min:
            heights[i] = float.IsNaN(heights[i]) ? (float)ZStart + v : Math.Min(h, (float)ZStart + v);
            break;
          default:
            heights[i] = h + v;
            break;
        }
      }
    }

    /// <summary>
    /// Calls the action with every sample inside a closed curve of the step (outside its holes) and
    /// the sample's distance to the nearest edge of its region.
    /// </summary>
    internal void ForEachSampleInside(EmbossProject project, Action<int, NestedCurvesOneLevel, double> action)
    {
      foreach (NestedCurvesOneLevel level in nestedCurves)
      {
        Polyline top = level.TopCurve.ToPolyline();
        List<Polyline> holes = DeleteInsideNestedCurves ? level.InsideCurves.Select(c => c.ToPolyline()).ToList() : new List<Polyline>();
        BoundingBox box = top.BoundingBox;
        int minX = Math.Max(0, (int)Math.Floor((box.Min.X - project.Translation.X) / project.PixelSizeMmX));
        int maxX = Math.Min(project.SamplesX - 1, (int)Math.Ceiling((box.Max.X - project.Translation.X) / project.PixelSizeMmX));
        int minY = Math.Max(0, (int)Math.Floor((box.Min.Y - project.Translation.Y) / project.PixelSizeMmY));
        int maxY = Math.Min(project.SamplesY - 1, (int)Math.Ceiling((box.Max.Y - project.Translation.Y) / project.PixelSizeMmY));
        for (int j = minY; j <= maxY; j++)
        {
          for (int i = minX; i <= maxX; i++)
          {
            Point3d p = project.GetPoint(i, j);
            // Samples on an edge belong to the region, at distance 0.
            double distance = Tools.Geometry.DistanceTo(top, p.X, p.Y);
            if (distance > RhinoMath.SqrtEpsilon && !Tools.Geometry.Contains(top, p.X, p.Y))
              continue;
            bool inHole = false;
            foreach (Polyline hole in holes)
            {
              double toHole = Tools.Geometry.DistanceTo(hole, p.X, p.Y);
              inHole |= toHole > RhinoMath.SqrtEpsilon && Tools.Geometry.Contains(hole, p.X, p.Y);
              distance = Math.Min(distance, toHole);
            }
            if (inHole)
              continue;
            action(project.Get1DPositionFrom2D(i, j), level, distance);
          }
        }
      }
    }

    #endregion

    /// <summary>A copy of the step with the same settings and curves, to be calculated again.</summary>
    public EmbossOperation Duplicate()
    {
      EmbossOperation copy = (EmbossOperation)MemberwiseClone();
      copy.curvesId = new List<Guid>(curvesId);
      copy.nestedCurves = new List<NestedCurvesOneLevel>(nestedCurves);
      copy.openCurves = new List<PolylineCurve>(openCurves);
      copy.HeightsDataForShaderAlone = HeightsDataForShaderAlone == null ? null : (float[])HeightsDataForShaderAlone.Clone();
      copy.NeedToBeCalculate = true;
      copy.CopyTo();
      return copy;
    }

    /// <summary>Gives the copy its own lists where a step keeps some.</summary>
    protected virtual void CopyTo()
    {
    }
  }

  /// <summary>A closed curve with the curves inside it.</summary>
  public class NestedCurvesOneLevel
  {
    public NestedCurvesOneLevel(PolylineCurve topCurve)
    {
      TopCurve = topCurve;
      InsideCurves = new List<PolylineCurve>();
    }

    public PolylineCurve TopCurve { get; private set; }

    public List<PolylineCurve> InsideCurves { get; private set; }
  }
}
