// Stand-in for RhinoCommon (Rhino's SDK, not served): display conduits. The host draws nothing
// here, so a conduit is only switched on and off.
namespace Rhino.Display
{
  public abstract class DisplayConduit
  {
    public bool Enabled { get; set; }
  }
}
