// Stand-in for the Grasshopper SDK (not served): the bases of components and parameters: their
// names, menus and runtime messages. Menus and icons belong to the canvas the stand-in doesn't draw.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Grasshopper.Kernel
{
  public class GH_InstanceDescription
  {
    public GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
    {
      Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
    }
    public string Name { get; set; }
    public string NickName { get; set; }
    public string Description { get; set; }
    public string Category { get; set; }
    public string SubCategory { get; set; }
  }

  public abstract class GH_DocumentObject : GH_InstanceDescription
  {
    protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory) { }

    public abstract Guid ComponentGuid { get; }
    protected virtual Bitmap Icon => null;
    public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }
    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled)
    {
      var item = new ToolStripMenuItem(text, null, click) { Enabled = enabled };
      menu.Items.Add(item);
      return item;
    }
  }

  public abstract class GH_ActiveObject : GH_DocumentObject
  {
    private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

    protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory) { }

    /// <summary>Each message is kept once.</summary>
    public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
    {
      var message = new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text);
      if (!m_messages.Contains(message)) m_messages.Add(message);
    }
    public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
    public void ClearRuntimeMessages() => m_messages.Clear();

    public abstract void CollectData();
    public abstract void ComputeData();
    /// <summary>There is no document to schedule a solution: an expired object that is to recompute
    /// computes again at once from the data it holds.</summary>
    public virtual void ExpireSolution(bool recompute) { if (recompute) ComputeData(); }
  }
}
