/*
 * Maps one speech navigation action type to the user's list of words for it.
 */
using MiroLix.Models.Speech.Enum;

namespace MiroLix.Models.Database;

public class SpeechCommandTypeActionNavigationDbModel
{
    public SpeechActionNavigationTypeEnum ActionType { get; set; }
    public List<string> UserWordsList { get; set; } = new();
}
