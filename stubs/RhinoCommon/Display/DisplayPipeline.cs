// Stand-in for RhinoCommon (Rhino's SDK, not served): the display pipeline, where Rhino draws, its
// materials and the arguments of drawing events; plain.
using System;

namespace Rhino.Display
{
  public sealed class DisplayPipeline { }
  public class DisplayMaterial { }

  public class DrawEventArgs : EventArgs
  {
    internal DrawEventArgs(RhinoViewport viewport) { Viewport = viewport; Display = new DisplayPipeline(); }
    public RhinoViewport Viewport { get; }
    public DisplayPipeline Display { get; }
  }
}
