// Stand-in for the Grasshopper SDK (not served): the conversions between numbers, integers,
// booleans, text and goo that parameters and data access make.
using System;
using System.Globalization;

namespace Grasshopper.Kernel.Types
{
  internal static class GH_Convert
  {
    private static object Bare(object data) => data is IGH_Goo goo ? goo.ScriptVariable() : data;

    public static bool ToDouble(object data, out double value)
    {
      switch (Bare(data))
      {
        case double d: value = d; return true;
        case int i: value = i; return true;
        case float f: value = f; return true;
        case long l: value = l; return true;
        case bool b: value = b ? 1 : 0; return true;
        case string s: return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        default: value = 0; return false;
      }
    }

    /// <summary>Fractional numbers round to the nearest integer.</summary>
    public static bool ToInt32(object data, out int value)
    {
      value = 0;
      if (Bare(data) is string s && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return true;
      if (!ToDouble(data, out double d) || double.IsNaN(d) || d < int.MinValue || d > int.MaxValue) return false;
      value = (int)Math.Round(d, MidpointRounding.AwayFromZero);
      return true;
    }

    public static bool ToBoolean(object data, out bool value)
    {
      var bare = Bare(data);
      if (bare is bool b) { value = b; return true; }
      if (bare is string s)
      {
        s = s.Trim().ToLowerInvariant();
        if (s == "true" || s == "yes") { value = true; return true; }
        if (s == "false" || s == "no") { value = false; return true; }
      }
      bool ok = ToDouble(bare, out double d);
      value = ok && d != 0;
      return ok;
    }

    /// <summary>Casts a plain value to Q: itself, a number, integer, boolean or text, or goo of type Q.</summary>
    public static bool CastTo<Q>(object value, out Q target)
    {
      object result = null;
      var type = typeof(Q);
      if (value is Q same) result = same;
      else if (type == typeof(double) && ToDouble(value, out double d)) result = d;
      else if (type == typeof(int) && ToInt32(value, out int i)) result = i;
      else if (type == typeof(bool) && ToBoolean(value, out bool b)) result = b;
      else if (type == typeof(string) && value != null) result = Convert.ToString(value, CultureInfo.InvariantCulture);
      else if (typeof(IGH_Goo).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
      {
        var goo = (IGH_Goo)Activator.CreateInstance(type);
        if (goo.CastFrom(value)) result = goo;
      }
      target = result == null ? default(Q) : (Q)result;
      return result != null;
    }
  }
}
