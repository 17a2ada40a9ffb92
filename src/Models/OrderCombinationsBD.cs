using SQLite;

namespace MiroLix.Models;

// Local order of a combination, one row per IdCombination.
public class OrderCombinationsBD
{
    [PrimaryKey]
    public long IdCombination { get; set; }
    public long AssessmentId { get; set; }
    public long InternalOrder { get; set; }
    public long ServerOrder { get; set; }
}
