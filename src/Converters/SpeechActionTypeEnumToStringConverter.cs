/*
 * Maps a speech action enum to a fixed English label for display. It returns "-" when the value is
 * null, is not this enum, or is a member without a case.
 */
using MiroLix.Models.Speech.Enum;
using System.Globalization;

namespace MiroLix.Converters
{
    public class SpeechActionTypeEnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var actionText = "-";
            if (value is SpeechActionTypeEnum type)
            {
                // These eight labels repeat those in SpeechCommandItemToStringConverter. Changing
                // a text or adding a member here needs the same change there, or the two displays
                // will disagree for the same action.
                switch (type)
                {
                    case SpeechActionTypeEnum.ActionListen:
                        actionText = "Start listening";
                        break;
                    case SpeechActionTypeEnum.ActionPause:
                        actionText = "Pause listening";
                        break;
                    case SpeechActionTypeEnum.ActionExit:
                        actionText = "Get out of listening";
                        break;
                    case SpeechActionTypeEnum.ActionNext:
                        actionText = "Move to next cell";
                        break;
                    case SpeechActionTypeEnum.ActionPrevious:
                        actionText = "Move to previous cell";
                        break;
                    case SpeechActionTypeEnum.ActionNextColumn:
                        actionText = "Move to next column";
                        break;
                    case SpeechActionTypeEnum.ActionNextRow:
                        actionText = "Move to next row";
                        break;
                    case SpeechActionTypeEnum.ActionWhereAmI:
                        actionText = "Where am I?";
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
