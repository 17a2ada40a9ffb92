/*
 * Declares an empty internal class whose only member is a parameterless constructor.
 */
namespace MiroLix.Services.Speech;

internal class SpeechSettingsManager
{
    public SpeechSettingsManager()
    {
    }
}
