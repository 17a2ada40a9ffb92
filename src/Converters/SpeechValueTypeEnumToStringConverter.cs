/*
 * Maps a value-type enum to display text. Only ValueMissing has a label, the same "Add missing
 * value" used by SpeechCommandItemToStringConverter; everything else, including null, shows "-".
 */
using MiroLix.Models.Speech.Enum;
using System.Globalization;

namespace MiroLix.Converters
{
    public class SpeechValueTypeEnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var actionText = "-";
            if (value is SpeechValueTypeEnum type)
            {
                switch (type)
                {
                    case SpeechValueTypeEnum.ValueMissing:
                        actionText = "Add missing value";
                        break;
                }
            }
            return actionText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
