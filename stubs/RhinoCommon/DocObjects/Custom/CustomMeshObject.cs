// Stand-in for RhinoCommon (Rhino's SDK, not served): plug-in defined mesh objects.
using Rhino.Geometry;

namespace Rhino.DocObjects.Custom
{
  public abstract class CustomMeshObject : MeshObject
  {
    protected CustomMeshObject() : base(new Mesh()) { }
    protected CustomMeshObject(Mesh mesh) : base(mesh) { }
    /// <summary>Replaces the object's mesh; the old one is returned.</summary>
    protected Mesh SetMesh(Mesh mesh)
    {
      var old = MeshGeometry;
      m_geometry = mesh;
      return old;
    }
  }
}
