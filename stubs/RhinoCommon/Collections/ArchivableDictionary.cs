// Stand-in for RhinoCommon (Rhino's SDK, not served): the user dictionary that geometry carries,
// a string-keyed store of typed values that is copied with the geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Collections
{
  public class ArchivableDictionary
  {
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public ArchivableDictionary() { }
    /// <summary>
    /// This is internal here, while Rhino's dictionary has a public Clone and also implements
    /// IDictionary. Byte arrays are copied and other values are shared.
    /// </summary>
    internal ArchivableDictionary Clone()
    {
      var copy = new ArchivableDictionary();
      foreach (var kv in m_values) copy.m_values[kv.Key] = kv.Value is byte[] b ? b.Clone() : kv.Value;
      return copy;
    }

    public object this[string key] => m_values[key];
    public bool ContainsKey(string key) => m_values.ContainsKey(key);
    public bool TryGetValue(string key, out object value) => m_values.TryGetValue(key, out value);

    private bool SetValue(string key, object value)
    {
      if (key == null) return false;
      m_values[key] = value;
      return true;
    }
    public bool Set(string key, bool val) => SetValue(key, val);
    public bool Set(string key, int val) => SetValue(key, val);
    public bool Set(string key, float val) => SetValue(key, val);
    public bool Set(string key, double val) => SetValue(key, val);
    public bool Set(string key, string val) => SetValue(key, val);
    public bool Set(string key, Guid val) => SetValue(key, val);
    public bool Set(string key, Point3d val) => SetValue(key, val);
    public bool Set(string key, Vector3d val) => SetValue(key, val);
    /// <summary>Byte sequences are kept as arrays.</summary>
    public bool Set(string key, IEnumerable<byte> val) => val != null && SetValue(key, val.ToArray());
    /// <summary>Float sequences are kept as arrays.</summary>
    public bool Set(string key, IEnumerable<float> val) => val != null && SetValue(key, val.ToArray());
    public bool Set(string key, System.Drawing.Color val) => SetValue(key, val);
    public bool Set(string key, Interval val) => SetValue(key, val);
    public bool Set(string key, Plane val) => SetValue(key, val);
    /// <summary>Geometry is kept as a copy, as Rhino archives it.</summary>
    public bool Set(string key, GeometryBase val) => val != null && SetValue(key, val.Duplicate());

    private bool TryGet<T>(string key, out T value)
    {
      bool ok = m_values.TryGetValue(key, out object o) && o is T;
      value = ok ? (T)o : default(T);
      return ok;
    }
    public bool TryGetBool(string key, out bool value) => TryGet(key, out value);
    public bool TryGetInteger(string key, out int value) => TryGet(key, out value);
    public bool TryGetFloat(string key, out float value) => TryGet(key, out value);
    public bool TryGetDouble(string key, out double value) => TryGet(key, out value);
    public bool TryGetString(string key, out string value) => TryGet(key, out value);
    public bool TryGetGuid(string key, out Guid value) => TryGet(key, out value);
    public bool TryGetPoint3d(string key, out Point3d value) => TryGet(key, out value);
    public bool TryGetBytes(string key, out byte[] value) => TryGet(key, out value);

    private T Get<T>(string key) => TryGet(key, out T value) ? value : throw new KeyNotFoundException(key);
    public int GetInteger(string key) => Get<int>(key);
    public int GetInteger(string key, int defaultValue) => TryGet(key, out int value) ? value : defaultValue;
    public float GetFloat(string key) => Get<float>(key);
    public Point3d GetPoint3d(string key) => Get<Point3d>(key);
  }
}
