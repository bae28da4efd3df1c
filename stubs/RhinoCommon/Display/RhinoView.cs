// Stand-in for RhinoCommon (Rhino's SDK, not served): a view window with its one viewport.
namespace Rhino.Display
{
  public class RhinoView
  {
    public RhinoViewport MainViewport { get; } = new RhinoViewport();
    public RhinoViewport ActiveViewport => MainViewport;
  }
}
