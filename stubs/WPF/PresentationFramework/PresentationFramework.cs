// Stand-in for WPF's PresentationFramework (WPF does not run under Mono): only the types the parts'
// types derive from, implement or hold and the members their code calls; nothing is laid out, bound or shown.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace System.Windows
{
  public class FrameworkElement : UIElement
  {
    public static readonly RoutedEvent LoadedEvent = EventManager.RegisterRoutedEvent("Loaded", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(FrameworkElement));

    private ResourceDictionary _resources;

    /// <summary>The element's own data context (no binding reads it here).</summary>
    public object DataContext { get; set; }
    public double Width { get; set; } = double.NaN;
    public double Height { get; set; } = double.NaN;
    public double MinWidth { get; set; }
    public double MinHeight { get; set; }
    public Thickness Margin { get; set; }
    public ResourceDictionary Resources => _resources ?? (_resources = new ResourceDictionary());

    /// <summary>Raised when the element's host puts it on screen (an ElementHost, when its window is created).</summary>
    public event RoutedEventHandler Loaded { add => AddHandler(LoadedEvent, value); remove => RemoveHandler(LoadedEvent, value); }
  }

  public struct Thickness
  {
    public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    public double Left { get; }
    public double Top { get; }
    public double Right { get; }
    public double Bottom { get; }
  }

  [Flags] public enum FrameworkPropertyMetadataOptions { None = 0, BindsTwoWayByDefault = 256 }

  /// <summary>The options tell bindings and layout, which are not done here: they are not kept.</summary>
  public class FrameworkPropertyMetadata : UIPropertyMetadata
  {
    public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags, PropertyChangedCallback propertyChangedCallback, CoerceValueCallback coerceValueCallback)
      : base(defaultValue, propertyChangedCallback, coerceValueCallback) { }
  }

  public class ResourceDictionary
  {
    private readonly Dictionary<object, object> _values = new Dictionary<object, object>();
    private Collection<ResourceDictionary> _merged;

    public object this[object key] { set => _values[key] = value; }
    public Collection<ResourceDictionary> MergedDictionaries => _merged ?? (_merged = new Collection<ResourceDictionary>());
  }

  public enum WindowStartupLocation { Manual, CenterScreen, CenterOwner }

  /// <summary>A window that is never shown: a dialog ends at once without a result.</summary>
  public class Window : Controls.ContentControl
  {
    public Media.ImageSource Icon { get; set; }
    public WindowStartupLocation WindowStartupLocation { get; set; }
    public bool Activate() => false;
    public bool? ShowDialog() => null;
  }
  public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }
  public enum MessageBoxImage { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }
  public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

  public sealed class MessageBox
  {
    // Not shown: answers with its first button.
    public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon) =>
      button <= MessageBoxButton.OKCancel ? MessageBoxResult.OK : MessageBoxResult.Yes;
  }

  /// <summary>The logical tree as the stand-in keeps it: panels' children and controls' content.</summary>
  public static class LogicalTreeHelper
  {
    public static IEnumerable GetChildren(DependencyObject current)
    {
      if (current is Controls.Panel panel) return panel.Children.Cast<object>().ToList();
      if (current is Controls.ContentControl control && control.Content != null) return new[] { control.Content };
      return new object[0];
    }
  }
}

namespace System.Windows.Controls
{
  public class Control : FrameworkElement
  {
    public Media.Brush Foreground { get; set; }
  }

  public class ContentControl : Control
  {
    private object _content;

    public object Content
    {
      get => _content;
      set
      {
        var old = _content;
        if (Same(old, value)) return;
        _content = value;
        OnContentChanged(old, value);
      }
    }

    protected virtual void OnContentChanged(object oldContent, object newContent) { }

    /// <summary>Equality as WPF has it: elements are the same by reference (Mono's DependencyObject.Equals throws).</summary>
    internal static bool Same(object a, object b) => a is DependencyObject || b is DependencyObject ? a == b : Equals(a, b);
  }

  public class UserControl : ContentControl { }
  public class HeaderedContentControl : ContentControl { }
  public class GroupBox : HeaderedContentControl { }
  public class Label : ContentControl { }
  public class ScrollViewer : ContentControl { }
  public class Button : Primitives.ButtonBase { }
  public class CheckBox : Primitives.ToggleButton { }

  public class TextBox : Primitives.TextBoxBase
  {
    public string Text { get; set; } = "";
  }

  public class ItemsControl : Control
  {
    public ItemCollection Items { get; } = new ItemCollection();
  }

  public sealed class ItemCollection : Data.CollectionView
  {
    public int Add(object newItem) { List.Add(newItem); return List.Count - 1; }
    public void Clear() => List.Clear();
    public object this[int index] => List[index];
  }

  public enum Orientation { Horizontal, Vertical }

  public class SelectionChangedEventArgs : RoutedEventArgs
  {
    public SelectionChangedEventArgs(RoutedEvent id, IList removedItems, IList addedItems) : base(id, null) { AddedItems = addedItems; }
    public IList AddedItems { get; }
  }

  public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

  public class ComboBox : Primitives.Selector { }
  public class TabControl : Primitives.Selector { }

  public class TextBlock : FrameworkElement
  {
    public string Text { get; set; } = "";
  }

  public class Image : FrameworkElement
  {
    public Media.ImageSource Source { get; set; }
  }

  public class UIElementCollection : IEnumerable
  {
    private readonly List<UIElement> _items = new List<UIElement>();

    public int Add(UIElement element) { _items.Add(element); return _items.Count - 1; }
    public void Remove(UIElement element) { int i = _items.FindIndex(e => e == element); if (i >= 0) _items.RemoveAt(i); }
    public void Clear() => _items.Clear();
    public IEnumerator GetEnumerator() => _items.GetEnumerator();
  }

  public class Panel : FrameworkElement
  {
    public UIElementCollection Children { get; } = new UIElementCollection();
  }

  public class StackPanel : Panel
  {
    public Orientation Orientation { get; set; } = Orientation.Vertical;
  }
  public class DockPanel : Panel { }
  public class Grid : Panel { }
}

namespace System.Windows.Controls.Primitives
{
  public class ButtonBase : ContentControl
  {
    /// <summary>Clicks never come here: the event is never raised.</summary>
    public event RoutedEventHandler Click;
  }

  public class ToggleButton : ButtonBase
  {
    public bool? IsChecked { get; set; } = false;
  }

  public class TextBoxBase : Control { }

  public class Selector : ItemsControl
  {
    public int SelectedIndex { get; set; } = -1;
    public object SelectedItem { get => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null; set => SelectedIndex = Items.IndexOf(value); }

    /// <summary>Nothing is selected by the user here: the event is never raised.</summary>
    public event SelectionChangedEventHandler SelectionChanged;
  }

  public class UniformGrid : Panel { }
}

namespace System.Windows.Data
{
  /// <summary>The items as a plain list; no view sorts, filters or groups them here.</summary>
  public class CollectionView : IEnumerable
  {
    internal readonly List<object> List = new List<object>();

    public virtual int Count => List.Count;
    public virtual int IndexOf(object item) => List.FindIndex(i => Controls.ContentControl.Same(i, item));
    public IEnumerator GetEnumerator() => List.GetEnumerator();
  }

  public interface IValueConverter
  {
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
  }
}
