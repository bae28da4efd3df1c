// Stand-in for RhinoCommon (Rhino's SDK, not served): indices of the parts of a geometry.
namespace Rhino.Geometry
{
  public enum ComponentIndexType { InvalidType = 0 }

  public struct ComponentIndex
  {
    public ComponentIndex(ComponentIndexType type, int index) { ComponentIndexType = type; Index = index; }
    public ComponentIndexType ComponentIndexType { get; }
    public int Index { get; }
  }
}
