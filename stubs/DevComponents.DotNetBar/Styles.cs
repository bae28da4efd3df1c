// Stand-in for DevComponents DotNetBar (a commercial WinForms control suite, not served): the
// style objects of its controls. Plain: they keep the values set, and nothing is drawn with them.
using System.Drawing;

namespace DevComponents.DotNetBar
{
  /// <summary>The style of a control's background or title.</summary>
  public class ElementStyle
  {
    public string Class { get; set; }
    public eCornerType CornerType { get; set; }
    public int CornerDiameter { get; set; }
    public Color BackColor2 { get; set; }
    public int BackColorGradientAngle { get; set; }
    public eColorSchemePart BackColorSchemePart { get; set; }
    public eColorSchemePart BackColor2SchemePart { get; set; }
    public eColorSchemePart BorderColorSchemePart { get; set; }
    public int BorderGradientAngle { get; set; }
    public eStyleBorderType BorderTop { get; set; }
    public eStyleBorderType BorderBottom { get; set; }
    public eStyleBorderType BorderLeft { get; set; }
    public eStyleBorderType BorderRight { get; set; }
    public int BorderTopWidth { get; set; }
    public int BorderBottomWidth { get; set; }
    public int BorderLeftWidth { get; set; }
    public int BorderRightWidth { get; set; }
    public eColorSchemePart TextColorSchemePart { get; set; }
    public eStyleTextAlignment TextAlignment { get; set; }
    public eStyleTextAlignment TextLineAlignment { get; set; }
  }

  /// <summary>A colour given as a part of the colour scheme.</summary>
  public class ColorEx
  {
    public eColorSchemePart ColorSchemePart { get; set; }
    public Color Color { get; set; }
  }

  /// <summary>The style of a PanelEx.</summary>
  public class ItemStyle
  {
    public StringAlignment Alignment { get; set; }
    public ColorEx BackColor1 { get; } = new ColorEx();
    public ColorEx BackColor2 { get; } = new ColorEx();
    public ColorEx BorderColor { get; } = new ColorEx();
    public ColorEx ForeColor { get; } = new ColorEx();
    public eBorderType Border { get; set; }
    public int GradientAngle { get; set; }
  }
}
