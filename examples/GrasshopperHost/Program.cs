// Host of the Grasshopper components of a .gha assembly, doing Grasshopper's part and no more: it
// loads the assembly, creates the component named on the command line (its inputs and outputs are
// registered as it is created), sets its inputs, solves it through the stand-in's data access and
// prints its messages and outputs.
//
//   GrasshopperHost [ASSEMBLY.gha|.dll] [COMPONENT [INPUT=VALUE ...]]
//
// Without a component it lists the assembly's components. Inputs are named by name or nickname;
// an input left out keeps its default, INPUT= empties it and each repeat adds an item. Values:
// numbers, integers, booleans (true/false), and for geometry inputs
//   plane  x,y,z  or  x,y,z;nx,ny,nz   origin (world XY axes), or origin and normal
//   box    x,y,z;x,y,z                 two opposite corners, along the world axes
//   curve  x,y,z;x,y,z;...             a polyline through the points
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace GrasshopperHost
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      var rest = args.ToList();
      string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "004_Clayoo4GrasshopperComponents", "bin", "Debug", "Clayoo4Grasshopper.dll");
      if (rest.Count > 0 && (rest[0].EndsWith(".gha", StringComparison.OrdinalIgnoreCase) || rest[0].EndsWith(".dll", StringComparison.OrdinalIgnoreCase)))
      {
        path = rest[0];
        rest.RemoveAt(0);
      }
      if (!File.Exists(path))
      {
        Console.Error.WriteLine($"No assembly at {path}");
        return 1;
      }
      // Grasshopper runs inside Rhino, which has a document open.
      if (RhinoDoc.ActiveDoc == null) RhinoDoc.Create(null);
      var components = CreateComponents(Assembly.LoadFrom(path));
      if (rest.Count == 0)
      {
        foreach (var c in components)
          Console.WriteLine($"{c.Name} ({c.NickName}), {c.Category} > {c.SubCategory}: {string.Join(", ", c.Params.Input.Select(p => p.Name))}");
        return 0;
      }
      var component = components.FirstOrDefault(c => Named(c.Name, c.NickName, rest[0]));
      if (component == null)
      {
        Console.Error.WriteLine($"No component named {rest[0]} in {path}");
        return 1;
      }
      component.CollectData();
      var given = new HashSet<IGH_Param>();
      foreach (var arg in rest.Skip(1))
      {
        int eq = arg.IndexOf('=');
        var param = eq < 0 ? null : component.Params.Input.FirstOrDefault(p => Named(p.Name, p.NickName, arg.Substring(0, eq)));
        if (param == null)
        {
          Console.Error.WriteLine($"No input {arg} on {component.Name}: give INPUT=VALUE");
          return 1;
        }
        if (given.Add(param)) param.ClearData();
        string value = arg.Substring(eq + 1);
        if (value.Length > 0) param.AddVolatileData(new GH_Path(0), param.VolatileDataCount, Parse(param.Type, value));
      }
      // The user's part: a modal dialog the solve opens (the licence notice) is printed and
      // answered, so the solve goes on without a user.
      var answer = new System.Windows.Forms.Timer { Interval = 200 };
      answer.Tick += (s, e) =>
      {
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
        {
          Console.WriteLine($"Dialog: {form.Text}: {string.Join(" ", form.Controls.Cast<System.Windows.Forms.Control>().Select(c => c.Text).Where(t => t.Length > 0))}");
          form.Close();
        }
      };
      answer.Start();
      component.ComputeData();
      answer.Stop();
      foreach (var active in component.Params.Input.OfType<GH_ActiveObject>().Append(component))
        foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
          foreach (var message in active.RuntimeMessages(level)) Console.WriteLine($"{level} ({active.NickName}): {message}");
      foreach (var output in component.Params.Output)
      {
        Console.WriteLine($"{output.Name} ({output.NickName}):");
        var data = output.VolatileData;
        for (int i = 0; i < data.PathCount; i++)
        {
          var branch = data.get_Branch(i);
          for (int j = 0; j < branch.Count; j++) Console.WriteLine($"  {data.Paths[i]} [{j}] {Describe(branch[j] as IGH_Goo)}");
        }
      }
      return 0;
    }

    private static bool Named(string name, string nickname, string wanted) =>
      string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase) || string.Equals(nickname, wanted, StringComparison.OrdinalIgnoreCase);

    /// <summary>Grasshopper's part: one instance of each public component with a constructor
    /// without arguments.</summary>
    private static List<GH_Component> CreateComponents(Assembly assembly)
    {
      var components = new List<GH_Component>();
      foreach (var type in assembly.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
      {
        try { components.Add((GH_Component)Activator.CreateInstance(type)); }
        catch (TargetInvocationException e) { Console.Error.WriteLine($"Cannot create {type.FullName}: {e.InnerException?.Message}"); }
      }
      return components;
    }

    private static Point3d ParsePoint(string text)
    {
      var xyz = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
      if (xyz.Length != 3) throw new FormatException($"{text} is not a point x,y,z");
      return new Point3d(xyz[0], xyz[1], xyz[2]);
    }

    /// <summary>Geometry from its syntax; numbers, integers and booleans stay text, which their
    /// parameters read.</summary>
    private static object Parse(Type type, string value)
    {
      var points = value.Contains(",") ? value.Split(';').Select(ParsePoint).ToArray() : null;
      if (points == null) return value;
      if (type == typeof(GH_Plane))
        return points.Length == 1 ? new Plane(points[0], Vector3d.XAxis, Vector3d.YAxis) : new Plane(points[0], points[1] - Point3d.Origin);
      if (type == typeof(GH_Box))
      {
        var box = new BoundingBox(points);
        return new Box(Plane.WorldXY, new Interval(box.Min.X, box.Max.X), new Interval(box.Min.Y, box.Max.Y), new Interval(box.Min.Z, box.Max.Z));
      }
      if (type == typeof(GH_Curve)) return new PolylineCurve(points);
      return points.Length == 1 ? (object)points[0] : value;
    }

    private static string Describe(IGH_Goo goo)
    {
      if (goo == null) return "<null>";
      if (goo.CastTo(out Mesh mesh) && mesh != null)
        return $"{goo.TypeName}: mesh of {mesh.Vertices.Count} vertices, {mesh.Faces.Count} faces, bounding box {mesh.GetBoundingBox(true)}";
      try { return $"{goo.TypeName}: {goo}"; }
      catch (FormatException) { return goo.TypeName; }
    }
  }
}
