// Stand-in for WPF's PresentationCore (WPF does not run under Mono): only the types the parts' types
// derive from or hold and the members their code calls; nothing is drawn and no element takes focus.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace System.Windows
{
  public enum Visibility { Visible, Hidden, Collapsed }
  public enum RoutingStrategy { Tunnel, Bubble, Direct }

  public sealed class RoutedEvent
  {
    internal RoutedEvent(string name) { Name = name; }
    public string Name { get; }
  }

  public class RoutedEventArgs : EventArgs
  {
    public RoutedEventArgs(RoutedEvent routedEvent, object source) { RoutedEvent = routedEvent; Source = source; }
    public RoutedEvent RoutedEvent { get; }
    public bool Handled { get; set; }
    public object Source { get; }
  }

  public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

  public class UIPropertyMetadata : PropertyMetadata
  {
    public UIPropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback, CoerceValueCallback coerceValueCallback)
      : base(defaultValue, propertyChangedCallback, coerceValueCallback) { }
  }

  public static class EventManager
  {
    public static RoutedEvent RegisterRoutedEvent(string name, RoutingStrategy routingStrategy, Type handlerType, Type ownerType)
      => new RoutedEvent(name);

    /// <summary>Class handlers answer input and focus, which never come here: nothing is kept.</summary>
    public static void RegisterClassHandler(Type classType, RoutedEvent routedEvent, Delegate handler) { }
  }

  public class UIElement : Media.Visual
  {
    public static readonly RoutedEvent GotFocusEvent = EventManager.RegisterRoutedEvent("GotFocus", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UIElement));

    private readonly Dictionary<RoutedEvent, Delegate> _handlers = new Dictionary<RoutedEvent, Delegate>();

    public void AddHandler(RoutedEvent routedEvent, Delegate handler)
    {
      _handlers.TryGetValue(routedEvent, out Delegate handlers);
      _handlers[routedEvent] = Delegate.Combine(handlers, handler);
    }

    public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
    {
      if (_handlers.TryGetValue(routedEvent, out Delegate handlers))
        _handlers[routedEvent] = Delegate.Remove(handlers, handler);
    }

    /// <summary>Calls this element's handlers of the event; with no tree laid out, the event travels no further.</summary>
    public void RaiseEvent(RoutedEventArgs e)
    {
      if (!_handlers.TryGetValue(e.RoutedEvent, out Delegate handlers) || handlers == null) return;
      try { handlers.DynamicInvoke(this, e); }
      catch (TargetInvocationException x) { ExceptionDispatchInfo.Capture(x.InnerException).Throw(); }
    }

    /// <summary>Keys reach no element here: these events are never raised.</summary>
    public event Input.KeyEventHandler KeyDown;
    public event Input.KeyEventHandler PreviewKeyDown;
  }
}

namespace System.Windows.Media
{
  public abstract class Visual : DependencyObject { }
  public abstract class ImageSource { }
  public abstract class Brush { }

  public struct Color
  {
    public byte A { get; set; }
    public byte R { get; set; }
    public byte G { get; set; }
    public byte B { get; set; }
  }

  public sealed class ColorConverter
  {
    /// <summary>Reads "#RRGGBB" or "#AARRGGBB" into a boxed Color.</summary>
    public static object ConvertFromString(string value)
    {
      var argb = Convert.ToUInt32(value.TrimStart('#'), 16) | (value.Length == 7 ? 0xff000000 : 0);
      return new Color { A = (byte)(argb >> 24), R = (byte)(argb >> 16), G = (byte)(argb >> 8), B = (byte)argb };
    }
  }

  public sealed class SolidColorBrush : Brush
  {
    public SolidColorBrush(Color color) { Color = color; }
    public Color Color { get; }
  }
}

namespace System.Windows.Media.Imaging
{
  public enum BitmapCacheOption { Default, OnDemand = 0, OnLoad, None }

  public abstract class BitmapSource : ImageSource { }

  public class BitmapSizeOptions
  {
    public static BitmapSizeOptions FromEmptyOptions() => new BitmapSizeOptions();
  }

  /// <summary>An image set up from a stream or an address; it is never decoded, as nothing is drawn.</summary>
  public class BitmapImage : BitmapSource
  {
    public BitmapImage() { }
    public BitmapImage(Uri uriSource) { UriSource = uriSource; }
    public Uri UriSource { get; set; }
    public Stream StreamSource { get; set; }
    public BitmapCacheOption CacheOption { get; set; }
    public void BeginInit() { }
    public void EndInit() { }
  }
}

namespace System.Windows.Interop
{
  public static class Imaging
  {
    /// <summary>An image of the icon; it is never decoded, as nothing is drawn.</summary>
    public static Media.Imaging.BitmapSource CreateBitmapSourceFromHIcon(IntPtr icon, Int32Rect sourceRect, Media.Imaging.BitmapSizeOptions sizeOptions) =>
      new Media.Imaging.BitmapImage();
  }
}

namespace System.Windows.Input
{
  public class MouseWheelEventArgs : EventArgs { }
  public class KeyEventArgs : EventArgs { }
  public delegate void KeyEventHandler(object sender, KeyEventArgs e);
  public class KeyboardFocusChangedEventArgs : EventArgs { }
  public class TextCompositionEventArgs : EventArgs { }
}
