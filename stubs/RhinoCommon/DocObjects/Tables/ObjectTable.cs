// Stand-in for RhinoCommon (Rhino's SDK, not served): the document's object table, with selection,
// hiding and replacement done for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
  public sealed class ObjectTable : IEnumerable<RhinoObject>
  {
    private readonly RhinoDoc m_doc;
    private readonly List<RhinoObject> m_objects = new List<RhinoObject>();
    private readonly List<RhinoObject> m_deleted = new List<RhinoObject>();

    internal ObjectTable(RhinoDoc doc) { m_doc = doc; }

    public int Count => m_objects.Count;

    private Guid Add(RhinoObject obj, ObjectAttributes attributes, HistoryRecord history = null)
    {
      obj.m_history = history;
      obj.Id = obj.Id == Guid.Empty ? Guid.NewGuid() : obj.Id;
      obj.Document = m_doc;
      if (attributes != null) obj.Attributes = attributes.Duplicate();
      m_objects.Add(obj);
      obj.Added(m_doc);
      m_doc.RecordUndo(() => { m_objects.Remove(obj); obj.Document = null; }, () => { obj.Document = m_doc; m_objects.Add(obj); });
      m_doc.OnAddObject(obj);
      return obj.Id;
    }

    public Guid Add(GeometryBase geometry) => Add(geometry, null);
    public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
    {
      switch (geometry)
      {
        case Mesh m: return AddMesh(m, attributes);
        case Curve c: return AddCurve(c, attributes);
        case Brep b: return AddBrep(b, attributes);
        case Point p: return Add(new PointObject(p), attributes);
        case null: return Guid.Empty;
        default: return Add(new RhinoObject(geometry), attributes);
      }
    }
    public Guid AddMesh(Mesh mesh) => AddMesh(mesh, null);
    public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => mesh == null ? Guid.Empty : Add(new MeshObject(mesh), attributes);
    public Guid AddCurve(Curve curve) => AddCurve(curve, null);
    public Guid AddCurve(Curve curve, ObjectAttributes attributes) => curve == null ? Guid.Empty : Add(new CurveObject(curve), attributes);
    public Guid AddBrep(Brep brep) => AddBrep(brep, null);
    public Guid AddBrep(Brep brep, ObjectAttributes attributes) => brep == null ? Guid.Empty : Add(new BrepObject(brep), attributes);
    public Guid AddPoint(Point3d point) => AddPoint(point, null);
    public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new PointObject(new Point(point)), attributes);
    /// <summary>Adds a point that carries the history record of the command that made it.</summary>
    public Guid AddPoint(Point3d point, ObjectAttributes attributes, HistoryRecord history, bool reference) => Add(new PointObject(new Point(point)), attributes, history);
    public Guid AddPoint(Point3f point) => AddPoint((Point3d)point);
    public Guid AddLine(Point3d from, Point3d to) => AddCurve(new LineCurve(from, to));
    /// <summary>Adds a plug-in's own object (a custom object) to the document.</summary>
    public void AddRhinoObject(Custom.CustomMeshObject obj) => Add(obj, null);
    public void AddRhinoObject(Custom.CustomMeshObject obj, Mesh mesh) { obj.m_geometry = mesh; Add(obj, null); }
    public void AddRhinoObject(Custom.CustomMeshObject obj, ObjectAttributes attributes, HistoryRecord history, bool reference) => Add(obj, attributes, history);
    public void AddRhinoObject(Custom.CustomBrepObject obj) => Add(obj, null);

    public RhinoObject Find(Guid objectId) => m_objects.FirstOrDefault(o => o.Id == objectId);
    /// <summary>
    /// Hidden objects are listed here too, while Rhino's overload uses default enumerator settings,
    /// which leave hidden objects out.
    /// </summary>
    public IEnumerable<RhinoObject> GetObjectList(ObjectType typeFilter) => m_objects.Where(o => (o.ObjectType & typeFilter) != 0).ToList();
    public IEnumerable<RhinoObject> GetObjectList(Type typeFilter) => m_objects.Where(typeFilter.IsInstanceOfType).ToList();
    public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) =>
      (settings.DeletedObjects ? m_objects.Concat(m_deleted) : m_objects).Where(settings.Accepts).ToList();
    public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) => m_objects.Where(o => o.IsSelected(false) > 0).ToList();

    public bool Delete(Guid id, bool quiet) => Delete(Find(id), quiet);
    public bool Delete(ObjRef objref, bool quiet) => Delete(objref?.ObjectId ?? Guid.Empty, quiet);
    /// <summary>Deletes the object; with ignoreModes, a locked or hidden one too (otherwise those are kept).</summary>
    public bool Delete(ObjRef objref, bool quiet, bool ignoreModes)
    {
      var obj = Find(objref?.ObjectId ?? Guid.Empty);
      return obj != null && (ignoreModes || (!obj.m_locked && !obj.m_hidden)) && Delete(obj, quiet);
    }
    public bool Delete(RhinoObject obj, bool quiet)
    {
      if (obj == null || !m_objects.Remove(obj)) return false;
      obj.m_selected = false;
      m_deleted.Add(obj);
      obj.Deleted(m_doc);
      m_doc.RecordUndo(() => { m_deleted.Remove(obj); m_objects.Add(obj); }, () => { m_objects.Remove(obj); m_deleted.Add(obj); });
      m_doc.OnDeleteObject(obj);
      return true;
    }
    public int Delete(IEnumerable<Guid> ids, bool quiet) => ids.Count(id => Delete(id, quiet));
    /// <summary>
    /// Unlike Rhino, which raises RhinoDoc.UndeleteRhinoObject, nothing is recorded for undo and no
    /// event is raised here.
    /// </summary>
    public bool Undelete(RhinoObject obj)
    {
      if (obj == null || !m_deleted.Remove(obj)) return false;
      m_objects.Add(obj);
      return true;
    }

    public bool Replace(Guid id, GeometryBase geometry)
    {
      var obj = Find(id);
      if (obj == null || geometry == null) return false;
      var old = obj.m_geometry;
      obj.m_geometry = geometry;
      m_doc.RecordUndo(() => obj.m_geometry = old, () => obj.m_geometry = geometry);
      // The same object is passed as both old and new because only its geometry is swapped, while
      // Rhino puts a new object in place and reports both.
      m_doc.OnReplaceObject(id, obj, obj);
      return true;
    }
    public bool Replace(Guid id, Mesh mesh) => Replace(id, (GeometryBase)mesh);
    public bool Replace(Guid id, Curve curve) => Replace(id, (GeometryBase)curve);
    public bool Replace(Guid id, Brep brep) => Replace(id, (GeometryBase)brep);
    public bool Replace(ObjRef objref, GeometryBase geometry) => Replace(objref.ObjectId, geometry);
    public bool Replace(ObjRef objref, Mesh mesh) => Replace(objref.ObjectId, mesh);
    public bool Replace(ObjRef objref, Curve curve) => Replace(objref.ObjectId, curve);
    public bool Replace(ObjRef objref, Brep brep) => Replace(objref.ObjectId, brep);
    /// <summary>Puts a plug-in's own object in place of the one with the same id.</summary>
    public bool Replace(ObjRef objref, RhinoObject newObject) => Replace(objref.ObjectId, newObject);
    public bool Replace(Guid id, RhinoObject newObject)
    {
      int index = m_objects.FindIndex(o => o.Id == id);
      if (index < 0 || newObject == null) return false;
      var old = m_objects[index];
      newObject.Id = id;
      newObject.Document = m_doc;
      newObject.Attributes = old.Attributes;
      m_objects[index] = newObject;
      m_doc.RecordUndo(() => m_objects[m_objects.IndexOf(newObject)] = old, () => m_objects[m_objects.IndexOf(old)] = newObject);
      m_doc.OnReplaceObject(id, old, newObject);
      return true;
    }

    public bool ModifyAttributes(Guid id, ObjectAttributes newAttributes, bool quiet)
    {
      var obj = Find(id);
      if (obj == null || newAttributes == null) return false;
      // Nothing is recorded for undo and no event is raised here, while Rhino raises
      // RhinoDoc.ModifyObjectAttributes.
      obj.Attributes = newAttributes.Duplicate();
      return true;
    }
    public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet) => obj != null && ModifyAttributes(obj.Id, newAttributes, quiet);
    public bool ModifyAttributes(ObjRef objref, ObjectAttributes newAttributes, bool quiet) => ModifyAttributes(objref.ObjectId, newAttributes, quiet);

    public bool Hide(Guid id, bool ignoreLayerMode) => SetHidden(Find(id), true);
    public bool Hide(ObjRef objref, bool ignoreLayerMode) => objref != null && Hide(objref.ObjectId, ignoreLayerMode);
    public bool Hide(RhinoObject obj, bool ignoreLayerMode) => SetHidden(obj, true);
    public bool Show(Guid id, bool ignoreLayerMode) => SetHidden(Find(id), false);
    public bool Show(ObjRef objref, bool ignoreLayerMode) => objref != null && Show(objref.ObjectId, ignoreLayerMode);
    public bool Show(RhinoObject obj, bool ignoreLayerMode) => SetHidden(obj, false);
    private static bool SetHidden(RhinoObject obj, bool hidden)
    {
      if (obj == null) return false;
      obj.m_hidden = hidden;
      if (hidden) obj.m_selected = false;
      return true;
    }
    public bool Lock(Guid id, bool ignoreLayerMode) { var o = Find(id); if (o == null) return false; o.m_locked = true; o.m_selected = false; return true; }
    public bool Unlock(Guid id, bool ignoreLayerMode) { var o = Find(id); if (o == null) return false; o.m_locked = false; return true; }

    public bool Select(Guid id) => Select(id, true);
    public bool Select(Guid id, bool select) => Find(id)?.Select(select) > 0;
    public bool Select(ObjRef objref) => Select(objref.ObjectId, true);
    public bool Select(ObjRef objref, bool select) => Select(objref.ObjectId, select);
    public int Select(IEnumerable<Guid> ids) => ids.Count(id => Select(id, true));
    public int UnselectAll() => UnselectAll(false);
    public int UnselectAll(bool ignorePersistentSelections)
    {
      int count = 0;
      foreach (var o in m_objects) if (o.IsSelected(true) != 0) { o.m_selected = false; o.UnselectAllSubObjects(); count++; }
      if (count > 0) m_doc.OnDeselectAll(count);
      return count;
    }

    public IEnumerator<RhinoObject> GetEnumerator() => m_objects.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Rhino.DocObjects
{
  /// <summary>Which objects an object-table listing takes: by state and type.</summary>
  public class ObjectEnumeratorSettings
  {
    public bool LockedObjects { get; set; } = true;
    public bool HiddenObjects { get; set; }
    public bool ActiveObjects { get; set; } = true;
    public bool DeletedObjects { get; set; }
    public bool IdefObjects { get; set; }
    public bool IncludeLights { get; set; }
    public bool IncludeGrips { get; set; }
    public bool IncludePhantoms { get; set; }
    public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;

    internal bool Accepts(RhinoObject obj)
    {
      if ((obj.ObjectType & ObjectTypeFilter) == 0) return false;
      if (obj.m_hidden) return HiddenObjects;
      if (obj.m_locked) return LockedObjects;
      return true;
    }
  }
}
