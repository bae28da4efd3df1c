namespace EmbossOptions
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Rhino;
  using Rhino.Geometry;
  using RhinoEmboss.Kernel;
  using RhinoEmboss.Kernel.Interfaces;
  using RhinoEmboss.Kernel.Operations;

  /// <summary>
  /// Imprints solids, meshes and surfaces on the relief: each sample takes the height where a
  /// vertical ray meets the objects, from above (Up) or from below (Down).
  /// </summary>
  public class CurveOperation : EmbossOperation, IGeometricBased
  {
    private List<Guid> meshesId = new List<Guid>();

    public CurveOperation()
    {
      ImprintIds = new List<Guid>();
      Side = Side.Up;
    }

    /// <summary>The imprinted objects.</summary>
    public List<Guid> MeshesID
    {
      get { return meshesId; }
      // A null value becomes an empty list. Any new set marks the step for recalculation.
      set { meshesId = value ?? new List<Guid>(); NeedToBeCalculate = true; }
    }

    /// <summary>The imprinted objects, as stored in a saved project.</summary>
    public List<Guid> Ids
    {
      // This is the same list as MeshesID, so setting it also marks the step for recalculation.
      get { return MeshesID; }
      set { MeshesID = value; }
    }

    /// <summary>Objects the imprint was made from in the document.</summary>
    public List<Guid> ImprintIds { get; set; }

    /// <summary>The objects' geometry the step imprints; empty until objects are picked.</summary>
    public List<Guid> ACGT => MeshesID.Where(id => RhinoDoc.ActiveDoc?.Objects.Find(id) != null).ToList();

    public Side Side { get; set; }

    public double MinCurrentZ { get; set; }

    public double MaxCurrentZ { get; set; }

    internal override IEnumerable<Guid> GetUsedIds()
    {
      // The imprinted objects count as used, along with the base step's ids.
      return base.GetUsedIds().Concat(meshesId);
    }

    public List<Brep> GetGeometry()
    {
      List<Brep> breps = new List<Brep>();
      foreach (Guid id in meshesId)
      {
        // An id missing from the active document is skipped, and so is every id when there is no
        // active document.
        GeometryBase geometry = RhinoDoc.ActiveDoc?.Objects.Find(id)?.Geometry;
        if (geometry is Brep brep)
          breps.Add(brep);
        else if (geometry is Extrusion extrusion)
          breps.Add(extrusion.ToBrep());
        else if (geometry is Surface surface)
          breps.Add(surface.ToBrep());
      }
      return breps;
    }

    public List<Mesh> GetGeometryMesh()
    {
      List<Mesh> meshes = new List<Mesh>();
      foreach (Guid id in meshesId)
      {
        GeometryBase geometry = RhinoDoc.ActiveDoc?.Objects.Find(id)?.Geometry;
        if (geometry is Mesh mesh)
          meshes.Add(mesh);
      }
      foreach (Brep brep in GetGeometry())
      {
        // A brep that cannot be meshed returns null and adds nothing.
        Mesh[] parts = Mesh.CreateFromBrep(brep);
        if (parts != null)
          meshes.AddRange(parts);
      }
      return meshes;
    }

    /// <summary>The objects' outlines seen from above.</summary>
    public List<List<PolylineCurve>> GetOutLineCurves()
    {
      List<List<PolylineCurve>> outlines = new List<List<PolylineCurve>>();
      foreach (Mesh mesh in GetGeometryMesh())
      {
        Polyline[] naked = mesh.GetNakedEdges();
        if (naked != null)
          outlines.Add(naked.Select(p => new PolylineCurve(p)).ToList());
      }
      return outlines;
    }

    public void UpdateGeometry()
    {
      NeedToBeCalculate = true;
    }

    internal override void ComputeHeights(EmbossProject project, float[] values)
    {
      // If no mesh is sampled, these stay at double.MaxValue and double.MinValue.
      MinCurrentZ = double.MaxValue;
      MaxCurrentZ = double.MinValue;
      float[] data = new float[values.Length];
      foreach (Mesh mesh in GetGeometryMesh())
      {
        From3DtoData sampler = new From3DtoData(mesh, Side == Side.Up);
        if (!sampler.Compute(data))
          continue;
        MinCurrentZ = Math.Min(MinCurrentZ, sampler.MinCurrentZ);
        MaxCurrentZ = Math.Max(MaxCurrentZ, sampler.MaxCurrentZ);
        for (int i = 0; i < data.Length; i++)
        {
          // Negative infinity marks a sample with no hit, so the value already there is kept.
          if (float.IsNegativeInfinity(data[i]))
            continue;
          // For Down the height is negated, so the Max below keeps the lowest hit.
          float v = Side == Side.Down ? -data[i] : data[i];
          // NaN means no height yet, so the first hit is taken as it is.
          values[i] = float.IsNaN(values[i]) ? v : Math.Max(values[i], v);
        }
      }
    }

    protected override void CopyTo()
    {
      // The copy gets its own lists, so editing one step's ids leaves the other's unchanged.
      meshesId = new List<Guid>(meshesId);
      ImprintIds = new List<Guid>(ImprintIds);
    }
  }
}
