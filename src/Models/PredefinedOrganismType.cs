/*
 * Organism type of a predefined combination, with names and GS from/to codes.
 */
namespace MiroLix.Models;

public class PredefinedOrganismType
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string CompleteName { get; set; }
    public string GsFromCode { get; set; }
    public string GsToCode { get; set; }
}
