using System.Globalization;

namespace Valrotra.XamSupport.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// "PUERTO DE VERACRUZ" gives "Puerto De Veracruz". Null stays null.
        /// </summary>
        public static string ToTitleCase(this string value)
        {
            if (value == null)
                return null;

            var textInfo = CultureInfo.CurrentCulture.TextInfo;
            return textInfo.ToTitleCase(textInfo.ToLower(value));
        }

        /// <summary>
        /// The value, or fallback when the value is null, empty or only white space.
        /// </summary>
        public static string GetValueOrDefault(this string value, string fallback)
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }
    }
}
