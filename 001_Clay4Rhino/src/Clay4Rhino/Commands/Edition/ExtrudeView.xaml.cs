/*
 * Hosts the extrude panel and binds the given view model to both the control and curveView. When
 * the mode combo box loses its selection, the handler restores a visible choice from the model's
 * current Mode.
 */
using System.Windows;
using System.Windows.Controls;

using Clay4Rhino.App;
using Clay4Rhino.Commands.Edition;
using Clay4Rhino.UI;
using Clay4Rhino.UI.CustomUserControls;

namespace Clay4Rhino.Commands.Edition
{
    /// <summary>
    /// Interaction logic for ExtrudeView.xaml
    /// </summary>
    public partial class ExtrudeView : System.Windows.Controls.UserControl
    {
        public ExtrudeView(ClayBaseViewModel model)
        {
            InitializeComponent();

            ResourcesLoader.AddResources(this);


            this.DataContext = model;
            curveView.DataContext = model;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected, so the first description of the current
            // Mode is selected again. The cast requires the DataContext to be an ExtrudeViewModel.
            if (modeComboBox.SelectedIndex == -1)
            {
                ExtrudeViewModel myDataContext = (ExtrudeViewModel)this.DataContext;
                modeComboBox.SelectedItem =
                    EnumerateExtension.GetDescriptions(((object)myDataContext.Mode).GetType(),
                        myDataContext.Mode)[0];
            }
        }
    }
}
