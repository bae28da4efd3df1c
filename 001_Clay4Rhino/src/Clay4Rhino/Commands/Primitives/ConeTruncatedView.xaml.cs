/*
 * Panel for the truncated cone whose bindings read and write the given view model.
 */
using System.Windows.Controls;
using System.Windows;
using Clay4Rhino.UI;

namespace Clay4Rhino.Commands.Primitives
{
  public partial class ConeTruncatedView : UserControl
  {
    public ConeTruncatedView(ConeTruncatedViewModel model)
    {
      InitializeComponent();
      ResourcesLoader.AddResources(this);
      this.DataContext = model;
    }
  }
}
