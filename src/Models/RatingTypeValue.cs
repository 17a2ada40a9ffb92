/*
 * Item of RatingTypeResponse.Rating_types: its id, code and description.
 */
namespace MiroLix.Models;

public class RatingTypeValue
{
    public long Id { get; set; }
    public string Code { get; set; }
    public string Description { get; set; }
}
