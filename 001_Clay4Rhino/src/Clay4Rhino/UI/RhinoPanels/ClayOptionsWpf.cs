using System.Windows;
using System.Windows.Forms.Integration;
using Clay4Rhino.UI.CustomUserControls.Hotkeys;

namespace Clay4Rhino.UI.RhinoPanels
{
    /// <summary>
    /// Hosts a WPF settings view on an options page of Rhino.
    /// </summary>
    public class ClayOptionsWpf : ElementHost
    {
        public ClayOptionsWpf(UIElement content)
        {
            Child = content;
        }
    }

    /// <summary>
    /// Hosts the hotkeys editor on its options page.
    /// </summary>
    public class ClayControlHotkeysWpf : ElementHost
    {
        public ClayControlHotkeysWpf()
        {
            FrameworkElement = new HotkeysBaseControl();
            Child = FrameworkElement;
        }

        public FrameworkElement FrameworkElement { get; }
    }
}
