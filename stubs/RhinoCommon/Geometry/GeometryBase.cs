// Stand-in for RhinoCommon (Rhino's SDK, not served): the base of all geometry.
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public abstract class GeometryBase : IDisposable
  {
    public abstract DocObjects.ObjectType ObjectType { get; }
    public virtual bool IsValid => true;
    public bool IsDocumentControlled => false;
    /// <summary>True for the geometry that Brep.TryConvertBrep converts: breps and surfaces.</summary>
    public bool HasBrepForm => this is Brep || this is Surface;

    public abstract bool Transform(Transform xform);
    public abstract BoundingBox GetBoundingBox(bool accurate);
    public BoundingBox GetBoundingBox(Transform xform)
    {
      var box = GetBoundingBox(true);
      box.Transform(xform);
      return box;
    }
    public abstract GeometryBase Duplicate();

    public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
    public bool Translate(double x, double y, double z) => Translate(new Vector3d(x, y, z));
    public bool Scale(double scaleFactor) => Transform(Geometry.Transform.Scale(Point3d.Origin, scaleFactor));
    public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) =>
      Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter));

    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    protected virtual void Dispose(bool disposing) { }
  }
}
