/*
 * Hosts the loft panel, loading shared resources into the control and binding it to the given
 * LoftViewModel.
 */
using System.Windows.Controls;
using Clay4Rhino.UI;

namespace Clay4Rhino.Commands.Creation
{
    public partial class LoftView : UserControl
    {
        public LoftView(LoftViewModel viewModel) {
            InitializeComponent();
            ResourcesLoader.AddResources(this);
            DataContext = viewModel;
        }
    }
}
