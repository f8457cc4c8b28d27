/*
 * One-way converter in which a bound bool picks one of two colours set as properties. The hard
 * cast throws when the value is null or not a bool, and converting back always throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Valrotra.XamSupport.Converters
{
    /// <summary>
    /// True gives TrueColor, false gives FalseColor.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public Color TrueColor { get; set; }

        public Color FalseColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? TrueColor : FalseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
