// Stand-in for RhinoCommon (Rhino's SDK, not served): the document's events, raised where the stand-in
// does the action (new document, adding, deleting, replacing, selecting objects); custom undo events.
using System;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Rhino
{
  public sealed partial class RhinoDoc
  {
    public static event EventHandler<DocumentEventArgs> NewDocument;
    public static event EventHandler<DocumentOpenEventArgs> BeginOpenDocument;
    public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
    public static event EventHandler<DocumentSaveEventArgs> BeginSaveDocument;
    public static event EventHandler<DocumentSaveEventArgs> EndSaveDocument;
    public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
    public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
    public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;
    public static event EventHandler<RhinoObjectSelectionEventArgs> SelectObjects;
    public static event EventHandler<RhinoObjectSelectionEventArgs> DeselectObjects;
    public static event EventHandler<RhinoDeselectAllObjectsEventArgs> DeselectAllObjects;

    internal void OnAddObject(RhinoObject obj) => AddRhinoObject?.Invoke(this, new RhinoObjectEventArgs(obj));
    internal void OnDeleteObject(RhinoObject obj) => DeleteRhinoObject?.Invoke(this, new RhinoObjectEventArgs(obj));
    internal void OnReplaceObject(Guid id, RhinoObject oldObject, RhinoObject newObject) =>
      ReplaceRhinoObject?.Invoke(this, new RhinoReplaceObjectEventArgs(id, oldObject, newObject));

    internal void OnSelectObjects(bool selected, params RhinoObject[] objects)
    {
      if (objects.Length == 0) return;
      (selected ? SelectObjects : DeselectObjects)?.Invoke(this, new RhinoObjectSelectionEventArgs(selected, objects));
    }
    internal void OnDeselectAll(int count) => DeselectAllObjects?.Invoke(this, new RhinoDeselectAllObjectsEventArgs(count));

    /// <summary>Adds an undo step whose undo runs the handler (with the tag); false when the handler is null.</summary>
    public bool AddCustomUndoEvent(string description, EventHandler<CustomUndoEventArgs> handler) => AddCustomUndoEvent(description, handler, null);
    public bool AddCustomUndoEvent(string description, EventHandler<CustomUndoEventArgs> handler, object tag)
    {
      if (handler == null) return false;
      RecordUndo(() => handler(this, new CustomUndoEventArgs(false) { Document = this, Tag = tag, ActionDescription = description }),
                 () => handler(this, new CustomUndoEventArgs(true) { Document = this, Tag = tag, ActionDescription = description }));
      return true;
    }
  }

  public class DocumentEventArgs : EventArgs
  {
    internal DocumentEventArgs(RhinoDoc doc) { Document = doc; }
    public RhinoDoc Document { get; }
  }

  public class DocumentOpenEventArgs : DocumentEventArgs
  {
    internal DocumentOpenEventArgs(RhinoDoc doc, bool merge) : base(doc) { Merge = merge; }
    public bool Merge { get; }
  }

  public class DocumentSaveEventArgs : DocumentEventArgs
  {
    internal DocumentSaveEventArgs(RhinoDoc doc, bool exportSelected) : base(doc) { ExportSelected = exportSelected; }
    public bool ExportSelected { get; }
  }
}

namespace Rhino.DocObjects
{
  public class RhinoObjectEventArgs : EventArgs
  {
    internal RhinoObjectEventArgs(RhinoObject obj) { m_object = obj; }
    private readonly RhinoObject m_object;
    public Guid ObjectId => m_object.Id;
  }

  public class RhinoReplaceObjectEventArgs : EventArgs
  {
    internal RhinoReplaceObjectEventArgs(Guid id, RhinoObject oldObject, RhinoObject newObject) { ObjectId = id; OldRhinoObject = oldObject; NewRhinoObject = newObject; }
    public Guid ObjectId { get; }
    public RhinoObject OldRhinoObject { get; }
    public RhinoObject NewRhinoObject { get; }
  }

  public class RhinoObjectSelectionEventArgs : EventArgs
  {
    internal RhinoObjectSelectionEventArgs(bool selected, RhinoObject[] objects) { Selected = selected; RhinoObjects = objects; }
    /// <summary>True when the objects were selected, false when deselected.</summary>
    public bool Selected { get; }
    public RhinoObject[] RhinoObjects { get; }
  }

  public class RhinoDeselectAllObjectsEventArgs : EventArgs
  {
    internal RhinoDeselectAllObjectsEventArgs(int count) { ObjectCount = count; }
    public int ObjectCount { get; }
  }
}
