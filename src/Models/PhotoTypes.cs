/*
 * Item of PhotoTypesResponse.Photo_types: id, name and description of a photo type.
 */
namespace MiroLix.Models;

public class PhotoTypes
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
}
