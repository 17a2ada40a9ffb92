/*
 * Builds the display label for a speech command model. It picks a branch on CommandType and then
 * reads only the matching data object: CommandActionData, CommandNavigationData or
 * CommandValueData. Action labels repeat those of SpeechActionTypeEnumToStringConverter.
 * Navigation labels use 'X' where SpeechActionNavigationTypeEnumToStringConverter uses 'number'.
 */
using MiroLix.Models.Speech.Enum;
using MiroLix.Models.Speech.Settings;
using System.Globalization;

namespace MiroLix.Converters
{
    public class SpeechCommandItemToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = "-";

            if (value is SpeechCommandItemModel command)
            {
                // Each case has a when-guard and there is no default. For example, a Navigate
                // command with null CommandNavigationData matches nothing and shows "-".
                switch (command.CommandType)
                {
                    case SpeechCommandTypeEnum.Action when command.CommandActionData != null:
                        // An action member without a case leaves text at "-".
                        switch (command.CommandActionData.ActionType)
                        {
                            case SpeechActionTypeEnum.ActionListen:
                                text = "Start listening";
                                break;
                            case SpeechActionTypeEnum.ActionPause:
                                text = "Pause listening";
                                break;
                            case SpeechActionTypeEnum.ActionExit:
                                text = "Get out of listening";
                                break;
                            case SpeechActionTypeEnum.ActionNext:
                                text = "Move to next cell";
                                break;
                            case SpeechActionTypeEnum.ActionPrevious:
                                text = "Move to previous cell";
                                break;
                            case SpeechActionTypeEnum.ActionNextColumn:
                                text = "Move to next column";
                                break;
                            case SpeechActionTypeEnum.ActionNextRow:
                                text = "Move to next row";
                                break;
                            case SpeechActionTypeEnum.ActionWhereAmI:
                                text = "Where am I?";
                                break;
                        }
                    break;
                    case SpeechCommandTypeEnum.Navigate when command.CommandNavigationData != null:
                        switch (command.CommandNavigationData.ActionType)
                        {
                            case SpeechActionNavigationTypeEnum.ActionRowNavigation:
                                text = "Go to row 'X'";
                                break;
                            case SpeechActionNavigationTypeEnum.ActionColumnNavigation:
                                text = "Go to column 'X'";
                                break;
                        }
                        break;
                    case SpeechCommandTypeEnum.Value when command.CommandValueData != null:
                        // Only ValueMissing has a label; every other value type keeps "-".
                        if (command.CommandValueData.ActionType == SpeechValueTypeEnum.ValueMissing)
                        {
                            text = "Add missing value";
                        }
                        break;
                }
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
