/*
 * WPF panel for the sweep command; it loads its XAML and shared resources, then binds to the given
 * view model.
 */
using System.Windows.Controls;
using Clay4Rhino.UI;

namespace Clay4Rhino.Commands.Creation
{
    public partial class Sweep1View : UserControl
    {
        public Sweep1View(Sweep1ViewModel viewModel)
        {
            InitializeComponent();
            ResourcesLoader.AddResources(this);
            DataContext = viewModel;
        }
    }
}
