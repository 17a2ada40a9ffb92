/*
 * Wraps a string in double quotes for display, so hello becomes "hello". Null or a non-string
 * shows "-" inside quotes, and an empty string gives a bare pair of quotes.
 */
using System.Globalization;

namespace MiroLix.Converters
{
    public class StringToRecognitionTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = "\"-\"";
            if (value is string ps)
            {
                text = $"\"{ps}\"";
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
