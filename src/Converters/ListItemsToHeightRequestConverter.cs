/*
 * Converts a bound list into a total height by multiplying its item count by a fixed per-item
 * height passed as the converter parameter. For example, 4 items with parameter "44" give 176.
 */
using System.Collections;
using System.Globalization;

namespace MiroLix.Converters
{
    public class ListItemsToHeightRequestConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double height = 0;
            // Only reference-type item lists match IEnumerable<object>, so a List<int> or a null
            // value skips this block and returns 0.
            if (value is IEnumerable<object> collection)
            {
                try
                {
                    // Assuming you want to set a fixed height (parameter) for each item in the list.
                    var itemHeight = System.Convert.ToDouble(parameter);
                    // Any conversion failure is swallowed and leaves height at 0. A null parameter
                    // converts to 0 and also gives 0.
                    height = (collection.Count() * itemHeight);
                }
                catch (Exception)
                {
                }
            }

            return height;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
