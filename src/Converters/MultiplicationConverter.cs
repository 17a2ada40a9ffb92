using System.Globalization;

namespace MiroLix.Converters
{
    /// <summary>
    /// Multiplies the bound values, e.g. a bar's full width by the share it shows. A value that is
    /// not a number (null or not yet bound) gives 0.
    /// </summary>
    public class MultiplicationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double result = 1;
            foreach (var value in values)
            {
                if (value is not IConvertible || value is string)
                {
                    return 0d;
                }
                result *= System.Convert.ToDouble(value, culture);
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
