// Stand-in for RhinoCommon (Rhino's SDK, not served): objects of the document and references to them.
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Rhino.DocObjects
{
  public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1, MaterialFromParent = 3 }

  public class ObjectAttributes
  {
    public string Name { get; set; }
    public int LayerIndex { get; set; }
    public bool Visible { get; set; } = true;
    public System.Drawing.Color ObjectColor { get; set; }
    public ObjectMaterialSource MaterialSource { get; set; }
    public int MaterialIndex { get; set; } = -1;
    public int WireDensity { get; set; } = 1;
    public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();

    /// <summary>The colour the object draws with: its layer's (objects here take their colour from their layer).</summary>
    public System.Drawing.Color DrawColor(RhinoDoc document) =>
      document != null && LayerIndex >= 0 && LayerIndex < document.Layers.Count ? document.Layers[LayerIndex].Color : ObjectColor;

    /// <summary>Only the host draws with display modes: nothing to keep here.</summary>
    public bool SetDisplayModeOverride(Display.DisplayModeDescription mode) => mode != null;
  }

  public class RhinoObject
  {
    internal GeometryBase m_geometry;
    internal bool m_selected, m_hidden, m_locked;
    internal HistoryRecord m_history;
    private readonly List<ComponentIndex> m_selectedSubObjects = new List<ComponentIndex>();

    protected RhinoObject() { }
    internal RhinoObject(GeometryBase geometry) { m_geometry = geometry; }

    public Guid Id { get; internal set; }
    public RhinoDoc Document { get; internal set; }
    public RhinoDoc Doc => Document;
    public ObjectAttributes Attributes { get; set; } = new ObjectAttributes();
    public GeometryBase Geometry => m_geometry;
    public virtual ObjectType ObjectType => m_geometry?.ObjectType ?? ObjectType.None;
    public string Name => Attributes.Name;
    public bool IsHidden => m_hidden;
    public bool IsLocked => m_locked;
    public bool Visible => !m_hidden;

    /// <summary>0 unselected, 2 selected; with checkSubObjects, 3 when only parts of it are selected.</summary>
    public virtual int IsSelected(bool checkSubObjects) => m_selected ? 2 : checkSubObjects && m_selectedSubObjects.Count > 0 ? 3 : 0;
    public int Select(bool on) => Select(on, true);
    public int Select(bool on, bool syncHighlight)
    {
      if (m_hidden && on) return 0;
      bool changed = m_selected != on;
      m_selected = on;
      if (changed) Document?.OnSelectObjects(on, this);
      if (!on) m_selectedSubObjects.Clear();
      return 1;
    }
    /// <summary>Selects or unselects; a hidden or locked object is selected only when told to ignore that.</summary>
    public int Select(bool on, bool syncHighlight, bool persistentSelect, bool ignoreGripsState, bool ignoreLayerLocking, bool ignoreLayerVisibility)
    {
      if (on && m_locked && !ignoreLayerLocking) return 0;
      if (on && m_hidden && ignoreLayerVisibility) m_hidden = false;
      return Select(on, syncHighlight);
    }
    public bool IsSelectable() => !m_hidden && !m_locked;
    public bool CommitChanges() => Document != null;
    public void SetGeometry(GeometryBase geometry) { m_geometry = geometry; }
    public GeometryBase DuplicateGeometry() => m_geometry?.Duplicate();
    /// <summary>A mesh object is its own mesh; meshing other geometry is a Rhino algorithm that no package serves: none.</summary>
    public int CreateMeshes(MeshType meshType, MeshingParameters parameters, bool ignoreCustomParameters) => m_geometry is Mesh ? 1 : 0;

    /// <summary>Only the host shows highlighting.</summary>
    public bool Highlight(bool enable) => true;

    /// <summary>Selects or unselects one part of the object: 0 when the part is left unselected, 1 selected, 2 selected persistently.</summary>
    public int SelectSubObject(ComponentIndex componentIndex, bool select, bool syncHighlight) => SelectSubObject(componentIndex, select, syncHighlight, false);
    public int SelectSubObject(ComponentIndex componentIndex, bool select, bool syncHighlight, bool persistentSelect)
    {
      if (componentIndex.ComponentIndexType == ComponentIndexType.InvalidType || (select && m_hidden)) return 0;
      m_selectedSubObjects.Remove(componentIndex);
      if (!select) return 0;
      m_selectedSubObjects.Add(componentIndex);
      return persistentSelect ? 2 : 1;
    }
    public bool IsSubObjectSelected(ComponentIndex componentIndex) => m_selectedSubObjects.Contains(componentIndex);
    /// <summary>The selected parts in the order they were selected, or null when none is.</summary>
    public ComponentIndex[] GetSelectedSubObjects() => m_selectedSubObjects.Count == 0 ? null : m_selectedSubObjects.ToArray();
    public int UnselectAllSubObjects()
    {
      int count = m_selectedSubObjects.Count;
      m_selectedSubObjects.Clear();
      return count;
    }

    public virtual string ShortDescription(bool plural) => plural ? "objects" : "object";

    protected virtual void OnAddToDocument(RhinoDoc doc) { }
    protected virtual void OnDeleteFromDocument(RhinoDoc doc) { }
    protected virtual void OnDuplicate(RhinoObject source) { }
    /// <summary>Called after the host has transformed the object's geometry.</summary>
    protected virtual void OnTransform(Transform transform) { }
    /// <summary>Called after the host has morphed the object's geometry.</summary>
    protected virtual void OnSpaceMorph(SpaceMorph morph) { }
    /// <summary>The host draws the object; nothing is drawn here.</summary>
    protected virtual void OnDraw(Display.DrawEventArgs e) { }
    /// <summary>The object itself when its geometry is hit by the pick.</summary>
    protected virtual IEnumerable<ObjRef> OnPick(PickContext context)
    {
      bool hit;
      switch (m_geometry)
      {
        case Mesh mesh:
          hit = context.PickFrustumTest(mesh, context.PickMode == PickMode.Shaded ? PickContext.MeshPickStyle.ShadedModePicking : PickContext.MeshPickStyle.WireframePicking,
            out _, out _, out _, out _, out _);
          break;
        case null: hit = false; break;
        default: hit = context.PickFrustumTest(m_geometry.GetBoundingBox(false), out _); break;
      }
      return hit ? new[] { new ObjRef(this) } : new ObjRef[0];
    }
    protected virtual void OnPicked(PickContext context, IEnumerable<ObjRef> pickedItems) { }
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
    public Brep DuplicateBrepGeometry() => BrepGeometry?.DuplicateBrep();
  }

  public class PointObject : RhinoObject
  {
    internal PointObject(Point point) : base(point) { }
  }

  /// <summary>A block instance: its definition's objects placed by a transform. The document here holds none.</summary>
  public class InstanceObject : RhinoObject
  {
    private InstanceObject() { }
    public InstanceDefinition InstanceDefinition { get; private set; }
    public Transform InstanceXform { get; private set; } = Transform.Identity;
  }

  /// <summary>A block definition: the objects a block instance shows.</summary>
  public class InstanceDefinition
  {
    private readonly List<RhinoObject> m_objects = new List<RhinoObject>();
    private InstanceDefinition() { }
    public string Name { get; private set; }
    public RhinoObject Object(int index) => m_objects[index];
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
    /// <summary>A reference to the object as picked with the context.</summary>
    public ObjRef(RhinoObject rhinoObject, PickContext pickContext) : this(rhinoObject) { }
    internal ObjRef(RhinoObject rhinoObject, Point3d pickPoint, double curveParameter) : this(rhinoObject)
    {
      SelectionPoint = pickPoint;
      m_curveParameter = curveParameter;
    }

    public Guid ObjectId => m_id;
    public Point3d SelectionPoint { get; } = Point3d.Unset;
    /// <summary>The part of the object that the reference is to; InvalidType when it is the whole object.</summary>
    public ComponentIndex GeometryComponentIndex { get; private set; } = new ComponentIndex(ComponentIndexType.InvalidType, -1);
    public void SetSelectionComponent(ComponentIndex componentIndex) => GeometryComponentIndex = componentIndex;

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
