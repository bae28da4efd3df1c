namespace Utils
{
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>Colours shared by the emboss dialogs.</summary>
  internal static class ExtensionStyles
  {
    /// <summary>Gives a group, panel or slider the dialog's colours.</summary>
    internal static void SetStyleColor(Control control)
    {
      if (control == null)
        return;
      control.BackColor = SystemColors.Control;
      control.ForeColor = Color.FromArgb(37, 66, 100);
    }
  }
}
