// Example host: does Rhino's part for a plug-in and no more. It makes the document, loads the plug-in
// assembly and its PlugIn class as Rhino does (construct, CreateCommands, OnLoad), then runs each line
// of standard input through RhinoApp.RunScript, printing the command's result and the document's objects.
// usage: mono RhinoHost.exe [PLUGIN.dll] < commands.txt   (default: the built Clayoo.dll of 003_Clayoo)
// The plug-in expects a skinned Rhino (it reads the active skin on load), so the host starts with one.
using System;
using System.IO;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace RhinoHost
{
  static class Program
  {
    static int Main(string[] args)
    {
      var path = args.Length > 0 ? args[0]
        : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "003_Clayoo", "bin", "Debug", "Clayoo.dll");
      new HostSkin();
      var doc = RhinoDoc.Create(null);
      Command.EndCommand += (sender, e) =>
      {
        if (Command.GetCommandStack().Length == 1) Console.WriteLine($"{e.CommandEnglishName}: {e.CommandResult}");
      };

      var loaded = PlugIn.LoadPlugIn(Path.GetFullPath(path), out Guid id);
      Console.WriteLine($"Plug-in {Path.GetFileName(path)}: {loaded}");

      string line;
      while ((line = Console.ReadLine()) != null)
      {
        if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
        RhinoApp.RunScript(line, true);
        PrintObjects(doc);
      }
      PlugIn.ShutdownAll();
      return 0;
    }

    sealed class HostSkin : Rhino.Runtime.Skin
    {
      public override string ToString() => "RhinoHost";
    }

    static void PrintObjects(RhinoDoc doc)
    {
      Console.WriteLine($"Objects: {doc.Objects.Count}");
      foreach (var obj in doc.Objects)
      {
        var text = $"  {obj.GetType().Name} ({obj.ObjectType}) {obj.Id}";
        if (obj.Geometry is Mesh mesh) text += $" vertices {mesh.Vertices.Count} faces {mesh.Faces.Count}";
        if (obj.Geometry != null) text += $" box {obj.Geometry.GetBoundingBox(true)}";
        if (obj.IsHidden) text += " hidden";
        Console.WriteLine(text);
      }
    }
  }
}
