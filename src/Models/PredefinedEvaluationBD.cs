/*
 * SQLite row for one predefined evaluation. It keeps the ids chosen for crop, organism, method,
 * rating type, part rated and photo type, and the text shown for each of them.
 */
using SQLite;

namespace MiroLix.Models;

/// <summary>
/// Predefined evaluation added to an assessment while offline, kept until it is posted to the
/// server. Id is a local clock-based id.
/// </summary>
public class PredefinedEvaluationBD
{
    /// <summary>
    /// Primary key of the table, so no two stored evaluations can share an Id.
    /// </summary>
    [PrimaryKey]
    public int Id { get; set; }
    public long AssessmentId { get; set; }
    public long TrailId { get; set; }
    public long CropId { get; set; }
    public string NameCrop { get; set; }
    public long OrganismId { get; set; }
    public long OrganisCode { get; set; }
    public long Organism_type { get; set; }
    public string Organism { get; set; }
    public long EvalMethodId { get; set; }
    public long RatinTypeId { get; set; }
    public long PartRatedId { get; set; }
    public long PartRatedCodeId { get; set; }
    public long PhotoTypeId { get; set; }
    public long SampleSize { get; set; }
    public long SubsampleNumber { get; set; }
    public string RatingType { get; set; }
    public string Class { get; set; }
    public string Meethod { get; set; }
    public string Rated { get; set; }
    public string PhotoType { get; set; }
    public string Size { get; set; }
    public string Entrytext { get; set; }
    public string GsFrom { get; set; }
    public string GsTo { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// Not a column ([Ignore]), only computed for display. Organism and Size are joined with no
    /// separator, and the other parts follow after slashes. For example, Organism "A", Size "5",
    /// RatingType "r", Meethod "m", Class "c", PhotoType "p" and Rated "d" give "A5/r/m/c/p/d". A
    /// null part adds nothing.
    /// </summary>
    [Ignore]
    public string DisplayData => $"{Organism}{Size}/{RatingType}/{Meethod}/{Class}/{PhotoType}/{Rated}";
}
