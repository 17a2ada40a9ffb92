/*
 * Detected speech volume levels, declared from None up to High.
 */
namespace MiroLix.Models.Speech.Enum;

public enum SpeechVolumeEnum
{
    None,
    Low,
    Medium,
    High
}
