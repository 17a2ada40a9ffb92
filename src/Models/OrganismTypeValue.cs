/*
 * Item of OrganismTypeResponse.Organisms, with short and complete names and GS from/to codes.
 */
namespace MiroLix.Models;

public class OrganismTypeValue
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string Complete_name { get; set; }
    public string Gs_from_code { get; set; }
    public string Gs_to_code { get; set; }
}
