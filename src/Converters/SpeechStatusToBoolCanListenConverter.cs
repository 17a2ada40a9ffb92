/*
 * Yields true only when the status is NotDefined; every other status, and any null or non-enum
 * value, gives false. For enum values it is the inverse of SpeechStatusToBoolCanStopConverter.
 */
using MiroLix.Models.Speech.Enum;
using System.Globalization;

namespace MiroLix.Converters
{
    public class SpeechStatusToBoolCanListenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var canListen = false;
            if (value is SpeechStatusTypeEnum type)
            {
                canListen = type == SpeechStatusTypeEnum.NotDefined;
            }
            return canListen;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
