// Stand-in for RhinoCommon (Rhino's SDK, not served): indices of the parts of a geometry (mesh
// vertices, edges and faces, brep parts).
using System;

namespace Rhino.Geometry
{
  public enum ComponentIndexType
  {
    InvalidType = 0, BrepVertex = 1, BrepEdge = 2, BrepFace = 3, BrepTrim = 4, BrepLoop = 5,
    MeshVertex = 11, MeshTopologyVertex = 12, MeshTopologyEdge = 13, MeshFace = 14
  }

  public struct ComponentIndex : IEquatable<ComponentIndex>
  {
    public ComponentIndex(ComponentIndexType type, int index) { ComponentIndexType = type; Index = index; }
    public ComponentIndexType ComponentIndexType { get; }
    public int Index { get; }

    public bool Equals(ComponentIndex other) => ComponentIndexType == other.ComponentIndexType && Index == other.Index;
    public override bool Equals(object obj) => obj is ComponentIndex c && Equals(c);
    public override int GetHashCode() => ((int)ComponentIndexType * 397) ^ Index;
  }
}
