/*
 * A WPF panel for the plane command. It loads the shared UI resources and uses the given view
 * model as its binding source.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

using Clay4Rhino.UI.CustomUserControls;

namespace Clay4Rhino.Commands.Primitives
{
    /// <summary>
    /// Interaction logic for PlaneView.xaml
    /// </summary>
    public partial class PlaneView : UserControl
    {
        public PlaneView(ClayBaseViewModel model)
        {
            // Loads the XAML and then adds the shared resources before the data context is set, so
            // the bindings resolve against the view model.
            this.InitializeComponent();
            UI.ResourcesLoader.AddResources(this);
            this.DataContext = model;
        }
    }
}
