namespace MiroLix.Models;

/// <summary>
/// One element of a stored values JSON array: {"id":..,"value":..,"missing":true}.
/// </summary>
public class CombinationValue
{
    public long Id { get; set; }
    public decimal? Value { get; set; }
    public bool? Missing { get; set; }
}
