/*
 * Reply wrapper that lists part rated codes under Part_rated_codes.
 */
namespace MiroLix.Models;

public class PartRatesCodesResponse
{
    public List<PartRatedCodes> Part_rated_codes { get; set; }
}
