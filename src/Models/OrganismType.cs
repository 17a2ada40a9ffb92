/*
 * Organism type used by Organism.OrganismType: a name plus a numeric Indication.
 */
namespace MiroLix.Models;

public class OrganismType
{
    public string Name { get; set; }
    public long Indication { get; set; }
}
