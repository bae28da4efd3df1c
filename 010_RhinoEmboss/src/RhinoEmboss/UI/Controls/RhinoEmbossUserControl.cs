using System.Windows.Forms;

namespace RhinoEmboss.UI.Controls
{
  /// <summary>
  /// Base of the user controls the emboss panel hosts: a topic bar above a framed area whose items
  /// panel holds the control's own parts.
  /// </summary>
  public class RhinoEmbossUserControl : UserControl
  {
    protected DevComponents.DotNetBar.PanelEx panelTopic;
    protected DevComponents.DotNetBar.PanelEx panelControl;
    protected Panel panelItems;

    public RhinoEmbossUserControl()
    {
      panelTopic = new DevComponents.DotNetBar.PanelEx();
      panelControl = new DevComponents.DotNetBar.PanelEx();
      panelItems = new Panel();
      panelTopic.Dock = DockStyle.Top;
      panelTopic.Height = 19;
      panelControl.Padding = new Padding(5);
      panelControl.Dock = DockStyle.Fill;
      panelItems.Dock = DockStyle.Fill;
      panelControl.Controls.Add(panelItems);
      Controls.Add(panelControl);
      Controls.Add(panelTopic);
      Dock = DockStyle.Fill;
    }

    /// <summary>Shows the control's title in the topic bar.</summary>
    public void SetTopic(string topic)
    {
      panelTopic.Text = topic;
    }

    /// <summary>
    /// Takes the control out of the panel and disposes it. With add true another control is about
    /// to take its place.
    /// </summary>
    public virtual void KillControl(bool add)
    {
      if (Parent != null)
        Parent.Controls.Remove(this);
      Dispose();
    }

    /// <summary>Fits the control's parts to a new panel size.</summary>
    public virtual void OnResize()
    {
    }
  }
}
