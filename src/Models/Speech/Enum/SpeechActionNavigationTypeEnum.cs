/*
 * Whether a spoken navigation command moves between columns or rows.
 */
namespace MiroLix.Models.Speech.Enum;

public enum SpeechActionNavigationTypeEnum
{
    ActionColumnNavigation,
    ActionRowNavigation
}
