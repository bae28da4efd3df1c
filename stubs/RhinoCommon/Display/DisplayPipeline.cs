// Stand-in for RhinoCommon (Rhino's SDK, not served): the display pipeline and its materials, where
// Rhino draws; plain.
namespace Rhino.Display
{
  public sealed class DisplayPipeline { }
  public class DisplayMaterial { }
}
