/*
 * Reply wrapper that lists rating types under Rating_types.
 */
namespace MiroLix.Models;

public class RatingTypeResponse
{
    public List<RatingTypeValue> Rating_types { get; set; }
}
