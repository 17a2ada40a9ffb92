/*
 * Wrapper whose Evaluation_method_types list holds the evaluation method types.
 */
namespace MiroLix.Models;

public class EvaluationMethodTypeResponse
{
    public List<EvaluationMethodTypes> Evaluation_method_types { get; set; }
}
