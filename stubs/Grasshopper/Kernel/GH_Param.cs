// Stand-in for the Grasshopper SDK (not served): parameters, which hold the data trees a component
// reads and writes; persistent parameters hold data of their own (the defaults of inputs).
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
  public interface IGH_Param
  {
    string Name { get; set; }
    string NickName { get; set; }
    string Description { get; set; }
    GH_ParamAccess Access { get; set; }
    bool Optional { get; set; }
    Type Type { get; }
    string TypeName { get; }
    IGH_Structure VolatileData { get; }
    int VolatileDataCount { get; }
    void ClearData();
    void CollectData();
    void AddVolatileData(GH_Path path, int index, object data);
  }

  /// <summary>What data access asks of a parameter: data converted to its goo and appended.</summary>
  internal interface IGH_DataSink
  {
    void EnsurePath(GH_Path path);
    bool Append(GH_Path path, object data);
  }

  public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_DataSink where T : class, IGH_Goo
  {
    protected readonly GH_Structure<T> m_data = new GH_Structure<T>();

    protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
      : base(name, nickname, description, category, subcategory) { Access = access; }

    public GH_ParamAccess Access { get; set; }
    public bool Optional { get; set; }
    public Type Type => typeof(T);
    public virtual string TypeName => InstantiateT().TypeName;
    public IGH_Structure VolatileData => m_data;
    public int VolatileDataCount => m_data.DataCount;

    public virtual void ClearData() { m_data.Clear(); ClearRuntimeMessages(); }
    /// <summary>Parameters have no sources here: collecting starts from nothing.</summary>
    public override void CollectData() => ClearData();
    public override void ComputeData() { }
    public void AddVolatileData(GH_Path path, int index, object data)
    {
      if (!Convert(data, out T goo)) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ConversionFailed(data));
      var branch = m_data.EnsurePath(path);
      while (branch.Count <= index) branch.Add(null);
      branch[index] = goo;
    }

    protected virtual T InstantiateT() => (T)Activator.CreateInstance(typeof(T));
    /// <summary>Null stays null; goo of the type is kept; anything else is cast from.</summary>
    internal bool Convert(object data, out T goo)
    {
      goo = data as T;
      if (data == null || goo != null) return true;
      var other = data as IGH_Goo;
      if (other != null && other.CastTo(out goo) && goo != null) return true;
      goo = InstantiateT();
      if (goo.CastFrom(data) || (other != null && goo.CastFrom(other.ScriptVariable()))) return true;
      goo = null;
      return false;
    }
    internal string ConversionFailed(object data) =>
      $"Data conversion failed from {(data is IGH_Goo g ? g.TypeName : data.GetType().Name)} to {TypeName}";
    void IGH_DataSink.EnsurePath(GH_Path path) => m_data.EnsurePath(path);
    bool IGH_DataSink.Append(GH_Path path, object data)
    {
      bool ok = Convert(data, out T goo);
      if (ok) m_data.Append(goo, path);
      return ok;
    }
  }

  public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
  {
    protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory)
      : base(name, nickname, description, category, subcategory, GH_ParamAccess.item) { }

    public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();

    public void SetPersistentData(params object[] values)
    {
      PersistentData.Clear();
      var path = new GH_Path(0);
      foreach (var value in values)
        if (Convert(value, out T goo)) PersistentData.Append(goo, path);
    }
    /// <summary>Without sources a persistent parameter's data is its own.</summary>
    public override void CollectData()
    {
      ClearData();
      for (int i = 0; i < PersistentData.PathCount; i++) m_data.AppendRange(PersistentData.get_DataList(i), PersistentData.Paths[i]);
    }
  }
}
