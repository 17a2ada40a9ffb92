/*
 * Whether spoken input was a number or a missing value.
 */
namespace MiroLix.Models.Speech.Enum;

public enum SpeechValueTypeEnum
{
    NotDefined,
    ValueNumber,
    ValueMissing
}
