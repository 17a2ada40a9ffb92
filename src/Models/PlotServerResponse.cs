/*
 * Reply with a success flag and a list of Plot items.
 */
namespace MiroLix.Models;

public class PlotServerResponse
{
    public bool success { get; set; }
    public List<Plot> plots { get; set; }
}
