/*
 * Four word lists for one speech action (given, internal, user and all words) together with the
 * action type they belong to. Each list starts empty, not null.
 */
using MiroLix.Models.Speech.Enum;

namespace MiroLix.Models.Speech.Settings;

public class SpeechActionItemModel
{
    public List<string> WordsList { get; set; } = new();

    public List<string> InternalWordsList { get; set; } = new();

    public List<string> UserWordsList { get; set; } = new();

    public List<string> AllWordsList { get; set; } = new();

    public SpeechActionTypeEnum ActionType { get; set; }
}
