/*
 * Reply wrapper whose Organism_Codes list holds OrganismValue entries.
 */
namespace MiroLix.Models;

public class OrganismResponse
{
    public List<OrganismValue> Organism_Codes { get; set; }
}
