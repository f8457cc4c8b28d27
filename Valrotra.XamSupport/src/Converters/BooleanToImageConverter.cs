/*
 * One-way converter in which a bound bool selects one of two file names, wrapped with
 * ImageSource.FromFile. A null or non-bool value makes the cast throw, and ConvertBack always
 * throws NotSupportedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Valrotra.XamSupport.Converters
{
    /// <summary>
    /// True gives the image file TrueImage, false the image file FalseImage.
    /// </summary>
    public class BooleanToImageConverter : IValueConverter
    {
        public string TrueImage { get; set; }

        public string FalseImage { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile((bool)value ? TrueImage : FalseImage);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
