/*
 * Plot of a trial (Trial.Plots), with its number, treatment number, block and column.
 */
namespace MiroLix.Models;

public class Plot
{
    public long Id { get; set; }
    public long Number { get; set; }
    public long TreatNumber { get; set; }
    public long Block { get; set; }
    public long ColumnNumber { get; set; }
}
