// Stand-in for RhinoCommon (Rhino's SDK, not served): the base of all geometry.
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public abstract class GeometryBase : IDisposable
  {
    public abstract DocObjects.ObjectType ObjectType { get; }
    public virtual bool IsValid => true;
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

    private Rhino.Collections.ArchivableDictionary m_userDictionary;
    private System.Collections.Generic.Dictionary<string, string> m_userStrings;
    /// <summary>The geometry's user dictionary, copied with the geometry.</summary>
    public Rhino.Collections.ArchivableDictionary UserDictionary => m_userDictionary ?? (m_userDictionary = new Rhino.Collections.ArchivableDictionary());
    public bool SetUserString(string key, string value)
    {
      if (key == null) return false;
      if (m_userStrings == null) m_userStrings = new System.Collections.Generic.Dictionary<string, string>();
      if (value == null) m_userStrings.Remove(key); else m_userStrings[key] = value;
      return true;
    }
    /// <summary>The string kept under the key, or null.</summary>
    public string GetUserString(string key) => m_userStrings != null && key != null && m_userStrings.TryGetValue(key, out string value) ? value : null;
    /// <summary>Gives the copy this geometry's user dictionary and strings; each Duplicate passes its copy through here.</summary>
    internal T CopyUserData<T>(T copy) where T : GeometryBase
    {
      if (copy == null) return null;
      copy.m_userDictionary = m_userDictionary?.Clone();
      copy.m_userStrings = m_userStrings == null ? null : new System.Collections.Generic.Dictionary<string, string>(m_userStrings);
      return copy;
    }

    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    protected virtual void Dispose(bool disposing) { }
  }
}
