/*
 * Item of OrganismResponse.Organism_Codes: its id, code and scientific name.
 */
namespace MiroLix.Models;

public class OrganismValue
{
    public long Id { get; set; }
    public string code { get; set; }
    public string Scientific_name { get; set; }
}
