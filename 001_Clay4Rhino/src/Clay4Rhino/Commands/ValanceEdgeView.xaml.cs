/*
 * WPF panel for vertex weights; the view model becomes DataContext before InitializeComponent.
 */
using System.Windows.Controls;
using ClayKernel;

namespace Clay4Rhino.Commands
{
	public partial class ValanceEdgeView : UserControl
	{
		public ValanceEdgeView(VerticesWeightsViewModel viewModel)
		{
			DataContext = viewModel;
			InitializeComponent();
		}
	}
}
