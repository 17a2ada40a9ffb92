/*
 * Formats a double for display and parses the edited text back, both with the binding's culture,
 * so the decimal separator follows that culture; for example, 12.5 under de-DE shows as "12,50".
 */
using System.Globalization;

namespace MiroLix.Converters
{
    /// <summary>
    /// A number as text with two decimals, e.g. 12.5 gives "12.50". Anything else gives "".
    /// </summary>
    public class DoubleToStringConverter2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double number)
            {
                return number.ToString("0.00", culture);
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // NumberStyles.Any also accepts signs, group separators and currency symbols; text
            // that does not parse, or a value that is not a string, becomes 0 rather than leaving
            // the source value as it was.
            if (value is string text && double.TryParse(text, NumberStyles.Any, culture, out double number))
            {
                return number;
            }
            return 0d;
        }
    }
}
