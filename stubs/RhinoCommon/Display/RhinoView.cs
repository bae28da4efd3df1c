// Stand-in for RhinoCommon (Rhino's SDK, not served): the document's views. The host draws nothing
// here: there is one view, whose viewport keeps the world XY construction plane, and redrawing
// does nothing.
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
  public sealed class ViewTable
  {
    internal ViewTable() { }
    public Display.RhinoView ActiveView { get; } = new Display.RhinoView();
    public void Redraw() { }
  }
}

namespace Rhino.Display
{
  public class RhinoView
  {
    internal RhinoView() { }
    public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
  }

  public class RhinoViewport
  {
    internal RhinoViewport() { }
    public Plane ConstructionPlane() => Plane.WorldXY;
  }
}
