namespace Gumballs
{
  using System;
  using System.Collections.Generic;

  using Clay4Rhino.App;

  using Rhino.UI;

  /// <summary>
  ///     Caches the localized names of the values of enum types.
  /// </summary>
  internal static class LocalizedEnumCache
  {
    /// <summary>
    /// The localized pairs already computed, per enum type.
    /// </summary>
    private static Dictionary<Type, List<LocalizeStringPair>> cache = new Dictionary<Type, List<LocalizeStringPair>>();

    /// <summary>
    /// Gets the pairs of the value names and their localized text for an enum type.
    /// </summary>
    /// <param name="enumType">the enum type to localize</param>
    /// <returns>the localized pairs of the enum values</returns>
    internal static List<LocalizeStringPair> GetLocalizedPairs(Type enumType)
    {
      // Each enum type is localized once. Later calls return the same list instance, so callers
      // share it.
      if (!cache.ContainsKey(enumType))
      {
        Array values = Enum.GetValues(enumType);
        EnumToStringConverter converter = new EnumToStringConverter();
        List<LocalizeStringPair> pairs = new List<LocalizeStringPair>();

        foreach (object value in values)
        {
          // Convert reads only the value, so no target type, parameter or culture is given.
          string localized = (string)converter.Convert(value, null, null, null);
          // The key is the member name. The text is the localized string with a fixed table string
          // removed, where the table gives one.
          string removed = StringTable.GetString(6464);
          pairs.Add(new LocalizeStringPair(value.ToString(), removed.Length == 0 ? localized : localized.Replace(removed, string.Empty)));
        }

        cache.Add(enumType, pairs);
      }

      return cache[enumType];
    }
  }
}
