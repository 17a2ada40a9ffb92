using SQLite;

namespace MiroLix.Models;

/// <summary>
/// Sample row (one photo or evaluation of a plot, part rated and sample number), stored in the
/// Sample table. Rows are found by TrialId, AssessmentId, PlotNumber, SampleNumber and
/// PartRatedId; Combinations holds the JSON values.
/// </summary>
public class Sample
{
    /// <summary>
    /// "trial-assessment-plot-sample-partRated", the form DataService.DeleteSampleId splits; it
    /// also names the uploaded image.
    /// </summary>
    [Ignore]
    public string Id => $"{TrialId}-{AssessmentId}-{PlotNumber}-{SampleNumber}-{PartRatedId}";
    public long TrialId { get; set; }
    public long AssessmentId { get; set; }
    public long PlotId { get; set; }
    public long PlotNumber { get; set; }
    public long SampleNumber { get; set; }
    public long TreatNumber { get; set; }
    public long Block { get; set; }
    public long ColumnNumber { get; set; }
    public string PartRated { get; set; }
    public int PartRatedId { get; set; }
    public long NumSamplePr { get; set; }
    public string Combinations { get; set; }
    public bool forUpload { get; set; }
    public string ImageLocal { get; set; }
    public string ImageLocalLow { get; set; }
    public string ImageUpload { get; set; }
    public string DegreesImage { get; set; }
    public double? Altitude { get; set; }
    public double Longitude { get; set; }
    public double Latitud { get; set; }
    public string Comment { get; set; }
}
