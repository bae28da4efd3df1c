// Stand-in for the Grasshopper SDK (not served): components, their parameter managers and their
// solution: inputs are checked, then SolveInstance runs once per iteration of the data access.
// Viewport previews are drawn by Rhino's display, which the stand-in doesn't have: they draw nothing.
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
  public class GH_ComponentParamServer
  {
    internal GH_ComponentParamServer(GH_Component owner) { Owner = owner; }
    public GH_Component Owner { get; }
    public List<IGH_Param> Input { get; } = new List<IGH_Param>();
    public List<IGH_Param> Output { get; } = new List<IGH_Param>();
  }

  public abstract class GH_Component : GH_ActiveObject
  {
    protected GH_Component(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory)
    {
      Params = new GH_ComponentParamServer(this);
      RegisterInputParams(new GH_InputParamManager(Params.Input));
      RegisterOutputParams(new GH_OutputParamManager(Params.Output));
    }

    public GH_ComponentParamServer Params { get; }

    protected abstract void RegisterInputParams(GH_InputParamManager pManager);
    protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
    protected abstract void SolveInstance(IGH_DataAccess DA);
    protected virtual void BeforeSolveInstance() { }
    protected virtual void AfterSolveInstance() { }
    public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
    public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

    public override void CollectData() { foreach (var param in Params.Input) param.CollectData(); }
    /// <summary>Solves from the data the inputs hold. A required input without data stops the
    /// solution with a warning; an exception in SolveInstance becomes an error message.</summary>
    public override void ComputeData()
    {
      ClearRuntimeMessages();
      foreach (var param in Params.Output) param.ClearData();
      foreach (var param in Params.Input)
        if (!param.Optional && param.VolatileDataCount == 0)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {param.NickName} failed to collect data");
          return;
        }
      BeforeSolveInstance();
      var access = new GH_StructureIterator(this);
      while (access.Next())
      {
        try { SolveInstance(access); }
        catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message); }
      }
      AfterSolveInstance();
    }

    public abstract class GH_ParamManager
    {
      private readonly List<IGH_Param> m_params;
      internal GH_ParamManager(List<IGH_Param> parameters) { m_params = parameters; }

      public IGH_Param this[int index] => m_params[index];

      public int AddParameter(IGH_Param param) { m_params.Add(param); return m_params.Count - 1; }
      public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
      {
        param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
        return AddParameter(param);
      }
      private int Add<T>(GH_PersistentParam<T> param, string name, string nickname, string description, GH_ParamAccess access, object[] defaults) where T : class, IGH_Goo
      {
        if (defaults.Length > 0) param.SetPersistentData(defaults);
        return AddParameter(param, name, nickname, description, access);
      }

      public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access, new object[0]);
      public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add(new Param_Number(), name, nickname, description, access, new object[] { @default });
      public int AddAngleParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number { AngleParameter = true }, name, nickname, description, access, new object[0]);
      public int AddAngleParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add(new Param_Number { AngleParameter = true }, name, nickname, description, access, new object[] { @default });
      public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access, new object[0]);
      public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(new Param_Integer(), name, nickname, description, access, new object[] { @default });
      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Boolean(), name, nickname, description, access, new object[0]);
      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(new Param_Boolean(), name, nickname, description, access, new object[] { @default });
      public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Plane(), name, nickname, description, access, new object[0]);
      public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane @default) => Add(new Param_Plane(), name, nickname, description, access, new object[] { @default });
      public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Box(), name, nickname, description, access, new object[0]);
      public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access, Box @default) => Add(new Param_Box(), name, nickname, description, access, new object[] { @default });
      public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access, new object[0]);
      public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Mesh(), name, nickname, description, access, new object[0]);
    }

    public class GH_InputParamManager : GH_ParamManager
    {
      internal GH_InputParamManager(List<IGH_Param> parameters) : base(parameters) { }
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
      internal GH_OutputParamManager(List<IGH_Param> parameters) : base(parameters) { }
      public void RegisterParam(IGH_Param param) => AddParameter(param);
    }
  }
}
