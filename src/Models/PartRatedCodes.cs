/*
 * Item of PartRatesCodesResponse.Part_rated_codes: id and code of a part rated.
 */
namespace MiroLix.Models;

public class PartRatedCodes
{
    public long Id { get; set; }
    public string Code { get; set; }
}
