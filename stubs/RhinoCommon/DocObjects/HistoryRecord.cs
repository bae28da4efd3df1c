// Stand-in for RhinoCommon (Rhino's SDK, not served): construction history. A command records the
// values it was run with on the objects it adds; a replay reads them back. The host replays history
// when an input object changes, which does not happen here.
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public class HistoryRecord : IDisposable
  {
    internal readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    /// <summary>A record for the command with its history format version.</summary>
    public HistoryRecord(Commands.Command command, int version) { Command = command; Version = version; }
    internal Commands.Command Command { get; }
    internal int Version { get; }

    private bool Set(int id, object value) { m_values[id] = value; return true; }
    public bool SetInt(int id, int value) => Set(id, value);
    public bool SetDouble(int id, double value) => Set(id, value);
    public bool SetBool(int id, bool value) => Set(id, value);
    public bool SetGuid(int id, Guid value) => Set(id, value);
    public bool SetPoint3d(int id, Point3d value) => Set(id, value);
    public bool SetVector3d(int id, Vector3d value) => Set(id, value);
    public bool SetObjRef(int id, ObjRef value) => value != null && Set(id, value);
    public void Dispose() { }
  }

  /// <summary>The record of a history replay, with the objects that the replay updates.</summary>
  public class ReplayHistoryData : IDisposable
  {
    private readonly HistoryRecord m_record;

    internal ReplayHistoryData(HistoryRecord record, RhinoDoc doc, IEnumerable<RhinoObject> results)
    {
      m_record = record;
      Document = doc;
      var list = new List<ReplayHistoryResult>();
      foreach (var obj in results) list.Add(new ReplayHistoryResult(doc, obj));
      Results = list.ToArray();
    }

    public RhinoDoc Document { get; }
    public int HistoryVersion => m_record.Version;
    public ReplayHistoryResult[] Results { get; }

    private bool TryGet<T>(int id, out T value)
    {
      bool ok = m_record.m_values.TryGetValue(id, out var o) && o is T;
      value = ok ? (T)o : default(T);
      return ok;
    }
    public bool TryGetInt(int id, out int value) => TryGet(id, out value);
    public bool TryGetDouble(int id, out double value) => TryGet(id, out value);
    public bool TryGetBool(int id, out bool value) => TryGet(id, out value);
    public bool TryGetGuid(int id, out Guid value) => TryGet(id, out value);
    public bool TryGetPoint3d(int id, out Point3d value) => TryGet(id, out value);
    public bool TryGetVector3d(int id, out Vector3d value) => TryGet(id, out value);
    /// <summary>The input object recorded under the id, as it is now.</summary>
    public ObjRef GetRhinoObjRef(int id) => TryGet(id, out ObjRef value) ? new ObjRef(Document, value.ObjectId) : null;
    public void Dispose() { }
  }

  /// <summary>An object that a history replay updates in place.</summary>
  public class ReplayHistoryResult
  {
    private readonly RhinoDoc m_doc;
    private readonly RhinoObject m_object;
    internal ReplayHistoryResult(RhinoDoc doc, RhinoObject existingObject) { m_doc = doc; m_object = existingObject; }
    public bool UpdateToPoint(Point3d point, ObjectAttributes attributes)
    {
      if (m_object == null || !m_doc.Objects.Replace(m_object.Id, new Point(point))) return false;
      if (attributes != null) m_doc.Objects.ModifyAttributes(m_object.Id, attributes, true);
      return true;
    }
  }
}
