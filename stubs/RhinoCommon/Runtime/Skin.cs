// Stand-in for RhinoCommon (Rhino's SDK, not served): the host's skin. A plain Rhino runs with none;
// a skinned one creates its skin at start, which then is the active skin.
namespace Rhino.Runtime
{
  public abstract class Skin
  {
    protected Skin() { ActiveSkin = this; }
    public static Skin ActiveSkin { get; internal set; }
  }
}
