// Stand-in for RhinoCommon (Rhino's SDK, not served): object type filters.
using System;

namespace Rhino.DocObjects
{
  /// <summary>The spaces a viewport maps between.</summary>
  public enum CoordinateSystem { World = 0, Camera = 1, Clip = 2, Screen = 3 }

  [Flags]
  public enum ObjectType : uint
  {
    None = 0, Point = 1, PointSet = 2, Curve = 4, Surface = 8, Brep = 16, Mesh = 32, Light = 256, Annotation = 512,
    InstanceDefinition = 2048, InstanceReference = 4096, TextDot = 8192, Grip = 16384, Detail = 32768, Hatch = 65536,
    MorphControl = 131072, SubD = 262144, BrepLoop = 524288, BrepVertex = 1048576, PolysrfFilter = 2097152,
    EdgeFilter = 4194304, PolyedgeFilter = 8388608, MeshVertex = 16777216, MeshEdge = 33554432, MeshFace = 67108864,
    Cage = 134217728, Phantom = 268435456, ClipPlane = 536870912, Extrusion = 1073741824, AnyObject = 4294967295
  }
}
