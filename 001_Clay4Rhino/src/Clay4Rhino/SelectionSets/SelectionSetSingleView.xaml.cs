/*
 * Builds one selection-set row from its XAML and merges the shared UI resources into it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Clay4Rhino.SelectionSets
{
    /// <summary>
    /// Interaction logic for SelectionSetSingleView.xaml
    /// </summary>
    public partial class SelectionSetSingleView
    {
        public SelectionSetSingleView()
        {
            InitializeComponent();

            Clay4Rhino.UI.ResourcesLoader.AddResources(this);
        }
    }
}
