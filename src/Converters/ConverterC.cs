/*
 * Value converters that turn a bound bool into a display value: an icon name, a color, or the
 * negated bool. Each Convert starts from the value used for false and replaces it only when the
 * input is a boxed true, so false, null and non-bool input all give the false result.
 * BoolInverseConverter is the only one whose ConvertBack works. The others throw
 * NotImplementedException there, so they fit only bindings that never write back to the source.
 */
using System;

namespace MiroLix.Converters
{
    public class BoolToExpanderIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed true switches to "expander_on". The string goes to the target as is.
            var returnValue = "expander_off";
            if (value is bool)
            {
                var val = (bool)value;
                if (val == true)
                {
                    returnValue = "expander_on";
                }
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws on any call, so a TwoWay or OneWayToSource binding using this converter would
            // fail when it writes back.
            throw new NotImplementedException();
        }
    }

    public class BoolIsSpeechListeningToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Input that is false, null or not a bool gets the light grey. Only true gets the
            // FromArgb color on the next branch.
            var returnValue = Color.FromArgb("#E1E1E1");
            if (value is bool)
            {
                var val = (bool)value;
                if (val == true)
                {
                    returnValue = Color.FromArgb("#71d73a");
                }
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class BoolInverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or non-bool input gives false. It is not treated as false, which would give
            // true. Examples: true gives false, false gives true, null gives false.
            var returnValue = false;
            if (value is bool)
            {
                var val = (bool)value;
                returnValue = !val;
            }
            return returnValue;
        }

        /// <summary>
        /// Uses the same negation as Convert, so a two-way binding round-trips. A view value of
        /// false is written to the source as true.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var returnValue = false;
            if (value is bool)
            {
                var val = (bool)value;
                returnValue = !val;
            }
            return returnValue;
        }
    }

    public class BoolIsSelectedToBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unselected or non-bool input gets a white background. Only true gets the FromArgb
            // color.
            var returnValue = Colors.White;
            if (value is bool)
            {
                var val = (bool)value;
                if (val == true)
                {
                    returnValue = Color.FromArgb("#65AC1E");
                }
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class BoolEnabledTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Gray is returned for false or non-bool input and black for true.
            var returnValue = Colors.Gray;
            if (value is bool)
            {
                var val = (bool)value;
                if (val == true)
                {
                    returnValue = Colors.Black;
                }
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class BoolIsSelectedToLabelColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The reverse of the white/colored choice in BoolIsSelectedToBackgroundColorConverter.
            // It gives black text on the unselected white background and white text on the
            // selected one.
            var returnValue = Colors.Black;
            if (value is bool)
            {
                var val = (bool)value;
                if (val == true)
                {
                    returnValue = Colors.White;
                }
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class DragColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The nullable cast turns null into false. Unlike the other converters, there is no
            // `is bool` check here, so the input is expected to be a bool or null.
            bool isDraggingPlot = (bool?)value ?? false;

            // Adjust the color intensity as needed
            return isDraggingPlot ? Color.FromArgb("3365AC1E") : Colors.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
