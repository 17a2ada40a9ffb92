/*
 * Id and code of a part rated, as held by PartRated.PartRatedCode.
 */
namespace MiroLix.Models;

public class PartRatedCode
{
    public long Id { get; set; }
    public string Code { get; set; }
}
