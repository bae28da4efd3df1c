// Stand-in for RhinoCommon (Rhino's SDK, not served): plug-in defined mesh objects.
using Rhino.Geometry;

namespace Rhino.DocObjects.Custom
{
  public abstract class CustomMeshObject : MeshObject
  {
    protected CustomMeshObject() : base(new Mesh()) { }
    protected CustomMeshObject(Mesh mesh) : base(mesh) { }
  }
}
