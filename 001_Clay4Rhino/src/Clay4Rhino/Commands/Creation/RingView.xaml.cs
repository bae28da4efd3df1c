/*
 * Code-behind for a WPF user control that loads shared resources and binds to the given view
 * model.
 */
using System.Windows.Controls;
using Clay4Rhino.UI;

namespace Clay4Rhino.Commands.Creation
{
	public partial class RingView : UserControl
	{
		public RingView(ClayBaseViewModel model)
		{
			this.InitializeComponent();
			ResourcesLoader.AddResources(this);
			this.DataContext = model;
		}
	}
}
