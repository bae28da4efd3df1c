/*
 * Shows one hotkey definition as a row with title and icon, and lets the user press a key
 * combination to bind it. previewKeyDown intercepts every key. Delete, Back, Return and Escape
 * clear the binding, and lone modifier keys are ignored. Any other key is combined with the
 * modifiers held at that moment into a Hotkey. After a clear or an assignment, HotkeySet, if set,
 * receives the definition paired with the new key, which is null when cleared. SetHotkeyButton
 * also displays a binding passed in from outside, as "None" or as readable key text.
 */
using ClayKernel;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using HotKeysDefinition;
using ClayToNurbs;

namespace Clay4Rhino.UI.CustomUserControls.Hotkeys
{
    /// <summary>
    /// Interaction logic for HotkeysSingleControl.xaml
    /// </summary>
    public partial class HotkeysSingleControl
    {
        /// <summary>
        /// This is a plain delegate field rather than an event, so outside code can replace it with
        /// = or invoke it directly.
        /// </summary>
        public EventHandler<Tuple<HotKeysDefinition.HotKeysDefinition, Hotkey>> HotkeySet;

        private Type _buttonType;
        private HotKeysDefinition.HotKeysDefinition _hotkeysDef;
        private HotKeysDefinition.Hotkey _lastKey;
        public HotkeysSingleControl(HotKeysDefinition.HotKeysDefinition definition)
        {
            InitializeComponent();
            _buttonType = definition.CommandType;
            _hotkeysDef = definition;


            // Both the title and the icon callbacks receive the definition's own Id.
            titleBlock.Text = definition.TitleExecute(definition.Id);
            // When IconExecute is null, the image keeps its XAML default; a null bitmap returned
            // by the callback gives an empty image instead.
            if (definition.IconExecute != null)
            {
                iconImage.Source = BitmapToImageSource(definition.IconExecute(definition.Id));
            }
        }

        public HotkeysSingleControl(HotkeysSingleControl child)
        {

            InitializeComponent();

            // The last key and the HotkeySet handler are not copied, so a copy starts with no key
            // shown and no listener.
            _buttonType = child._buttonType;
            _hotkeysDef = child._hotkeysDef;

            iconImage.Source = child.iconImage.Source;
            titleBlock.Text = child.titleBlock.Text;
        }


        public void SetHotkeyButton(Hotkey keys)
        {
            // Null and Keys.None both show "None", and _lastKey stores the argument as given, so
            // it may be null afterwards.
            if (keys == null || keys.Key == System.Windows.Forms.Keys.None)
            {
                hotkeyTextBox.Text = "None";
                _lastKey = keys;
                return;
            }

            _lastKey = keys;
            SetText(keys);
        }


        /// <summary>
        /// Converts the bitmap into an image that can be designated as the icon of a button. 
        /// </summary>
        /// <param name="icon">Icon received from command</param>
        /// <returns></returns>
        private BitmapImage BitmapToImageSource(System.Drawing.Bitmap icon)
        {

            if (icon == null)
            {
                return new BitmapImage();
            }

            using (MemoryStream memory = new MemoryStream())
            {
                icon.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                // The stream is rewound after Save, so the decoder reads the PNG from its first
                // byte.
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad decodes fully inside EndInit, so the image stays usable after the using
                // block disposes the stream.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }


        private void previewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the preview as handled stops the key from reaching the text box as typed
            // text.
            e.Handled = true;
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey; for
            // example, Alt+F yields F here.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            switch (key)
            {
                case Key.Delete:
                case Key.Back:
                case Key.Return:
                case Key.Escape:
                    SetHotkeyButton(null);

                    var t = HotkeySet;

                    if (t == null)
                        break;

                    t(this,new Tuple<HotKeysDefinition.HotKeysDefinition,
                            Hotkey>(_hotkeysDef,null));
                    break;


                // Lone modifiers are skipped, so pressing Ctrl on the way to Ctrl+K does not bind
                // Ctrl by itself.
                case Key.None:
                case Key.Cancel:
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.LeftShift:
                case Key.RightShift:
                    break;
                default:
                    // Modifiers come from the live WinForms state rather than from e. The WPF key
                    // becomes a virtual-key code cast to Keys, so Ctrl+K gives SpecialKey Control
                    // and Key K.
                    var hotkeys = new Hotkey(System.Windows.Forms.Control.ModifierKeys, (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(key));

                    SetHotkeyButton(hotkeys);


                    var s = HotkeySet;

                    if (s == null)
                        break;

                    s(this, new Tuple<HotKeysDefinition.HotKeysDefinition,
                            Hotkey>(_hotkeysDef, _lastKey));
                    break;
            }
        }

        private void SetText(Hotkey keys)
        {
            var converter = new System.Windows.Forms.KeysConverter();

            if (keys.SpecialKey == System.Windows.Forms.Keys.None)
            {
                hotkeyTextBox.Text = converter.ConvertToString(keys.Key);
            }
            else
            {
                // The modifier part uses enum ToString while the main key goes through
                // KeysConverter; for example, Ctrl+K shows "Control + K".
                hotkeyTextBox.Text = keys.SpecialKey + " + " + converter.ConvertToString(keys.Key);
            }
           

        }

        /// <summary>
        /// Disabling KeyDown trigger
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textHotKey_KeyDown(object sender, KeyEventArgs e)
        {

            // Also swallows the ordinary KeyDown, so no key press edits the text box directly.
            e.Handled = true;
        }

       
    }

}
