/*
 * Platform audio cues and device checks: beeps, headset detection and device language.
 */
using System.Threading.Tasks;

namespace MiroLix.Interfaces.Speech
{
    public interface ISpeechPlatformService
    {
        Task PlayBeep();
        Task PlayErrorBeep();
        bool GetIfHeadsetsAreConnected();
        string GetCurrentDeviceLanguage();
    }
}
