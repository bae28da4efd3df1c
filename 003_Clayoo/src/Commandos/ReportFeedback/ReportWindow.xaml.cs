/*
 * WPF user control whose bindings resolve against the supplied report view model.
 */
using System.Windows.Controls;

namespace Clayoo.Commandos.ReportFeedback
{
	public partial class ReportWindow : UserControl
	{
		public ReportWindow(ReportViewModel viewModel)
		{
			DataContext = viewModel;
			InitializeComponent();
		}
	}
}
