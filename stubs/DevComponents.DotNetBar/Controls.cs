// Stand-in for DevComponents DotNetBar (a commercial WinForms control suite, not served): its
// controls as the nearest plain WinForms controls, with the members the project's designer code
// sets. Their styles are kept and not drawn; a button's Checked is kept, as the code reads it back.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
  public class ButtonX : Button
  {
    public eButtonColor ColorTable { get; set; }
    public eDotNetBarStyle Style { get; set; }
    public bool Checked { get; set; }
    public bool FocusCuesEnabled { get; set; }
    public string Tooltip { get; set; }
    public eImagePosition ImagePosition { get; set; }
    public Size ImageFixedSize { get; set; }
  }

  public class LabelX : Label
  {
    public ElementStyle BackgroundStyle { get; } = new ElementStyle();
    public StringAlignment TextAlignment { get; set; }
    public StringAlignment TextLineAlignment { get; set; }
    public bool WordWrap { get; set; }
  }

  public class PanelEx : Panel
  {
    public ItemStyle Style { get; } = new ItemStyle();
    public eDotNetBarStyle ColorSchemeStyle { get; set; }
    public Color CanvasColor { get; set; }
    public Color DisabledBackColor { get; set; }
  }

  /// <summary>A bar of items with a title.</summary>
  public class RibbonBar : ContainerControl
  {
    public SubItemsCollection Items { get; } = new SubItemsCollection();
    public ElementStyle BackgroundStyle { get; } = new ElementStyle();
    public ElementStyle BackgroundMouseOverStyle { get; } = new ElementStyle();
    public ElementStyle TitleStyle { get; } = new ElementStyle();
    public ElementStyle TitleStyleMouseOver { get; } = new ElementStyle();
    public eDotNetBarStyle Style { get; set; }
    public string LicenseKey { get; set; }
    public bool DragDropSupport { get; set; }
    public bool ContainerControlProcessDialogKey { get; set; }
    public bool AutoOverflowEnabled { get; set; }
    public bool AutoSizeItems { get; set; }
  }

  public class RibbonPanel : Panel
  {
    public ElementStyle Style { get; } = new ElementStyle();
    public ElementStyle StyleMouseDown { get; } = new ElementStyle();
    public ElementStyle StyleMouseOver { get; } = new ElementStyle();
    public eDotNetBarStyle ColorSchemeStyle { get; set; }
  }
}
