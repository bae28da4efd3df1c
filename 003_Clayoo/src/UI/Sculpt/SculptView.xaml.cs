/*
 * Builds the sculpt WPF view, binding it to the given view model before it loads its XAML and
 * shared resources.
 */
using System.Windows.Controls;
using Clay4Rhino.Commands;

namespace Clayoo.UI.Sculpt
{

    public partial class SculptView : UserControl
    {
        public SculptView(ClayBaseViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            Clay4Rhino.UI.ResourcesLoader.AddResources(this);
        }
    }
}
