/*
 * Id and code of a rating type, as PredefinedCombination.Rating_type holds it.
 */
namespace MiroLix.Models;

public class RatingType
{
    public long Id { get; set; }
    public string Code { get; set; }
}
