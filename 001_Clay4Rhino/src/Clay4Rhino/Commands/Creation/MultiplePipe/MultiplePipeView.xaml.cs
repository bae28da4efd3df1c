/*
 * Hosts the multiple-pipe settings panel with its view model as binding source.
 */
using System.Windows.Controls;
using Clay4Rhino.UI;

namespace Clay4Rhino.Commands.Creation.MultiplePipe
{
  public partial class MultiplePipeView : UserControl
  {
    public MultiplePipeView(MultiplepipeViewModel dataContext)
    {
      InitializeComponent();
      this.AddResources();
      this.DataContext = dataContext;
    }
  }
}
