/*
 * Evaluation method type, by id and name, as a combination holds it.
 */
namespace MiroLix.Models;

public class EvalMethodType
{
    public long Id { get; set; }
    public string Name { get; set; }
}
