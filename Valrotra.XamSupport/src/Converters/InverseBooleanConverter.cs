using System;
using System.Globalization;
using Xamarin.Forms;

namespace Valrotra.XamSupport.Converters
{
    /// <summary>
    /// True gives false and false gives true, both ways.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
