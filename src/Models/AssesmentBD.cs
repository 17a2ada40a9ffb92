using SQLite;

namespace MiroLix.Models;

/// <summary>
/// Stored assessment. Crops, PartsRated and PartRatesPen hold JSON arrays, SampleTypes the
/// comma-joined list. Id is the server id (a local copy gets a clock-based id).
/// </summary>
public class AssesmentBD
{
    [PrimaryKey]
    public long Id { get; set; }
    public long TrialId { get; set; }
    public string CodeTrial { get; set; }
    public string EvNumber { get; set; }
    public DateTime EvDate { get; set; }
    public string Comment { get; set; }
    public string User { get; set; }
    public string Use { get; set; }
    public string State { get; set; }
    public int NumImages { get; set; }
    public long NumPlots { get; set; }
    public int NumPlotsWithImages { get; set; }
    public int NumPlotsWithAssessments { get; set; }
    public string SampleTypes { get; set; }
    public string PartsRated { get; set; }
    public string Crops { get; set; }
    public string PartRatesPen { get; set; }
    public long CopyId { get; set; }
    public bool CancelAssessment { get; set; }
    public bool SaveSer { get; set; }
    public bool SavePR { get; set; }
}
