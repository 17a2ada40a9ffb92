/*
 * Supplies the dictionaries used to interpret speech: actions, navigation, values, decimals, a
 * camera action word list and one action type's words. It also loads and saves the user's action
 * dictionary data.
 */
using MiroLix.Models.Database;
using MiroLix.Models.Speech.Enum;
using MiroLix.Models.Speech.Settings;

namespace MiroLix.Interfaces.Speech;

public interface ISpeechSettingsService
{
    Task<IEnumerable<SpeechActionItemModel>> GetSpeechActionsDictionaries();
    Task<IEnumerable<SpeechActionNavigationItemModel>> GetSpeechActionsNavigationDictionaries();
    Task<IEnumerable<SpeechValueItemModel>> GetSpeechValuesDictionaries();
    Task<IEnumerable<SpeechDecimalModel>> GetSpeechDecimalDictionaries();
    /// <summary>
    /// Returns a database model, which is saved back through the matching save method.
    /// </summary>
    Task<SpeechActionDictionariesDataDbModel> GetSpeechActionUserDictionariesSettings();
    Task<bool> SaveSpeechActionUserDictionariesSettings(SpeechActionDictionariesDataDbModel speechDictionariesSettings);
    IEnumerable<string> GetSpeechActionCameraDictionary();
    Task<SpeechActionItemModel> GetSpeechActionTypeDictionary(SpeechActionTypeEnum actionType);
}
