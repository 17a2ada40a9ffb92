/*
 * Speech status paired with a callback that takes a SpeechResetStatusModel.
 */
using MiroLix.Models.Speech.Enum;

namespace MiroLix.Models.Speech;

public class SpeechResetStatusModel
{
    public SpeechStatusTypeEnum SpeechStatus { get; set; }
    public Action<SpeechResetStatusModel> ActionResetSpeechStatus { get; set; }
}
