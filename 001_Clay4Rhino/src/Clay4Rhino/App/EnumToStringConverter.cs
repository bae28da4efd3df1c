/*
 * Turns enum values into localized display text for WPF bindings and back again, using each
 * member's Description attribute as the resource key. Convert looks that key up in the resource
 * manager. ConvertBack matches a string against either the raw descriptions or their localized
 * text.
 */
namespace Clay4Rhino.App
{
  using System;
  using System.Collections;
  using System.ComponentModel;
  using System.Globalization;
  using System.Reflection;
  using System.Windows.Data;

  using global::Gumballs;

  using LocalizationGlobal.Localization;

  /// <summary>
  /// Converter for translating enums to strings
  /// </summary>
  public sealed class EnumToStringConverter : IValueConverter
  {

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A null binding value gives null rather than a lookup.
      if (value == null)
      {
        return null;
      }

      string strValue = value.ToString();
      Type type = value.GetType();

      if (type.IsEnum)
      {
        // The member's field is found by its name, and its first Description attribute supplies
        // the resource key.
        DescriptionAttribute[] attributes =
          (DescriptionAttribute[])type.GetField(strValue).GetCustomAttributes(typeof(DescriptionAttribute), false);

        return Localize.ResourceManager.GetString(attributes[0].Description);
      }

      // Values that are not enums use their ToString text directly as the resource key.
      return Localize.ResourceManager.GetString(value.ToString());
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string strValue = (string)value;
      // For a string target, the incoming text is itself treated as a resource key and localized.
      if (targetType == typeof(string))
      {
        return Localize.ResourceManager.GetString(value.ToString());
      }

      // The raw string is first compared with each member's description. Failing that, it is
      // compared with the localized text of each member's description key.
      if (targetType.GetTypeInfo().IsEnum)
      {
        IEnumerator enumValues = Enum.GetValues(targetType).GetEnumerator();

        while (enumValues.MoveNext())
        {
          if (((DescriptionAttribute[])enumValues.Current.GetType().GetField(enumValues.Current.ToString())
                 .GetCustomAttributes(typeof(DescriptionAttribute), false))[0].Description == strValue)
          {
            return enumValues.Current;
          }
        }
      }

      foreach (object val in Enum.GetValues(targetType))
      {
        if (strValue == Localize.ResourceManager.GetString(((DescriptionAttribute[])targetType.GetField(val.ToString())
              .GetCustomAttributes(typeof(DescriptionAttribute), false))[0].Description))
        {
          return val;
        }
      }

      // Reached when neither pass matches any member of the target enum.
      throw new ArgumentException(null, StringTable.GetString(17435));
    }
  }
}
