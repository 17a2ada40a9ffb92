/*
 * Holds the three speech command dictionaries (actions, navigation actions and values) as one
 * object for serialized storage.
 */
namespace MiroLix.Models.Database;

public class SpeechActionDictionariesDataDbModel
{
    /// <summary>
    /// Each list starts empty rather than null, so a freshly built instance can be enumerated at
    /// once.
    /// </summary>
    public List<SpeechCommandTypeActionDbModel> ListTypeAction { get; set; } = new();
    public List<SpeechCommandTypeActionNavigationDbModel> ListTypeActionNavigation { get; set; } = new();
    public List<SpeechCommandTypeValueDbModel> ListTypeValues { get; set; } = new();
}
