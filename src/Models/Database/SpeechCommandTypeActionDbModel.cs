/*
 * Maps one speech action type to the user's list of words for it.
 */
using MiroLix.Models.Speech.Enum;

namespace MiroLix.Models.Database;

public class SpeechCommandTypeActionDbModel
{
    public SpeechActionTypeEnum ActionType { get; set; }
    public List<string> UserWordsList { get; set; } = new();
}
