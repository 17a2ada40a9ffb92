/*
 * Reply wrapper that carries a list of Indications items.
 */
namespace MiroLix.Models;

public class OrganismIndicationResponse
{
    public List<Indications> Indications { get; set; }
}
