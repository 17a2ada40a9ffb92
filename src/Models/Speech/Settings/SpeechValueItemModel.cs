/*
 * Groups the word lists that map spoken words to one value type: base, internal, user and combined
 * lists, each starting empty.
 */
using MiroLix.Models.Speech.Enum;

namespace MiroLix.Models.Speech.Settings;

public class SpeechValueItemModel
{
    public List<string> WordsList { get; set; } = new();
    
    public List<string> InternalWordsList { get; set; } = new();
    
    public List<string> UserWordsList { get; set; } = new();

    /// <summary>
    /// Stored on its own; this class does not build it from the other three lists.
    /// </summary>
    public List<string> AllWordsList { get; set; } = new();
    
    public SpeechValueTypeEnum ActionType { get; set; }
}
