/*
 * Speaks text with MAUI speech options; cancellation is optional.
 */
using Microsoft.Maui.Media;

namespace MiroLix.Interfaces.Speech;

public interface ICustomTextToSpeechPlatformService
{
    Task PlatformSpeakAsync(string text, SpeechOptions options, CancellationToken cancelToken = default);
}
