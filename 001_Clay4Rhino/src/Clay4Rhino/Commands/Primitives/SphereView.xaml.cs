/*
 * Hosts the sphere panel, binds it to a SphereViewModel and keeps the face mode combo box from
 * being left with no selection.
 */
#region

using System.Windows.Controls;
using Clay4Rhino.App;
using Clay4Rhino.UI;
using Clay4Rhino.UI.CustomUserControls;

#endregion

namespace Clay4Rhino.Commands.Primitives
{
    /// <summary>
    ///   Logique d'interaction pour SphereView.xaml
    /// </summary>
    public partial class SphereView : UserControl
    {
        #region CONSTRUCTORS

        public SphereView(SphereViewModel model)
        {
            InitializeComponent();
            ResourcesLoader.AddResources(this);
            DataContext = model;
        }

        #endregion
        
        /// <summary>
        /// When the selection is cleared (index -1), reselects the first description of the view
        /// model's current mode.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ModeComboBox.SelectedIndex == -1)
            {
                var vm = (SphereViewModel)DataContext;
                ModeComboBox.SelectedItem = EnumerateExtension.GetDescriptions((vm.Mode).GetType(), vm.Mode)[0];
            }
        }
    }
}
