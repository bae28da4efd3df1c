using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RhinoEmboss.UI.Controls
{
  /// <summary>
  /// The emboss panel the host registers. It hosts one emboss user control at a time, the first of
  /// its controls; the emboss commands reach it through GetCurrentControl.
  /// </summary>
  [Guid("4A255343-6C32-48CD-98FC-740CE14AAAC5")]
  public class RhinoEmbossControl : UserControl
  {
    private static RhinoEmbossControl current;

    public RhinoEmbossControl()
    {
      // The host creates the panel control when the panel first opens; the newest one is current.
      current = this;
      Dock = DockStyle.Fill;
      Resize += OnPanelResize;
    }

    /// <summary>The panel id, the class id under which the host registers the panel.</summary>
    public static Guid Id => typeof(RhinoEmbossControl).GUID;

    /// <summary>The panel control now open, or null before the panel has been opened.</summary>
    public static RhinoEmbossControl GetCurrentControl()
    {
      return current == null || current.IsDisposed ? null : current;
    }

    private void OnPanelResize(object sender, EventArgs e)
    {
      if (Controls.Count > 0 && Controls[0] is RhinoEmbossUserControl userControl)
        userControl.OnResize();
    }

    protected override void Dispose(bool disposing)
    {
      if (current == this)
        current = null;
      base.Dispose(disposing);
    }
  }
}
