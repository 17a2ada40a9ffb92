/*
 * Platform speech-to-text: request permissions, then listen in a culture, reporting partial text,
 * final text and volume through callbacks.
 */
using System.Globalization;
using MiroLix.Models.Speech.Enum;

namespace MiroLix.Interfaces.Speech;

public interface ICustomSpeechToTextPlatformService
{
    Task<bool> RequestPermissions();
    void StartListenTask(CultureInfo culture, Action<string> onPartialResult, Action<string> onCompleteResult, Action<SpeechVolumeEnum> onSpeechVolumeDetected, CancellationToken cancelToken);
    void OpenLanguageSettings();
    void StopSpeechRecognition();
    void PauseSpeechRecognition();
}
