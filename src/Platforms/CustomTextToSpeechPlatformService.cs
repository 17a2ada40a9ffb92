/*
 * Forwards speech requests to an injected MAUI ITextToSpeech, passing the text, options and
 * cancellation token through unchanged.
 */
using MiroLix.Interfaces.Speech;
using Microsoft.Maui.Media;

namespace MiroLix.Platforms
{
    public class CustomTextToSpeechPlatformService : ICustomTextToSpeechPlatformService
    {
        readonly ITextToSpeech _textToSpeech;

        public CustomTextToSpeechPlatformService(ITextToSpeech textToSpeech)
        {
            _textToSpeech = textToSpeech;
        }

        /// <summary>
        /// Completes when SpeakAsync completes, and its cancellation or errors surface here.
        /// </summary>
        public async Task PlatformSpeakAsync(string text, SpeechOptions options, CancellationToken cancelToken = default)
        {
            await _textToSpeech.SpeakAsync(text, options, cancelToken);
        }

    }
}
