/*
 * Maps a navigation action enum to display text. It returns "-" for null, for a non-enum value,
 * and for any member without a case.
 */
using MiroLix.Models.Speech.Enum;
using System.Globalization;

namespace MiroLix.Converters
{
    public class SpeechActionNavigationTypeEnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var actionText = "-";
            if (value is SpeechActionNavigationTypeEnum type)
            {
                switch (type)
                {
                    case SpeechActionNavigationTypeEnum.ActionRowNavigation:
                        // The quoted 'number' is literal text; no actual row or column number is
                        // filled in here.
                        actionText = "Go to row 'number'";
                        break;
                    case SpeechActionNavigationTypeEnum.ActionColumnNavigation:
                        actionText = "Go to column 'number'";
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
