/*
 * Maps one speech value type to the user's list of words for it.
 */
using MiroLix.Models.Speech.Enum;

namespace MiroLix.Models.Database;

public class SpeechCommandTypeValueDbModel
{
    public SpeechValueTypeEnum ActionType { get; set; }
    public List<string> UserWordsList { get; set; } = new();
}
