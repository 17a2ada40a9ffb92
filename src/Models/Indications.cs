/*
 * Pairs a numeric Code with a Name.
 */
namespace MiroLix.Models;

public class Indications
{
    public long Code { get; set; }
    public string Name { get; set; }
}
