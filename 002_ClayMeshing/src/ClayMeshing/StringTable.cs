/*
 * Loads a byte table once, from an embedded resource whose name is Base64-decoded from a constant,
 * through ResourceDecoder. GetString reads a length-prefixed UTF-16 string starting at a given
 * byte offset in that table.
 */
using System;
using System.IO;
using System.Text;

namespace ClayMeshing
{
	internal class StringTable
	{
		internal static readonly byte[] Data;

		static StringTable()
		{
			bool flag = StringTable.Data == null;
			if (flag)
			{
				string text = "Q2xheUtlcm5lbCQ=";
				byte[] bytes = Convert.FromBase64String(text);
				text = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
				Stream manifestResourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(text);
				StringTable.Data = ResourceDecoder.ReadResource(97L, manifestResourceStream);
			}
		}

		internal static string GetString(int index)
		{
			int length;
			// The prefix is one byte (0–127) when its high bit is clear, two bytes (14 bits) for
			// 10xxxxxx, and four bytes (30 bits) for 11xxxxxx. Bytes 0x81 0x02 give 258, and
			// because the length counts bytes, that is 129 characters.
			bool singleByte = (StringTable.Data[index] & 128) == 0;
			if (singleByte)
			{
				length = (int)StringTable.Data[index];
				index++;
			}
			else
			{
				bool twoBytes = (StringTable.Data[index] & 64) == 0;
				if (twoBytes)
				{
					length = (int)StringTable.Data[index];
					length &= -129;
					length <<= 8;
					length |= (int)StringTable.Data[index + 1];
					index += 2;
				}
				else
				{
					length = (int)StringTable.Data[index];
					length &= -193;
					length <<= 24;
					length |= (int)StringTable.Data[index + 1] << 16;
					length |= (int)StringTable.Data[index + 2] << 8;
					length |= (int)StringTable.Data[index + 3];
					index += 4;
				}
			}
			bool empty = length < 1;
			string result;
			if (empty)
			{
				result = string.Empty;
			}
			else
			{
				string s = Encoding.Unicode.GetString(StringTable.Data, index, length);
				// Interning makes repeated lookups of the same text return one shared instance.
				result = string.Intern(s);
			}
			return result;
		}
	}
}
