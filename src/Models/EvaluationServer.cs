namespace MiroLix.Models;

public class EvaluationServer
{
    public long combination_id { get; set; }
    // A number, a numeric string or "." (missing).
    public object value { get; set; }
    public bool? Missing { get; set; }
}
