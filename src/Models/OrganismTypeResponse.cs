/*
 * Reply wrapper that lists organism types as OrganismTypeValue items under Organisms.
 */
namespace MiroLix.Models;

public class OrganismTypeResponse
{
    public List<OrganismTypeValue> Organisms { get; set; }
}
