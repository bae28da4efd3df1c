// Stand-in for DevComponents DotNetBar (a commercial WinForms control suite, not served): the
// controls of its Controls namespace as the nearest plain WinForms controls, with the members the
// project's code sets. A switch button's value is its check state.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar.Controls
{
  public class GroupPanel : Panel
  {
    public ElementStyle Style { get; } = new ElementStyle();
    public ElementStyle StyleMouseDown { get; } = new ElementStyle();
    public ElementStyle StyleMouseOver { get; } = new ElementStyle();
    public eDotNetBarStyle ColorSchemeStyle { get; set; }
    public Color CanvasColor { get; set; }
    public Color DisabledBackColor { get; set; }
  }

  public class Slider : TrackBar
  {
    /// <summary>Like DotNetBar's slider, it may sit on a transparent background.</summary>
    public Slider() { SetStyle(ControlStyles.SupportsTransparentBackColor, true); }

    public ElementStyle BackgroundStyle { get; } = new ElementStyle();
    public eSliderLabelPosition LabelPosition { get; set; }
    public int LabelWidth { get; set; }
    public eDotNetBarStyle Style { get; set; }
  }

  public class ProgressBarX : ProgressBar
  {
    public ElementStyle BackgroundStyle { get; } = new ElementStyle();
    public bool TextVisible { get; set; }
  }

  public class ListViewEx : ListView
  {
    public ElementStyle Border { get; } = new ElementStyle();
    public Color DisabledBackColor { get; set; }
  }

  public class SwitchButton : CheckBox
  {
    public ElementStyle BackgroundStyle { get; } = new ElementStyle();
    public eDotNetBarStyle Style { get; set; }

    public bool Value
    {
      get { return Checked; }
      set { Checked = value; }
    }

    /// <summary>Raised when the value changes.</summary>
    public event EventHandler ValueChanged;

    protected override void OnCheckedChanged(EventArgs e)
    {
      base.OnCheckedChanged(e);
      ValueChanged?.Invoke(this, e);
    }
  }
}
