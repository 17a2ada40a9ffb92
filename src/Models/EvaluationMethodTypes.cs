/*
 * One evaluation method type: its id, its name and a longer description.
 */
namespace MiroLix.Models;

public class EvaluationMethodTypes
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
}
