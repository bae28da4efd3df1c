/*
 * Hosts a combo box for picking a CapMode and keeps it in step with the CapMode dependency
 * property in both directions. A user's pick is converted back to the enum and stored. A change to
 * the property moves the selected index. Both directions meet in SetComboBoxSelectedIndex, which
 * finds the item by the value's description text.
 */
using System.Windows;
using System.Windows.Controls;
using Clay4Rhino.App;
using Color = System.Drawing.Color;
using SystemColor = System.Drawing.Color;

namespace Clay4Rhino.UI.CustomUserControls
{
    /// <summary>
    ///     Interaction logic for CapView.xaml
    /// </summary>
    public partial class CapView : UserControl
    {
        private const CapMode InitMode = CapMode.Polygonal;
        EnumToStringConverter converter = new EnumToStringConverter();
        public CapView()
        {
            SetValue(CapModeRegister, InitMode);
            InitializeComponent();

            ResourcesLoader.AddResources(this);

            SetComboBoxSelectedIndex(InitMode);
        }

        public static readonly DependencyProperty CapModeRegister =
            DependencyProperty.Register("CapMode", typeof(CapMode), typeof(CapView),
            new PropertyMetadata(InitMode, PropertyChangedCallback));

        public CapMode CapMode
        {
            get { return (CapMode)GetValue(CapModeRegister); }
            set { SetValue(CapModeRegister, value); }
        }

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var capView = (CapView)dependencyObject;
            capView.SetComboBoxSelectedIndex((CapMode)e.NewValue);
        }

        /// <summary>
        /// Setting CapMode here fires the change callback, which selects the same index again, so
        /// the round trip stops.
        /// </summary>
        private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
                CapMode = (CapMode) converter.ConvertBack(e.AddedItems[0], CapMode.GetType(), null, null);
        }

        /// <summary>
        /// If the first description is not among the items, IndexOf returns -1 and the selection is
        /// cleared.
        /// </summary>
        private void SetComboBoxSelectedIndex(CapMode cm)
        {
            this.ModeComboBox.SelectedIndex = ModeComboBox.Items.IndexOf(
                EnumerateExtension.GetDescriptions(typeof(CapMode), cm)[0]);
        }
    }
}
