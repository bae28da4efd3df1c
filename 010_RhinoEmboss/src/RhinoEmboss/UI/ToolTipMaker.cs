using System.Windows.Forms;

namespace RhinoEmboss.UI
{
  /// <summary>
  /// ToolTip controller
  /// </summary>
  public static class ToolTipMaker
  {
    /// <summary>
    /// Get <see cref="System.Windows.Forms.ToolTip"/> with defauld values for RhinoEmboss Plugin use
    /// </summary>
    /// <returns></returns>
    public static System.Windows.Forms.ToolTip GetToolTip()
    {
      // 300 ms before the first tip, 500 ms between tips, and tips show even when the form is
      // inactive.
      return new System.Windows.Forms.ToolTip()
      {
        InitialDelay = 300,
        ReshowDelay = 500,
        ShowAlways = true
      };
    }
  }
}
