using System;
using System.ComponentModel;
namespace Triangulation
{
	public class EnumDescription
	{
		/// <summary>
		/// Returns the first DescriptionAttribute text of the enum member, or the member name when
		/// it has none.
		/// </summary>
		public static string GetEnumDescription(Enum value)
		{
			DescriptionAttribute[] array = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
			bool flag = array.Length != 0;
			string result;
			if (flag)
			{
				result = array[0].Description;
			}
			else
			{
				result = value.ToString();
			}
			return result;
		}
	}
}
