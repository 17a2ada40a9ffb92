using MiroLix.Models.Speech.Enum;

namespace MiroLix.Models.Speech.Settings;

/// <summary>
/// Carries the result of one recognized utterance: result kind, action, navigation type, raw text,
/// numeric value, value kind, navigation step and error text.
/// </summary>
public class SpeechRecognitionResult
{
    public SpeechResultTypeEnum ResultType { get; set; }
    public SpeechActionTypeEnum ActionType { get; set; }
    public SpeechActionNavigationTypeEnum ActionNavigationType { get; set; }
    public string TextRecognition { get; set; }
    /// <summary>
    /// The value is a decimal, while NavigationValue is an int.
    /// </summary>
    public decimal NumberValue { get; set; }
    public SpeechValueTypeEnum ValueType { get; set; }
    public string ErrorText { get; set; }
    public int NavigationValue { get; set; }
}
