// Stand-in for WPF's WindowsFormsIntegration (WPF does not run under Mono): the WinForms host of WPF
// content, as a plain WinForms control so that the parts' panels load; it shows nothing.
namespace System.Windows.Forms.Integration
{
  public class ElementHost : Control
  {
    public UIElement Child { get; set; }
  }
}
