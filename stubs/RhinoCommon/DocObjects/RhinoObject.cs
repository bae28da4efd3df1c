// Stand-in for RhinoCommon (Rhino's SDK, not served): objects of the document and references to them.
using System;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public class ObjectAttributes
  {
    public string Name { get; set; }
    public int LayerIndex { get; set; }
    public bool Visible { get; set; } = true;
    public System.Drawing.Color ObjectColor { get; set; }
    public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
  }

  public class RhinoObject
  {
    internal GeometryBase m_geometry;
    internal bool m_selected, m_hidden, m_locked;

    protected RhinoObject() { }
    internal RhinoObject(GeometryBase geometry) { m_geometry = geometry; }

    public Guid Id { get; internal set; }
    public RhinoDoc Document { get; internal set; }
    public ObjectAttributes Attributes { get; set; } = new ObjectAttributes();
    public GeometryBase Geometry => m_geometry;
    public virtual ObjectType ObjectType => m_geometry?.ObjectType ?? ObjectType.None;
    public string Name => Attributes.Name;
    public bool IsHidden => m_hidden;
    public bool IsLocked => m_locked;
    public bool IsDeleted => Document == null || Document.Objects.Find(Id) != this;
    public bool Visible => !m_hidden;

    public virtual int IsSelected(bool checkSubObjects) => m_selected ? 2 : 0;
    public int Select(bool on) => Select(on, true);
    public int Select(bool on, bool syncHighlight)
    {
      if (m_hidden && on) return 0;
      bool changed = m_selected != on;
      m_selected = on;
      if (changed) Document?.OnSelectObjects(on, this);
      return 1;
    }
    public bool IsSelectable() => !m_hidden && !m_locked;
    public bool CommitChanges() => Document != null;
    public void SetGeometry(GeometryBase geometry) { m_geometry = geometry; }
    public GeometryBase DuplicateGeometry() => m_geometry?.Duplicate();

    protected virtual void OnAddToDocument(RhinoDoc doc) { }
    protected virtual void OnDeleteFromDocument(RhinoDoc doc) { }
    protected virtual void OnDuplicate(RhinoObject source) { }
    internal void Added(RhinoDoc doc) => OnAddToDocument(doc);
    internal void Deleted(RhinoDoc doc) => OnDeleteFromDocument(doc);
  }

  public class MeshObject : RhinoObject
  {
    internal MeshObject(Mesh mesh) : base(mesh) { }
    public Mesh MeshGeometry => (Mesh)m_geometry;
  }

  public class CurveObject : RhinoObject
  {
    internal CurveObject(Curve curve) : base(curve) { }
    public Curve CurveGeometry => (Curve)m_geometry;
  }

  public class BrepObject : RhinoObject
  {
    internal BrepObject(Brep brep) : base(brep) { }
    public Brep BrepGeometry => (Brep)m_geometry;
  }

  public class PointObject : RhinoObject
  {
    internal PointObject(Point point) : base(point) { }
    public Point PointGeometry => (Point)m_geometry;
  }

  /// <summary>A reference to a document object, with where it was picked.</summary>
  public class ObjRef
  {
    private readonly RhinoObject m_object;
    private readonly Guid m_id;
    private readonly double m_curveParameter = RhinoMath.UnsetValue;

    public ObjRef(Guid id) : this(RhinoDoc.ActiveDoc, id) { }
    public ObjRef(RhinoDoc doc, Guid id)
    {
      m_id = id;
      m_object = doc?.Objects.Find(id);
    }
    public ObjRef(RhinoObject rhinoObject)
    {
      m_object = rhinoObject;
      m_id = rhinoObject?.Id ?? Guid.Empty;
    }
    internal ObjRef(RhinoObject rhinoObject, Point3d pickPoint, double curveParameter) : this(rhinoObject)
    {
      SelectionPoint = pickPoint;
      m_curveParameter = curveParameter;
    }

    public Guid ObjectId => m_id;
    public Point3d SelectionPoint { get; } = Point3d.Unset;

    public RhinoObject Object() => m_object ?? RhinoDoc.ActiveDoc?.Objects.Find(m_id);
    public GeometryBase Geometry() => Object()?.Geometry;
    public Curve Curve() => Geometry() as Curve;
    public Brep Brep() => Geometry() is Brep b ? b : (Geometry() as Surface)?.ToBrep();
    public Surface Surface() => Geometry() as Surface ?? (Geometry() is Brep b && b.Faces.Count == 1 ? b.Faces[0] : null);
    public Mesh Mesh() => Geometry() as Mesh;
    public Point Point() => Geometry() as Point;

    /// <summary>The curve and the parameter where it was picked (its start when it was not picked).</summary>
    public Curve CurveParameter(out double parameter)
    {
      var curve = Curve();
      parameter = m_curveParameter != RhinoMath.UnsetValue || curve == null ? m_curveParameter : curve.Domain.T0;
      return curve;
    }
  }
}
