// Stand-in for the Grasshopper SDK (not served): previews and baking. Previews are drawn by Rhino's
// display pipeline; the stand-in draws nothing. Baking is done by the data itself.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
  public interface IGH_PreviewArgs
  {
    DisplayPipeline Display { get; }
    RhinoViewport Viewport { get; }
  }

  public class GH_PreviewMeshArgs
  {
    public GH_PreviewMeshArgs(DisplayPipeline pipeline, DisplayMaterial material) { Pipeline = pipeline; Material = material; }
    public DisplayPipeline Pipeline { get; }
    public DisplayMaterial Material { get; }
  }

  public class GH_PreviewWireArgs
  {
    public GH_PreviewWireArgs(DisplayPipeline pipeline, Color color, int thickness) { Pipeline = pipeline; Color = color; Thickness = thickness; }
    public DisplayPipeline Pipeline { get; }
    public Color Color { get; }
    public int Thickness { get; }
  }

  public interface IGH_PreviewData
  {
    BoundingBox ClippingBox { get; }
    void DrawViewportWires(GH_PreviewWireArgs args);
    void DrawViewportMeshes(GH_PreviewMeshArgs args);
  }

  public interface IGH_BakeAwareData
  {
    bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
  }

  public interface IGH_BakeAwareObject
  {
    bool IsBakeCapable { get; }
    void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids);
    void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids);
  }
}
