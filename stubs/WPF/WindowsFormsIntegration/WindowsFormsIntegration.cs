// Stand-in for WPF's WindowsFormsIntegration (WPF does not run under Mono): the WinForms host of WPF
// content, as a plain WinForms control that shows nothing; when its window is created, its content is
// loaded (Loaded raised on each element of its tree), as WPF does when the host puts it on screen.
using System.Linq;

namespace System.Windows.Forms.Integration
{
  public class ElementHost : Control
  {
    public UIElement Child { get; set; }

    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      Load(Child);
    }

    private static void Load(object element)
    {
      if (!(element is FrameworkElement framework)) return;
      framework.RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent, framework));
      foreach (var child in LogicalTreeHelper.GetChildren(framework).Cast<object>())
        Load(child);
    }
  }
}
