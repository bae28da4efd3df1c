// Stand-in for DevComponents DotNetBar (a commercial WinForms control suite, not served): the
// enumerations of its styles and layouts that the project's designer code sets.
namespace DevComponents.DotNetBar
{
  public enum eCornerType { Square, Rounded }
  public enum eOrientation { Vertical }
  public enum eDotNetBarStyle { Office2007, Office2010, StyleManagerControlled }
  public enum eStyleBorderType { Solid }
  public enum eBorderType { SingleLine }
  public enum eStyleTextAlignment { Near, Center }
  public enum eButtonColor { Flat, BlueWithBackground, OrangeWithBackground }
  public enum eButtonStyle { ImageAndText }
  public enum eImagePosition { Top, Bottom }
  public enum eSliderLabelPosition { Top }
  public enum eColorSchemePart { BarBackground2, BarCaptionInactiveText, PanelBackground, PanelBackground2, PanelBorder, PanelText }
}
