/*
 * Part rated with its code and photo type; SampleServer.part_rated uses it.
 */
namespace MiroLix.Models;

public class PartRated
{
    public long Id { get; set; }
    public string Name { get; set; }
    public PartRatedCode PartRatedCode { get; set; }
    public PhotoType PhotoType { get; set; }
}
