using System;
using Rhino;
using Rhino.UI;

namespace Clay4Rhino.UI.RhinoPanels
{
    /// <summary>Finds the panel Rhino created for a document.</summary>
    public static class PanelLocator
    {
        /// <summary>The panel of that id in the document, or null when Rhino has not created it.</summary>
        public static T GetPanelFromId<T>(RhinoDoc doc, Guid panelId) where T : class
        {
            return Panels.GetPanel(panelId, doc) as T;
        }
    }
}
