// Stand-in for RhinoCommon (Rhino's SDK, not served): dockable panels. The host docks nothing here:
// it keeps which panel types are registered and which are open, and shows none. Opening a panel
// creates its control the first time, as Rhino does, without showing it.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Rhino.UI
{
  public static class Panels
  {
    private static readonly Dictionary<Guid, Type> s_registered = new Dictionary<Guid, Type>();
    private static readonly HashSet<Guid> s_open = new HashSet<Guid>();
    private static readonly Dictionary<Guid, object> s_controls = new Dictionary<Guid, object>();

    /// <summary>Registers the panel type under its class id (a Rhino.PlugIns.PlugIn registers it).</summary>
    public static void RegisterPanel(PlugIns.PlugIn plugin, Type panelType, string caption, Icon icon) => s_registered[panelType.GUID] = panelType;
    public static void RegisterPanel(PlugIns.PlugIn plugin, Type panelType, string caption, Bitmap icon) => s_registered[panelType.GUID] = panelType;

    public static void OpenPanel(Guid panelId)
    {
      if (!s_registered.TryGetValue(panelId, out Type type)) return;
      s_open.Add(panelId);
      if (!s_controls.TryGetValue(panelId, out object control) || (control as System.Windows.Forms.Control)?.IsDisposed == true)
        s_controls[panelId] = Activator.CreateInstance(type);
    }
    /// <summary>Opens the panel; there is no dock to put it beside another in here.</summary>
    public static bool OpenPanelAsSibling(Guid panelId, Guid existingPanelId)
    {
      OpenPanel(panelId);
      return s_open.Contains(panelId);
    }
    public static void ClosePanel(Guid panelId) => s_open.Remove(panelId);
    public static bool IsPanelVisible(Guid panelId) => s_open.Contains(panelId);
    /// <summary>The panel control the host created when the panel was opened, or null.</summary>
    public static object GetPanel(Guid panelId, RhinoDoc doc) => s_controls.TryGetValue(panelId, out object control) ? control : null;
  }
}

namespace Rhino.UI.Docking
{
  public static class RhinoDocking
  {
    /// <summary>The host here has no docking.</summary>
    public static bool IsSupported => false;
  }
}
