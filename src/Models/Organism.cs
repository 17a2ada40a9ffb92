/*
 * Organism with its type, a GsFrom–GsTo range and its combinations.
 */
namespace MiroLix.Models;

public class Organism
{
    public long Id { get; set; }
    public OrganismType OrganismType { get; set; }
    public string GsFrom { get; set; }
    public string GsTo { get; set; }
    public Combination[] Combinations { get; set; }
}
