/*
 * Pairs a decimal value with an IsDecimalValue flag from a conversion.
 */
namespace MiroLix.Models.Speech.Settings;

public class ConvertToDecimalResultModel
{
    public decimal DecimalValue { get; set; }
    public bool IsDecimalValue { get; set; }
}
