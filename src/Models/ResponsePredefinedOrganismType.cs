/*
 * Reply wrapper that lists predefined organism types under Organisms.
 */
namespace MiroLix.Models;

public class ResponsePredefinedOrganismType
{
    public List<PredefinedOrganismType> Organisms { get; set; }
}
