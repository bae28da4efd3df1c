/*
 * WPF panel whose DataContext is set to any ClayBaseViewModel passed in.
 */
using System.Windows.Controls;
using Clay4Rhino.UI;

namespace Clay4Rhino.Commands.Primitives
{
  public partial class ConeView : UserControl
  {
    public ConeView(ClayBaseViewModel viewModel)
    {
      InitializeComponent();
      ResourcesLoader.AddResources(this);
      this.DataContext = viewModel;
    }
  }
}
