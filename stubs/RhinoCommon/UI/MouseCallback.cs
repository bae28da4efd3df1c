// Stand-in for RhinoCommon (Rhino's SDK, not served): mouse callbacks, which the host calls with the
// mouse events of its views while the callback is enabled.
using System.Drawing;
using System.Windows.Forms;
using Rhino.Display;

namespace Rhino.UI
{
  public abstract class MouseCallback
  {
    public bool Enabled { get; set; }
    protected virtual void OnMouseDown(MouseCallbackEventArgs e) { }
    protected virtual void OnMouseMove(MouseCallbackEventArgs e) { }
    protected virtual void OnMouseUp(MouseCallbackEventArgs e) { }
    protected virtual void OnMouseDoubleClick(MouseCallbackEventArgs e) { }
  }

  public class MouseCallbackEventArgs : System.ComponentModel.CancelEventArgs
  {
    public MouseCallbackEventArgs(RhinoView view, MouseButtons button, Point viewportPoint)
    {
      View = view; Button = button; ViewportPoint = viewportPoint;
    }
    public RhinoView View { get; }
    public MouseButtons Button { get; }
    /// <summary>The cursor in the view's client pixels.</summary>
    public Point ViewportPoint { get; }
  }
}
