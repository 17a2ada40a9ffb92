/*
 * Kinds of speech command: action, navigation, or value.
 */
namespace MiroLix.Models.Speech.Enum;

public enum SpeechCommandTypeEnum
{
    Action,
    Navigate,
    Value
}
