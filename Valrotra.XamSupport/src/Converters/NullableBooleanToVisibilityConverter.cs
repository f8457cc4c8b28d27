using System;
using System.Globalization;
using Xamarin.Forms;

namespace Valrotra.XamSupport.Converters
{
    /// <summary>
    /// Visible (true) when the value equals the boolean given as ConverterParameter ("True" or
    /// "False"); a null value is never visible.
    /// </summary>
    public class NullableBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
                return false;

            return (bool)value == System.Convert.ToBoolean(parameter, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
