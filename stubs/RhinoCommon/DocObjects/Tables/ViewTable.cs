// Stand-in for RhinoCommon (Rhino's SDK, not served): the document's views; a document opens with one.
using Rhino.Display;

namespace Rhino.DocObjects.Tables
{
  public sealed class ViewTable
  {
    public RhinoView ActiveView { get; set; } = new RhinoView();
    /// <summary>The host draws nothing here, so there is nothing to redraw.</summary>
    public void Redraw() { }
    public bool RedrawEnabled { get; set; } = true;
  }
}
