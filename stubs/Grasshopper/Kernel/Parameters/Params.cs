// Stand-in for the Grasshopper SDK (not served): the standard parameters the components register.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Number : GH_PersistentParam<GH_Number>
  {
    public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }
    public override Guid ComponentGuid => new Guid("541dfef7-d59c-46d9-b253-f3220d2c03ea");
    /// <summary>An angle parameter's numbers are radians unless it is set to degrees.</summary>
    public bool AngleParameter { get; set; }
    public bool UseDegrees { get; set; }
  }

  public class Param_Integer : GH_PersistentParam<GH_Integer>
  {
    public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive") { }
    public override Guid ComponentGuid => new Guid("d8748bad-8fe0-400d-95bc-2e93799b8a6b");
    /// <summary>Named values fill the parameter's menu on the canvas, which the stand-in doesn't show.</summary>
    public void AddNamedValue(string name, int value) { }
  }

  public class Param_Boolean : GH_PersistentParam<GH_Boolean>
  {
    public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive") { }
    public override Guid ComponentGuid => new Guid("69a6c3cd-2ce1-4fba-84de-98f9d146da4c");
  }

  public class Param_Plane : GH_PersistentParam<GH_Plane>
  {
    public Param_Plane() : base("Plane", "Pln", "Contains a collection of planes", "Params", "Geometry") { }
    public override Guid ComponentGuid => new Guid("97989d3c-7164-4798-8849-811ea7e61203");
  }

  public class Param_Box : GH_PersistentParam<GH_Box>
  {
    public Param_Box() : base("Box", "Box", "Contains a collection of boxes", "Params", "Geometry") { }
    public override Guid ComponentGuid => new Guid("14decc89-0b03-4f58-9ada-c10c4a565f18");
  }

  public class Param_Curve : GH_PersistentParam<GH_Curve>
  {
    public Param_Curve() : base("Curve", "Crv", "Contains a collection of curves", "Params", "Geometry") { }
    public override Guid ComponentGuid => new Guid("42c3cd58-6c6d-4270-a7cb-c35b9b25b483");
  }

  public class Param_Mesh : GH_PersistentParam<GH_Mesh>
  {
    public Param_Mesh() : base("Mesh", "M", "Contains a collection of polygon meshes", "Params", "Geometry") { }
    public override Guid ComponentGuid => new Guid("35170974-369a-4fb3-aa53-3f23bed79087");
  }
}
