/*
 * Reply wrapper that holds a list of SampleServer items under samples.
 */
namespace MiroLix.Models;

public class SampleServerResponse
{
    public List<SampleServer> samples { get; set; }
}
