/*
 * Code-behind for a WPF user control that loads its XAML, adds shared resources through
 * ResourcesLoader and binds the given CreateByCurveViewModel as DataContext.
 */
using System.Windows.Controls;
using Clay4Rhino.UI;

namespace Clay4Rhino.Commands.Creation.CreateByCurve
{
    /// <summary>
    /// Interaction logic for CreateByCurveView.xaml
    /// </summary>
    public partial class CreateByCurveView : UserControl
    {
        public CreateByCurveView(CreateByCurveViewModel model)
        {
            InitializeComponent();
            ResourcesLoader.AddResources(this);
            DataContext = model;
        }
    }
}
