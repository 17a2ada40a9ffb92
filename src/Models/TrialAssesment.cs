/*
 * Reply wrapper that lists a trial's assessments under Trial_assessments.
 */
namespace MiroLix.Models;

public class TrialAssesment
{
    public List<Assesment> Trial_assessments { get; set; }
}
