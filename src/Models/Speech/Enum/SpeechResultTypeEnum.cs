/*
 * Outcome kinds of a recognition result, including errors and permission errors.
 */
namespace MiroLix.Models.Speech.Enum;

public enum SpeechResultTypeEnum
{
    NotDefined,
    Error,
    ErrorPermissions,
    Action,
    ActionNavigation,
    Value,
    ActionCamera
}
