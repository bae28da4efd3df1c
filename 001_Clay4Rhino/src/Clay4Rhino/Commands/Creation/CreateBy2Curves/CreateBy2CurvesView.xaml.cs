/*
 * Code-behind for a WPF user control that loads its XAML, merges shared resources through
 * ResourcesLoader, then binds the given CreateBy2CurvesViewModel as its DataContext.
 */
using System.Windows.Controls;
using Clay4Rhino.UI;

namespace Clay4Rhino.Commands.Creation.CreateBy2Curves
{
    /// <summary>
    /// Interaction logic for CreateBy2CurvesView.xaml
    /// </summary>
    public partial class CreateBy2CurvesView : UserControl
    {
        public CreateBy2CurvesView(CreateBy2CurvesViewModel model)
        {
            InitializeComponent();
            ResourcesLoader.AddResources(this);
            DataContext = model;
        }
    }
}
