/*
 * WPF panel for the two-rail sweep, which loads shared UI resources and binds to the given view
 * model as its data context.
 */
using System.Windows.Controls;

namespace Clay4Rhino.Commands.Creation
{
    public partial class Sweep2View : UserControl
    {
        public Sweep2View(Sweep2ViewModel viewModel)
        {
            InitializeComponent();
            Clay4Rhino.UI.ResourcesLoader.AddResources(this);
            this.DataContext = viewModel;
        }
    }
}
