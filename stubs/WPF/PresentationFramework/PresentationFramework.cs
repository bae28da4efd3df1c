// Stand-in for WPF's PresentationFramework (WPF does not run under Mono): only the types the parts'
// types derive from, implement or hold, so that they load; nothing is shown.
using System.Globalization;

namespace System.Windows
{
  public class FrameworkElement : UIElement { }
  public class ResourceDictionary { }
  public class Window : Controls.ContentControl { }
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
