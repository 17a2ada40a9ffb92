namespace MiroLix.Models;

/// <summary>
/// Growth-stage change waiting to be posted. Type is "Crop" (OrganismId 0) or "Organism"
/// (CropId 0); rows are keyed in the queries by AssessmentId, CropId and OrganismId.
/// </summary>
public class GSChangesBD
{
    public long AssessmentId { get; set; }
    public long CropId { get; set; }
    public long OrganismId { get; set; }
    public string Type { get; set; }
    public string Gs_from { get; set; }
    public string Gs_to { get; set; }
}
