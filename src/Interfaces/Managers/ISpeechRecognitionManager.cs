/*
 * Coordinates voice data entry. It starts and stops recognition, with results and volume levels
 * delivered through callbacks. It speaks text and the selected item's position or value. It also
 * reads and edits the command and dictionary lists used to interpret speech.
 */
using MiroLix.Models.Speech.Enum;
using MiroLix.Models.Speech.Settings;

namespace MiroLix.Interfaces.Managers;

public interface ISpeechRecognitionManager
{
    /// <summary>
    /// Results and volume levels arrive through these two callbacks rather than as return values.
    /// </summary>
    void InitSpeechRecognition(Action<SpeechRecognitionResult> onSpeechRecognitionResult, Action<SpeechVolumeEnum> onSpeechVolumeDetected);
    void StopSpeechRecognition();
    Task SpeechText(string textRecognition, bool isSpeechRecognitionRunning = true);
    void OpenLanguageSettings();
    Task SpeechCurrentPositionItem(SpeechItemsAndBc currentSelectedItem);
    /// <summary>
    /// Overload that also passes a sample number as text.
    /// </summary>
    Task SpeechCurrentPositionItem(SpeechItemsAndBc currentSelectedItem, string nSample);
    Task TrySpeechCurrentPositionItem(SpeechItemsAndBc currentSelectedItem);
    /// <summary>
    /// isMissingValue defaults to false, for a result that carries a value.
    /// </summary>
    Task TrySpeechCurrentValueItem(SpeechRecognitionResult speechRecognitionResult, SpeechItemsAndBc currentSelectedItem, bool isMissingValue = false);
    bool GetIfHeadsetsAreConnected();
    string GetDeviceLanguage();
    Task<IEnumerable<SpeechCommandItemModel>> GetSpeechCommands();
    Task<IEnumerable<SpeechActionItemModel>> GetSpeechActionsDictionaries();
    Task<IEnumerable<SpeechActionNavigationItemModel>> GetSpeechActionsNavigationDictionaries();
    Task<IEnumerable<SpeechValueItemModel>> GetSpeechValuesDictionaries();
    Task<IEnumerable<SpeechDecimalModel>> GetSpeechDecimalDictionaries();
    Task<bool> AddNewCommand(SpeechCommandItemModel navigationParameter, string speechRecognitionText);
    string GetCommandDescription(SpeechCommandItemModel existingCommand);
    Task<bool> RemoveCommand(SpeechCommandItemModel navigationParameter, string commandWord);
    /// <summary>
    /// Camera variant takes only a result callback and no volume callback.
    /// </summary>
    void InitSpeechRecognitionCamera(Action<SpeechRecognitionResult> onSpeechRecognitionResult);
}
