/*
 * Named organism code; Trial.Organism_codes holds an array of these.
 */
namespace MiroLix.Models;

public class OrganismCodes
{
    public string Name { get; set; }
}
