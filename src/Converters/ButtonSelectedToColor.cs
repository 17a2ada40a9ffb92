using System.Globalization;

namespace MiroLix.Converters
{
    /// <summary>
    /// A selected flag shown on a control: the primary green when selected and white otherwise for
    /// a colour, or the flag itself for a check box's IsChecked. Non-bool input counts as not
    /// selected.
    /// </summary>
    public class ButtonSelectedToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool selected = value is bool b && b;
            if (targetType == typeof(bool))
            {
                return selected;
            }
            return selected ? Color.FromArgb("#65AC1E") : Colors.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b;
        }
    }
}
