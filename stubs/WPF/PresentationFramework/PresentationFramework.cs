// Stand-in for WPF's PresentationFramework (WPF does not run under Mono): only the types the parts'
// types derive from, implement or hold, so that they load; nothing is shown.
using System.Globalization;

namespace System.Windows
{
  public class FrameworkElement : UIElement { }
  public class ResourceDictionary { }
  public class Window : Controls.ContentControl { }
  public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }
  public enum MessageBoxImage { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }
  public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

  public sealed class MessageBox
  {
    // Not shown: answers with its first button.
    public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon) =>
      button <= MessageBoxButton.OKCancel ? MessageBoxResult.OK : MessageBoxResult.Yes;
  }
}

namespace System.Windows.Controls
{
  public class Control : FrameworkElement { }
  public class ContentControl : Control { }
  public class UserControl : ContentControl { }
  public class Button : ContentControl { }
  public class CheckBox : ContentControl { }
  public class TextBox : Control { }
  public class ComboBox : Control { }
  public class TabControl : Control { }
  public class TextBlock : FrameworkElement { }
  public class Image : FrameworkElement { }
  public class Panel : FrameworkElement { }
  public class StackPanel : Panel { }
  public class DockPanel : Panel { }
}

namespace System.Windows.Data
{
  public interface IValueConverter
  {
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
  }
}
