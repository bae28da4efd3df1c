// Stand-in for DevComponents DotNetBar (a commercial WinForms control suite, not served): the items
// that ribbon bars hold (buttons and containers of items), as components, with the members the
// project's designer code sets.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

namespace DevComponents.DotNetBar
{
  public class BaseItem : Component
  {
    public SubItemsCollection SubItems { get; } = new SubItemsCollection();
    public string Name { get; set; }
    public string Text { get; set; }
    public object Tag { get; set; }
    public string Tooltip { get; set; }
  }

  public class SubItemsCollection : Collection<BaseItem>
  {
    public void AddRange(BaseItem[] items)
    {
      foreach (var item in items)
        Add(item);
    }
  }

  public class ButtonItem : BaseItem
  {
    public Image Image { get; set; }
    public eButtonStyle ButtonStyle { get; set; }
    public eImagePosition ImagePosition { get; set; }
    public int SubItemsExpandWidth { get; set; }
  }

  public class ItemContainer : BaseItem
  {
    public ElementStyle BackgroundStyle { get; } = new ElementStyle();
    public ElementStyle TitleStyle { get; } = new ElementStyle();
    public eOrientation LayoutOrientation { get; set; }
  }
}
