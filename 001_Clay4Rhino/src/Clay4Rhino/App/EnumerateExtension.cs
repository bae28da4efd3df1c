/*
 * Turns an enum's values into their DescriptionAttribute texts for display from XAML, either as
 * the whole list in Enum.GetValues order or as the text for a single value.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Markup;

namespace Clay4Rhino.App
{
    /// <summary>
    /// enum转多语言字符串的类
    /// </summary>
    public sealed class EnumerateExtension : MarkupExtension
    {
        public EnumerateExtension(Type type)
        {
            Type = type;
        }

        public Type Type;

        /// <summary>
        /// Description的字符串
        /// </summary>
        /// <param name="type">枚举类型</param>
        /// <param name="enumItem">需要对应的枚举值</param>
        public static string[] GetDescriptions(Type type, object enumItem = null)
        {
            // Each value's description is read from the enum field of the same name, and a value
            // without one leaves null in its slot.
            Array arrayEnumItem = Enum.GetValues(type);
            string[] list = new string[arrayEnumItem.Length];

            IEnumerator enumerator = arrayEnumItem.GetEnumerator();
            int i = 0;
            while (enumerator.MoveNext())
            {
                var descriptionAttributes = (DescriptionAttribute[])
                                                enumerator.Current.GetType().GetField(enumerator.Current.ToString())
                                                          .GetCustomAttributes(
                                                              typeof(DescriptionAttribute), false);
                if (descriptionAttributes.Length > 0)
                {
                    list[i] = descriptionAttributes[0].Description;
                    if (enumItem != null)
                    {
                        // Values are compared as int. The first described match returns a one-item
                        // array, and if nothing matches the full list comes back. For example,
                        // values A and B described "x" and "y" give ["x","y"], or ["y"] when B is
                        // passed.
                        if ((int)enumItem == (int)enumerator.Current)
                        {
                            return new[] { list[i] };
                        }
                    }
                }
                i++;
            }
            return list;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetDescriptions(Type);
        }
    }
}
