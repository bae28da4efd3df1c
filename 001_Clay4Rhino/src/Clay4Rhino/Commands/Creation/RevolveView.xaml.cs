/*
 * WPF panel for the revolve command that binds to the given view model and starts its axis combo
 * box at the model's axis.
 */
using System.Windows.Controls;
using Clay4Rhino.UI;
using Clay4Rhino.DocObjects;

namespace Clay4Rhino.Commands.Creation
{
    public partial class RevolveView : UserControl
    {
        public RevolveView(RevolveViewModel model)
        {
            InitializeComponent();
            ResourcesLoader.AddResources(this);
            DataContext = model;
            axisComboBox.SelectedIndex = (int)model.revolveParameters.Axis;
        }
    }
}
