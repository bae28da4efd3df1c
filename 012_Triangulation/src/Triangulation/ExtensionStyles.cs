/*
 * Picks a foreground colour for Windows Forms controls from a registry scheme setting and Rhino's
 * active skin. The scheme is read once into the shared Scheme field and reused while it is not
 * blank. White is chosen only for the "RhinoStyle" scheme combined with a skin whose name contains
 * "dark"; otherwise it is near-black 22,22,22.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using Rhino.Runtime;

namespace Triangulation
{
	public static partial class ExtensionStyles
	{
		public static string Scheme;

		public static string LoadOnCu(string key)
		{
			RegistryKey registryKey = null;
			try
			{
				registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\", false);
			}
			catch (ArgumentNullException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			catch (System.Security.SecurityException)
			{
			}
			// A failure to open the key leaves the empty string as the result, and so does a
			// missing value.
			string result = string.Empty;
			if (registryKey != null)
			{
				result = registryKey.GetValue(key, string.Empty).ToString();
			}
			return result;
		}
		public static void SetStyleColor(this Control ctrl)
		{
			if (string.IsNullOrWhiteSpace(ExtensionStyles.Scheme))
			{
				ExtensionStyles.Scheme = ExtensionStyles.LoadOnCu("RhinoCE_scheme");
			}

			bool darkSkin = false;
			if (Skin.ActiveSkin != null) 
			{
				darkSkin = Skin.ActiveSkin.ToString().ToLower().Contains("dark");
			}
			
			if (Scheme == "RhinoStyle" & darkSkin)
			{
				SetStyleColor(ctrl, Color.White);
			}
			else
			{
				SetStyleColor(ctrl, Color.FromArgb(22, 22, 22));
			}
		}
	}
}
