// Stand-in for RhinoCommon (Rhino's SDK, not served): the coordinate systems of a viewport.
namespace Rhino.DocObjects
{
  public enum CoordinateSystem
  {
    World = 0,
    Clip = 2
  }
}
