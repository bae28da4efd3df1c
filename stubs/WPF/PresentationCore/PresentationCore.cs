// Stand-in for WPF's PresentationCore (WPF does not run under Mono): only the types the parts' types
// derive from or hold, so that they load; nothing is drawn.
namespace System.Windows
{
  public enum Visibility { Visible, Hidden, Collapsed }
  public class UIElement : Media.Visual { }
}

namespace System.Windows.Media
{
  public abstract class Visual : DependencyObject { }
  public struct Color { }
  public abstract class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
  public abstract class BitmapSource : ImageSource { }
  public class BitmapImage : BitmapSource { }
}

namespace System.Windows.Input
{
  public class MouseWheelEventArgs : EventArgs { }
  public class KeyEventArgs : EventArgs { }
  public class KeyboardFocusChangedEventArgs : EventArgs { }
  public class TextCompositionEventArgs : EventArgs { }
}
