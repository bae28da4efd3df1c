// Stand-in for RhinoCommon (Rhino's SDK, not served): plug-in defined brep objects.
using Rhino.Geometry;

namespace Rhino.DocObjects.Custom
{
  public abstract class CustomBrepObject : BrepObject
  {
    protected CustomBrepObject() : base(new Brep()) { }
    protected CustomBrepObject(Brep brep) : base(brep) { }
  }
}
