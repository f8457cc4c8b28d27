using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Valrotra.XamSupport.Converters
{
    /// <summary>
    /// The bytes of a picture give an image source that reads them; null gives no image.
    /// </summary>
    public class ByteToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var data = value as byte[];
            if (data == null)
                return null;

            return ImageSource.FromStream(() => new MemoryStream(data));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
