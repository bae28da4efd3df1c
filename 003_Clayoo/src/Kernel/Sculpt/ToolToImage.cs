/*
 * Converts an OperationTypes value into a WPF image for data binding. It looks up a bitmap
 * resource named after the enum member and re-encodes it as PNG into a BitmapImage. Converting
 * back yields null.
 */
using System;
using System.Resources;
using System.Windows.Data;
using System.Globalization;
using System.Reflection;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace Clayoo.Kernel.Sculpt
{
    public sealed class ToolToImage : IValueConverter
    {
        public ToolToImage() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null source gives a null image, so the binding shows nothing.
            if (null == value) return null;

            // resource
			ResourceManager manager = new ResourceManager("Clayoo.Resources.Resources", Assembly.GetExecutingAssembly());
            // The enum member's string form is the resource key. A value that is not an
            // OperationTypes throws on the cast.
            Bitmap bitmap = (Bitmap)manager.GetObject(((OperationTypes)value).ToString());
            return ToBitmapImage(bitmap);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return null; }

        /* HELPERS */
        private BitmapImage ToBitmapImage(Bitmap bitmap)
        {
            // A missing resource arrives here as null and becomes an empty image instead of an
            // exception.
            if (bitmap == null) return new BitmapImage();

            using (var memoryStream = new System.IO.MemoryStream())
            {
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                memoryStream.Position = 0;

                var returnImage = new BitmapImage();
                returnImage.BeginInit();
                returnImage.StreamSource = memoryStream;
                // OnLoad reads all the image data during EndInit, so the image stays usable after
                // the using block disposes the stream.
                returnImage.CacheOption = BitmapCacheOption.OnLoad;
                returnImage.EndInit();
                return returnImage;
            }
        }
    }
}
