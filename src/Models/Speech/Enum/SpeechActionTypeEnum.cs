/*
 * Spoken action commands; NotDefined is 0, the enum's default value.
 */
namespace MiroLix.Models.Speech.Enum;

public enum SpeechActionTypeEnum
{
    NotDefined,
    ActionListen,
    ActionPause,
    ActionExit,
    ActionLauder,
    ActionSofter,
    ActionWhereAmI,
    ActionNext,
    ActionPrevious,
    ActionNextColumn,
    ActionNextRow
}
