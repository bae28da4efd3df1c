// Stand-in for the Grasshopper SDK (not served): data access, which hands a component's SolveInstance
// the items, lists and trees of its inputs and takes its results into its outputs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
  public interface IGH_DataAccess
  {
    int Iteration { get; }
    bool GetData<T>(int index, ref T destination);
    bool GetDataList<T>(int index, List<T> list);
    bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
    bool SetData(int paramIndex, object data);
    bool SetDataList(int paramIndex, IEnumerable data);
  }

  /// <summary>
  /// Iterates the inputs' data by longest list: one pass per branch of the input with the most
  /// branches, and in each branch one pass per item of the item input with the most items; shorter
  /// inputs repeat their last branch and item. Tree inputs are read whole. Outputs take the path of
  /// the input with the most branches; a list output set on several passes of a branch gets a
  /// branch per pass.
  /// </summary>
  internal sealed class GH_StructureIterator : IGH_DataAccess
  {
    private readonly GH_Component m_owner;
    private readonly int m_branchCount;
    private int m_branch = -1, m_item = -1, m_itemCount;

    public GH_StructureIterator(GH_Component owner)
    {
      m_owner = owner;
      m_branchCount = Math.Max(1, Flat.Select(p => p.VolatileData.PathCount).DefaultIfEmpty(0).Max());
    }

    public int Iteration { get; private set; } = -1;
    private IEnumerable<IGH_Param> Flat => m_owner.Params.Input.Where(p => p.Access != GH_ParamAccess.tree);

    public bool Next()
    {
      if (++m_item >= m_itemCount)
      {
        if (++m_branch >= m_branchCount) return false;
        m_item = 0;
        m_itemCount = Math.Max(1, m_owner.Params.Input.Where(p => p.Access == GH_ParamAccess.item).Select(p => Branch(p)?.Count ?? 0).DefaultIfEmpty(0).Max());
      }
      Iteration++;
      return true;
    }

    private IList Branch(IGH_Param param)
    {
      int count = param.VolatileData.PathCount;
      return count == 0 ? null : param.VolatileData.get_Branch(Math.Min(m_branch, count - 1));
    }
    private GH_Path Path
    {
      get
      {
        var master = Flat.OrderByDescending(p => p.VolatileData.PathCount).FirstOrDefault();
        int count = master?.VolatileData.PathCount ?? 0;
        return count == 0 ? new GH_Path(0) : master.VolatileData.Paths[Math.Min(m_branch, count - 1)];
      }
    }
    private GH_Path OutputPath(IGH_Param param) =>
      param.Access == GH_ParamAccess.list && m_itemCount > 1 ? Path.AppendElement(m_item) : Path;

    private bool Convert<T>(IGH_Goo goo, out T value)
    {
      if (goo is T same) { value = same; return true; }
      if (goo.CastTo(out value)) return true;
      var type = typeof(T);
      if (typeof(IGH_Goo).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
      {
        var target = (IGH_Goo)Activator.CreateInstance(type);
        if (target.CastFrom(goo) || target.CastFrom(goo.ScriptVariable())) { value = (T)target; return true; }
      }
      m_owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {type.Name}");
      return false;
    }

    public bool GetData<T>(int index, ref T destination)
    {
      var branch = Branch(m_owner.Params.Input[index]);
      if (branch == null || branch.Count == 0 || !(branch[Math.Min(m_item, branch.Count - 1)] is IGH_Goo goo)) return false;
      if (!Convert(goo, out T value)) return false;
      destination = value;
      return true;
    }

    /// <summary>Appends the current branch's items to the list; null items are left out.</summary>
    public bool GetDataList<T>(int index, List<T> list)
    {
      var branch = Branch(m_owner.Params.Input[index]);
      if (branch == null || branch.Count == 0) return false;
      foreach (var goo in branch.OfType<IGH_Goo>())
        if (Convert(goo, out T value)) list.Add(value);
      return true;
    }

    public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
    {
      var data = m_owner.Params.Input[index].VolatileData;
      tree = data as GH_Structure<T>;
      if (tree != null) return true;
      tree = new GH_Structure<T>();
      for (int i = 0; i < data.PathCount; i++)
      {
        var branch = tree.EnsurePath(data.Paths[i]);
        foreach (IGH_Goo goo in data.get_Branch(i))
          if (goo == null) branch.Add(default(T));
          else if (Convert(goo, out T value)) branch.Add(value);
      }
      return true;
    }

    public bool SetData(int paramIndex, object data)
    {
      var param = m_owner.Params.Output[paramIndex];
      if (((IGH_DataSink)param).Append(OutputPath(param), data)) return true;
      m_owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {(data is IGH_Goo g ? g.TypeName : data.GetType().Name)} to {param.TypeName}");
      return false;
    }

    public bool SetDataList(int paramIndex, IEnumerable data)
    {
      if (data == null) return false;
      var param = m_owner.Params.Output[paramIndex];
      ((IGH_DataSink)param).EnsurePath(OutputPath(param));
      bool ok = true;
      foreach (var item in data) ok &= SetData(paramIndex, item);
      return ok;
    }
  }
}
