// Stand-in for WPF's PresentationFramework (WPF does not run under Mono): Application.LoadComponent, which
// builds a XAML class's element tree from the compiled XAML (BAML) that the build embeds in the part's
// "<assembly>.g.resources", and hands each named element and event to the class's generated Connect.
// Property values are not applied (nothing is laid out, bound or drawn), except an object element given
// to a property of the element (such as a view model set as DataContext).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.Windows
{
  public class Application
  {
    /// <summary>Loads "/Assembly;component/path.xaml" into the component, the root of its tree.</summary>
    public static void LoadComponent(object component, Uri resourceLocator)
    {
      var path = resourceLocator.OriginalString.TrimStart('/');
      if (!path.Contains(";component/")) throw new IOException($"Cannot locate resource '{path}'.");
      var assemblyName = path.Substring(0, path.IndexOf(';'));
      var key = Path.ChangeExtension(path.Substring(path.IndexOf(";component/", StringComparison.Ordinal) + 11), ".baml").ToLowerInvariant();
      var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName) ?? Assembly.Load(assemblyName);
      using (var baml = new ResourceManager(assemblyName + ".g", assembly).GetStream(key))
        new BamlLoader(baml).Load(component);
    }
  }

  internal sealed class BamlLoader
  {
    /// <summary>The WPF element types the parts' XAML names, under their fixed BAML numbers.</summary>
    private static readonly Dictionary<short, Type> KnownTypes = new Dictionary<short, Type>
    {
      { -55, typeof(Button) }, { -74, typeof(CheckBox) }, { -92, typeof(ComboBox) }, { -163, typeof(DockPanel) },
      { -254, typeof(Grid) }, { -264, typeof(GroupBox) }, { -281, typeof(Image) }, { -346, typeof(Label) },
      { -550, typeof(ScrollViewer) }, { -601, typeof(StackPanel) }, { -623, typeof(TabControl) }, { -638, typeof(TextBlock) },
      { -639, typeof(TextBox) }, { -703, typeof(UniformGrid) },
    };

    /// <summary>Sizes of the fixed-size records by record type; the others carry their size.</summary>
    private static readonly Dictionary<byte, int> FixedSizes = new Dictionary<byte, int>
    {
      { 1, 6 }, { 2, 0 }, { 3, 3 }, { 4, 0 }, { 7, 2 }, { 8, 0 }, { 9, 2 }, { 10, 0 }, { 11, 2 }, { 12, 0 }, { 13, 2 },
      { 14, 0 }, { 26, 0 }, { 33, 4 }, { 34, 4 }, { 35, 6 }, { 37, 4 }, { 39, 9 }, { 40, 9 }, { 41, 0 }, { 42, 0 },
      { 43, 0 }, { 44, 2 }, { 45, 4 }, { 46, 2 }, { 47, 3 }, { 48, 3 }, { 49, 0 }, { 50, 2 }, { 53, 8 }, { 54, 4 },
      { 55, 3 }, { 56, 4 },
    };

    // Records that open and close a nested part: elements, property elements, collections, keys, constructor
    // arguments and static resources.
    private static readonly byte[] Starts = { 3, 7, 9, 11, 13, 40, 42, 47, 48 };
    private static readonly byte[] Ends = { 4, 8, 10, 12, 14, 41, 43, 49 };

    private sealed class PropertySlot
    {
      public object Owner;
      public PropertyInfo Property;
    }

    private readonly BinaryReader _reader;
    private readonly Dictionary<short, string> _assemblies = new Dictionary<short, string>();
    private readonly Dictionary<short, Type> _types = new Dictionary<short, Type>();
    private readonly Dictionary<short, string> _attributes = new Dictionary<short, string>();
    private readonly Stack<object> _open = new Stack<object>();
    private int _skipped;

    public BamlLoader(Stream baml)
    {
      _reader = new BinaryReader(baml, Encoding.UTF8);
    }

    public void Load(object root)
    {
      var stream = _reader.BaseStream;
      stream.Position = 4 + _reader.ReadInt32() + 12; // the "MSBAML" signature and three format versions
      while (stream.Position < stream.Length)
      {
        var record = _reader.ReadByte();
        var start = stream.Position;
        var end = start + (FixedSizes.TryGetValue(record, out int size) ? size : ReadSize());
        if (_skipped > 0)
          _skipped += Starts.Contains(record) ? 1 : Ends.Contains(record) ? -1 : 0;
        else
          Read(record, root);
        stream.Position = end;
      }
    }

    private int ReadSize()
    {
      int value = 0, shift = 0;
      byte b;
      do { b = _reader.ReadByte(); value |= (b & 0x7f) << shift; shift += 7; } while ((b & 0x80) != 0);
      return value;
    }

    private void Read(byte record, object root)
    {
      switch (record)
      {
        case 28: // assembly
          _assemblies[_reader.ReadInt16()] = _reader.ReadString();
          break;
        case 29: // type of an assembly
          var typeId = _reader.ReadInt16();
          var assembly = _assemblies[(short)(_reader.ReadInt16() & 0x0fff)];
          var name = new AssemblyName(assembly).Name;
          var typeName = _reader.ReadString();
          _types[typeId] = (AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(assembly)).GetType(typeName);
          break;
        case 31: // attribute of a type
          var attributeId = _reader.ReadInt16();
          _reader.ReadBytes(3);
          _attributes[attributeId] = _reader.ReadString();
          break;
        case 3: // element start
          StartElement(_reader.ReadInt16(), root);
          break;
        case 4: // element end
        case 8: // property element end
          _open.Pop();
          break;
        case 7: // property element start
          var owner = _open.Peek();
          var property = _attributes.TryGetValue(_reader.ReadInt16(), out string propertyName) ? owner.GetType().GetProperty(propertyName) : null;
          if (property?.CanWrite == true)
            _open.Push(new PropertySlot { Owner = owner, Property = property });
          else
            _skipped = 1;
          break;
        case 45: // connection id of the element just started: its name or events
          ((IComponentConnector)root).Connect(_reader.ReadInt32(), _open.Peek());
          break;
        default:
          if (Starts.Contains(record)) _skipped = 1;
          break;
      }
    }

    private void StartElement(short typeId, object root)
    {
      if (_open.Count == 0)
      {
        _open.Push(root);
        return;
      }
      var parent = _open.Peek();
      var type = KnownTypes.TryGetValue(typeId, out Type known) ? known : _types.TryGetValue(typeId, out Type own) ? own : null;
      if (parent is PropertySlot && (type == null || typeof(MarkupExtension).IsAssignableFrom(type)))
      {
        // A markup extension (a binding, a resource) given to a property is not evaluated here.
        _skipped = 1;
        return;
      }
      if (type == null)
        throw new NotSupportedException($"The WPF stand-in has no element type {typeId} of this XAML.");
      var element = Activator.CreateInstance(type, true);
      if (parent is PropertySlot slot)
        slot.Property.SetValue(slot.Owner, element);
      else if (parent is Panel panel)
        panel.Children.Add((UIElement)element);
      else if (parent is ContentControl control)
        control.Content = element;
      else
        throw new NotSupportedException($"The WPF stand-in puts no content in a {parent.GetType()}.");
      _open.Push(element);
    }
  }
}
