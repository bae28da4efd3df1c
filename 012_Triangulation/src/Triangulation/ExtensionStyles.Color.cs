using System.Drawing;
using System.Windows.Forms;

namespace Triangulation
{
	public static partial class ExtensionStyles
	{
		/// <summary>
		/// Gives the control and every control inside it the scheme's text color.
		/// </summary>
		public static void SetStyleColor(Control ctrl, Color color)
		{
			ctrl.ForeColor = color;
			foreach (Control child in ctrl.Controls)
			{
				SetStyleColor(child, color);
			}
		}
	}
}
