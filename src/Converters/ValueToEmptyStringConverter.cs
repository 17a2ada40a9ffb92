/*
 * Shows a non-empty string as is and a long as its digits. Anything else, including an empty
 * string, null, or another number type such as int, shows "-".
 */
using System.Globalization;

namespace MiroLix.Converters
{
    public class ValueToEmptyStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = "-";
            if (value is string ps && !string.IsNullOrEmpty(ps))
            {
                text = ps;
            }

            // Only a boxed long matches this pattern; an int or double value falls through and
            // keeps "-".
            if (value is long vl)
            {
                text = vl.ToString();
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
