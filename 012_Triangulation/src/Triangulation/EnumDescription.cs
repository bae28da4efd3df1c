/*
 * Returns the text of the DescriptionAttribute on an enum value's field, or the value's own name
 * when the field has no such attribute.
 */
using System;
using System.ComponentModel;
namespace Triangulation
{
	public class EnumDescription
	{
		public static string GetEnumDescription(Enum value)
		{
			DescriptionAttribute[] descriptions = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
			string result;
			if (descriptions.Length != 0)
			{
				result = descriptions[0].Description;
			}
			else
			{
				result = value.ToString();
			}
			return result;
		}
	}
}
