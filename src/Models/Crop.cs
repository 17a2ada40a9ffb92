/*
 * Crop as received: its type name, its variety, its growth-stage range from GsFrom to GsTo, and
 * the organisms on it.
 */
namespace MiroLix.Models;

public class Crop
{
    public long Id { get; set; }
    public CropTypeValue CropType { get; set; }
    public string Variety { get; set; }
    public string GsFrom { get; set; }
    public string GsTo { get; set; }
    public Organism[] Organisms { get; set; }

    public class CropTypeValue
    {
        public string Name { get; set; }
    }
}
