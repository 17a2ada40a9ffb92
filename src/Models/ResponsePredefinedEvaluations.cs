/*
 * Reply wrapper that lists the predefined evaluations and their combinations.
 */
namespace MiroLix.Models;

public class ResponsePredefinedEvaluations
{
    public List<PredefinedEvaluations> PredefinedEvaluations { get; set; }
}
