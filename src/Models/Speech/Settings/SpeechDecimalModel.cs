/*
 * Decimal value with the words listed for it; WordsList starts empty.
 */
namespace MiroLix.Models.Speech.Settings;

public class SpeechDecimalModel
{
    public decimal DecimalValue { get; set; }
    public List<string> WordsList { get; set; } = new();
}
