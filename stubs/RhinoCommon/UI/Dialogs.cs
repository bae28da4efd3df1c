// Stand-in for RhinoCommon (Rhino's SDK, not served): the host's dialogs. None is shown here: a
// message box answers with its default (first) button and a file dialog is cancelled.
using System.Windows.Forms;

namespace Rhino.UI
{
  public static class Dialogs
  {
    public static DialogResult ShowMessageBox(string message, string title) => DialogResult.OK;
    public static DialogResult ShowMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
      switch (buttons)
      {
        case MessageBoxButtons.AbortRetryIgnore: return DialogResult.Abort;
        case MessageBoxButtons.YesNo:
        case MessageBoxButtons.YesNoCancel: return DialogResult.Yes;
        case MessageBoxButtons.RetryCancel: return DialogResult.Retry;
        default: return DialogResult.OK;
      }
    }
  }

  /// <summary>The host's file-open dialog.</summary>
  public class OpenFileDialog
  {
    public string Title { get; set; }
    public string Filter { get; set; }
    public string FileName { get; set; }
    public bool MultiSelect { get; set; }
    /// <summary>No dialog is shown here: nothing is chosen.</summary>
    public DialogResult ShowDialog() => DialogResult.Cancel;
  }

  /// <summary>A pair of a command-line name in English and its local translation.</summary>
  public class LocalizeStringPair
  {
    public LocalizeStringPair(string english, string local) { English = english; Local = local; }
    public string English { get; }
    public string Local { get; }
  }
}
