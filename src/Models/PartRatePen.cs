/*
 * Pairs an assessment id and a part rated id with an integer Resul.
 */
namespace MiroLix.Models;

public class PartRatePen
{
    public long IdAssessment { get; set; }
    public long IdPartRated { get; set; }
    public int Resul { get; set; }
}
