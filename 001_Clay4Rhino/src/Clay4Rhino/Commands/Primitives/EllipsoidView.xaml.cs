/*
 * Hosts the ellipsoid settings panel: the constructor loads shared resources and binds to the
 * given view model, and the handler keeps the mode selector from staying empty.
 */
using System.Windows;
using System.Windows.Controls;
using Clay4Rhino.App;
using Clay4Rhino.UI;

namespace Clay4Rhino.Commands.Primitives
{
    /// <summary>
    /// View logic for EllipsoidView.xaml
    /// </summary>
    public partial class EllipsoidView : UserControl
    {
        public EllipsoidView(ClayBaseViewModel model)
        {
            InitializeComponent();
            ResourcesLoader.AddResources(this);
            DataContext = model;
          
        }
        #region Handlers
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected, so the selector is reset to the first
            // description of the current Mode; this cast requires DataContext to be an
            // EllipsoidViewModel.
            if (ModeSelector.SelectedIndex == -1)
            {
                var vm = (EllipsoidViewModel)DataContext;
                ModeSelector.SelectedItem = EnumerateExtension.GetDescriptions(vm.Mode.GetType(), vm.Mode)[0];

            }
        }
        #endregion
    }
}
