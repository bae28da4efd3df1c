namespace EmbossOptions
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Rhino;
  using Rhino.DocObjects;
  using Rhino.Geometry;
  using RhinoEmboss.Kernel;
  using RhinoEmboss.Kernel.Operations;

  /// <summary>
  /// Stamps an image of heights on the relief: each placed copy is an EmbossedBrepObject, and the
  /// stamp fills the copy's box seen from above, its gray level times Height.
  /// </summary>
  public class EmbossOperationStamp : EmbossOperation, IHeightBased
  {
    public EmbossOperationStamp()
    {
      Height = 1.0;
      ParentIds = new List<Guid>();
    }

    public double Height { get; set; }

    public StampData StampData { get; set; }

    /// <summary>The placed copies of the stamp in the document.</summary>
    public List<Guid> ParentIds { get; set; }

    internal override IEnumerable<Guid> GetUsedIds()
    {
      return base.GetUsedIds().Concat(ParentIds);
    }

    /// <summary>The placed copies still in the document.</summary>
    internal List<EmbossedBrepObject> GetBreps()
    {
      List<EmbossedBrepObject> breps = new List<EmbossedBrepObject>();
      foreach (Guid id in ParentIds)
      {
        if (RhinoDoc.ActiveDoc?.Objects.Find(id) is EmbossedBrepObject brep)
          breps.Add(brep);
      }
      return breps;
    }

    internal override void ComputeHeights(EmbossProject project, float[] values)
    {
      if (StampData == null || !StampData.IsValid())
        return;
      ushort[,] data = StampData.Data;
      int w = data.GetLength(0), h = data.GetLength(1);
      foreach (EmbossedBrepObject brep in GetBreps())
      {
        BoundingBox box = ((RhinoObject)brep).Geometry.GetBoundingBox(true);
        for (int j = 0; j < project.SamplesY; j++)
        {
          for (int i = 0; i < project.SamplesX; i++)
          {
            Point3d p = project.GetPoint(i, j);
            if (p.X < box.Min.X || p.X > box.Max.X || p.Y < box.Min.Y || p.Y > box.Max.Y)
              continue;
            int px = Math.Min(w - 1, (int)((p.X - box.Min.X) / (box.Max.X - box.Min.X) * w));
            int py = Math.Min(h - 1, (int)((box.Max.Y - p.Y) / (box.Max.Y - box.Min.Y) * h));
            int index = project.Get1DPositionFrom2D(i, j);
            float v = (float)(Height * data[px, py] / ushort.MaxValue);
            values[index] = float.IsNaN(values[index]) ? v : Math.Max(values[index], v);
          }
        }
      }
    }

    protected override void CopyTo()
    {
      ParentIds = new List<Guid>();
    }
  }
}
