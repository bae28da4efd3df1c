// Stand-in for RhinoCommon (Rhino's SDK, not served): the results of command-line gets and the
// one-call getters of RhinoGet, answered from the typed tokens like the Get* classes.
using System;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Rhino.Input
{
  public enum GetResult
  {
    NoResult = 0, Cancel = 1, Nothing = 2, Option = 3, Number = 4, Color = 5, Undo = 6, Miss = 7, Point = 8,
    Point2d = 9, Line2d = 10, Rectangle2d = 11, Object = 12, String = 13, CustomMessage = 14, Timeout = 15,
    Circle = 16, Plane = 17, Cylinder = 18, Sphere = 19, Angle = 20, Distance = 21, Direction = 22, Frame = 23,
    User1 = 0xffffffe
  }

  public static class RhinoGet
  {
    private static Result ToResult(GetResult result) =>
      result == GetResult.Cancel ? Result.Cancel : result == GetResult.Nothing ? Result.Nothing : Result.Success;

    public static Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef rhObject)
    {
      var go = new GetObject { GeometryFilter = filter };
      return GetOne(go, prompt, acceptNothing, out rhObject);
    }
    public static Result GetOneObject(string prompt, bool acceptNothing, GetObjectGeometryFilter filter, out ObjRef rhObject)
    {
      var go = new GetObject();
      go.SetCustomGeometryFilter(filter);
      return GetOne(go, prompt, acceptNothing, out rhObject);
    }
    private static Result GetOne(GetObject go, string prompt, bool acceptNothing, out ObjRef rhObject)
    {
      go.SetCommandPrompt(prompt);
      go.AcceptNothing(acceptNothing);
      var result = go.Get();
      rhObject = result == GetResult.Object ? go.Object(0) : null;
      return result == GetResult.Nothing ? Result.Success : ToResult(result);
    }

    public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
    {
      var go = new GetObject { GeometryFilter = filter };
      return GetMultiple(go, prompt, acceptNothing, out rhObjects);
    }
    public static Result GetMultipleObjects(string prompt, bool acceptNothing, GetObjectGeometryFilter filter, out ObjRef[] rhObjects)
    {
      var go = new GetObject();
      go.SetCustomGeometryFilter(filter);
      return GetMultiple(go, prompt, acceptNothing, out rhObjects);
    }
    private static Result GetMultiple(GetObject go, string prompt, bool acceptNothing, out ObjRef[] rhObjects)
    {
      go.SetCommandPrompt(prompt);
      go.AcceptNothing(acceptNothing);
      var result = go.GetMultiple(1, 0);
      rhObjects = result == GetResult.Object ? go.Objects() : null;
      return result == GetResult.Nothing ? Result.Success : ToResult(result);
    }

    /// <summary>Reads the start and end points of a line.</summary>
    public static Result GetLine(out Line line)
    {
      line = Line.Unset;
      var gp = new GetPoint();
      gp.SetCommandPrompt("Start of line");
      if (gp.Get() != GetResult.Point) return ToResult(gp.Result() == GetResult.Nothing ? GetResult.Cancel : gp.Result());
      var from = gp.Point();
      gp.SetCommandPrompt("End of line");
      if (gp.Get() != GetResult.Point) return ToResult(gp.Result() == GetResult.Nothing ? GetResult.Cancel : gp.Result());
      line = new Line(from, gp.Point());
      return Result.Success;
    }

    public static Result GetString(string prompt, bool acceptNothing, ref string outputString)
    {
      var gs = new GetString();
      gs.SetCommandPrompt(prompt);
      gs.AcceptNothing(acceptNothing);
      var result = gs.Get();
      if (result == GetResult.String) outputString = gs.StringResult();
      return ToResult(result);
    }

    /// <summary>Reads the off or on word (as an option); Enter keeps the value when nothing is accepted.</summary>
    public static Result GetBool(string prompt, bool acceptNothing, string offPrompt, string onPrompt, ref bool boolValue)
    {
      var go = new GetOption();
      go.SetCommandPrompt(prompt);
      go.AcceptNothing(acceptNothing);
      int off = go.AddOption(offPrompt), on = go.AddOption(onPrompt);
      var result = go.Get();
      if (result == GetResult.Option) boolValue = go.OptionIndex() == on;
      return result == GetResult.Nothing ? Result.Success : ToResult(result);
    }
  }
}
