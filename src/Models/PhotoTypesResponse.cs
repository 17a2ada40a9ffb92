/*
 * Reply wrapper that lists photo types under Photo_types.
 */
namespace MiroLix.Models;

public class PhotoTypesResponse
{
    public List<PhotoTypes> Photo_types { get; set; }
}
