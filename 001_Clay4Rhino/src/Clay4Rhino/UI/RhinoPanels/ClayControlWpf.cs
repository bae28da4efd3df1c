using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms.Integration;
using Clay4Rhino.UI.CustomUserControls;
using Image = System.Drawing.Image;

namespace Clay4Rhino.UI.RhinoPanels
{
    /// <summary>
    /// The plug-in's Rhino panel: a <see cref="ClayControlBase"/> hosting the view of the running
    /// command under its title and icon. Rhino creates the panel when it opens it; a view shown before
    /// that is kept and appears when the panel is created.
    /// </summary>
    [Guid("398d32d5-dc44-4386-aaad-9cf8588ffcc5")]
    public class ClayControlWpf : ElementHost
    {
        private static ClayControlWpf _instance;
        private static UIElement _view;
        private static string _title;
        private static Image _icon;

        private readonly ClayControlBase _control;

        public ClayControlWpf()
        {
            _control = new ClayControlBase(_title, _icon);
            Child = _control;
            _instance = this;
            Display();
        }

        public static Guid Id => typeof(ClayControlWpf).GUID;

        /// <summary>Shows the view, bound to its own data context, under the title and icon.</summary>
        public static void ShowHmi(UIElement view, string title, Image icon)
        {
            _view = view;
            _title = title;
            _icon = icon;
            _instance?.Display();
        }

        /// <summary>Empties the panel, as when the command that showed a view ends.</summary>
        public static void HideHmi()
        {
            ShowHmi(null, null, null);
        }

        private void Display()
        {
            _control.SetTitle(_title);
            _control.SetIcon(_icon);
            // The content change reads the view model from the data context, so the context comes
            // first when a view arrives and goes last when it leaves.
            if (_view is FrameworkElement element)
                _control.DataContext = element.DataContext;
            _control.ContentHost.Content = _view;
            if (_view == null)
                _control.DataContext = null;
        }
    }
}
