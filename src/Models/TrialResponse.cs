/*
 * Reply wrapper that lists trials under Trials.
 */
namespace MiroLix.Models;

public class TrialResponse
{
    public List<Trial> Trials { get; set; }
}
