/*
 * Recognizer states, from waiting and listening to paused.
 */
namespace MiroLix.Models.Speech.Enum;

public enum SpeechStatusTypeEnum
{
    NotDefined,
    Waiting,
    Listening,
    NavigationNameCommand,
    Paused,
}
