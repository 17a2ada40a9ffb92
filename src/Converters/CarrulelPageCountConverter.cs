using System.Globalization;

namespace MiroLix.Converters
{
    /// <summary>
    /// Turns an item count into the number of carousel pages, ConverterParameter items a page
    /// (one when none is given). Anything but an int gives 0.
    /// </summary>
    public class CarrulelPageCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int perPage = parameter == null ? 1 : System.Convert.ToInt32(parameter, culture);
            if (value is int count)
            {
                return (count + perPage - 1) / perPage;
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
