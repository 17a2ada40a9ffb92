/*
 * Ties a plot and a part rated to an order number and to the evaluations recorded for them.
 */
namespace MiroLix.Models;

// One sample of GET /info/samples_decimal/.
public class SampleServer
{
    public long order { get; set; }
    public Plot plot { get; set; }
    public PartRated part_rated { get; set; }
    public List<EvaluationServer> evaluations { get; set; }
}
