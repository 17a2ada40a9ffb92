/*
 * Holds the same four word lists as SpeechActionItemModel, each starting empty, but tied to a
 * navigation action type.
 */
using MiroLix.Models.Speech.Enum;

namespace MiroLix.Models.Speech.Settings;

public class SpeechActionNavigationItemModel
{
    public List<string> WordsList { get; set; } = new();

    public List<string> InternalWordsList { get; set; } = new();

    public List<string> UserWordsList { get; set; } = new();

    public List<string> AllWordsList { get; set; } = new();

    public SpeechActionNavigationTypeEnum ActionType { get; set; }
}
