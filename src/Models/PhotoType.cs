/*
 * Photo type with id, code and name, as referenced by PartRated.PhotoType.
 */
namespace MiroLix.Models;

public class PhotoType
{
    public long Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
}
