// Stand-in for RhinoCommon (Rhino's SDK, not served): the host's skin; a plain Rhino runs with none.
namespace Rhino.Runtime
{
  public abstract class Skin
  {
    public static Skin ActiveSkin { get; internal set; }
  }
}
