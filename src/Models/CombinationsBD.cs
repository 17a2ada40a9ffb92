namespace MiroLix.Models;

/// <summary>
/// Stored values of one plot sample for one part rated. Rows are keyed in the queries by
/// AssessmentId, PartRateId, NumPlot and NumSample; Combination is the JSON
/// [{"id","value","missing"}]. Id has no key attribute, as rows are added with InsertOrReplace
/// without an Id.
/// </summary>
public class CombinationsBD
{
    public long Id { get; set; }
    public long AssessmentId { get; set; }
    public long PlotId { get; set; }
    public long NumPlot { get; set; }
    public long NumSample { get; set; }
    public long NumTreatment { get; set; }
    public long PartRateId { get; set; }
    public string PartRated { get; set; }
    public string Combination { get; set; }
    public bool IsImage { get; set; }
    public bool IsUpload { get; set; }
    public string Comment { get; set; }
    public long InternalOrder { get; set; }
    public long ServerOrder { get; set; }
}
