/*
 * Yields true for any status other than NotDefined, so for an enum value exactly one of this and
 * the listen converter is true. A null or non-enum value gives false from both.
 */
using MiroLix.Models.Speech.Enum;
using System.Globalization;

namespace MiroLix.Converters
{
    public class SpeechStatusToBoolCanStopConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var canStop = false;
            if (value is SpeechStatusTypeEnum type)
            {
                canStop = type != SpeechStatusTypeEnum.NotDefined;
            }
            return canStop;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
