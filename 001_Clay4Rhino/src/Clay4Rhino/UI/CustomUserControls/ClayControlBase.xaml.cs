/*
 * Titled panel with an icon that hosts swappable content. It hides its controls through the view
 * model whenever the host holds no content. The icon arrives as a System.Drawing image and is
 * re-encoded as PNG into a WPF BitmapImage. A class-wide handler selects all text in a TextBox
 * when it gains focus.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Clay4Rhino.Commands;
using Clay4Rhino.UI.CustomUserControls.RingRegion;
using System.IO;
using Image = System.Drawing.Image;

namespace Clay4Rhino.UI.CustomUserControls
{
    /// <summary>
    /// Interaction logic for ClayControlBase.xaml
    /// </summary>
    public partial class ClayControlBase : UserControl
    {
        public ClayControlBase(string title, Image iconImage)
        {
            InitializeComponent();

            ResourcesLoader.AddResources(this);

            ContentHost.OnChangeContent += ContentOnChange;

            // A class handler applies to every TextBox in the application, not only those inside
            // this control.
            EventManager.RegisterClassHandler(
                typeof(TextBox), TextBox.GotFocusEvent, new RoutedEventHandler(TextBoxFocus));

            SetTitle(title);
            SetIcon(iconImage);
        }

        /// <summary>
        /// The drawing is saved as PNG into memory, and its bytes are handed to BitmapImage, which
        /// decodes them at EndInit. Null clears the icon.
        /// </summary>
        internal void SetIcon(Image iconImage)
        {
            if (iconImage != null)
            {
                MemoryStream ms = new MemoryStream();
                iconImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.StreamSource = new MemoryStream(ms.ToArray());

                bi3.EndInit();
                IconImage.Source = bi3;
            }
            else
            {
                IconImage.Source = null;
            }
        }

        internal void SetTitle(string title)
        {
            TitleText.Text = title;
        }

        /// <summary>
        /// DataContext must be a ClayBaseViewModel by the time content changes, or the cast throws.
        /// Hidden keeps the layout space that the controls take.
        /// </summary>
        private void ContentOnChange(object sender, object e)
        {
            var vm = (ClayBaseViewModel)DataContext;


            vm.ControlsVisibility = e != null ? Visibility.Visible : Visibility.Hidden;
        }


        // Selects all the text in the TextBox when it gets focus
        private void TextBoxFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;

            if (!(sender is TextBox)) return;
            textBox.SelectAll();
        }
    }
}
