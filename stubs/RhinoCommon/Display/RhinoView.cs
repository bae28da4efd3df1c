// Stand-in for RhinoCommon (Rhino's SDK, not served): a view window with its one viewport. It has no
// window here: nothing is drawn and its client pixels are screen pixels.
namespace Rhino.Display
{
  public class RhinoView
  {
    public RhinoViewport MainViewport { get; } = new RhinoViewport();
    public RhinoViewport ActiveViewport => MainViewport;
    public System.Guid ActiveViewportID => ActiveViewport.Id;
    public void Redraw() { }
    public System.Drawing.Point ClientToScreen(System.Drawing.Point clientPoint) => clientPoint;
  }
}
