/*
 * Code-behind for a XAML-defined toolbar control; the constructor only builds the visual tree from
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using Rhino.Display;
using Rhino.UI;

namespace Clay4Rhino.UI.CustomUserControls
{
    /// <summary>
    /// Interaction logic for ToolbarOnViewportControl.xaml
    /// </summary>
    public partial class ToolbarOnViewportControl : UserControl
    {
        public ToolbarOnViewportControl()
        {
            InitializeComponent();
        }
    }
}
