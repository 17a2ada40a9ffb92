/*
 * SQLite row that mirrors Trial. Its arrays are flattened to strings, and it keeps favourite and
 * position flags.
 */
using SQLite;

namespace MiroLix.Models;

/// <summary>
/// Stored trial. Crops and Organisms are comma-joined; Plots and Organism_codes hold JSON.
/// </summary>
public class TrialBD
{
    /// <summary>
    /// The trial Id is the key, so each trial has at most one stored row.
    /// </summary>
    [PrimaryKey]
    public long Id { get; set; }
    public string Code { get; set; }
    public string Title { get; set; }
    public int Year { get; set; }
    public string Use { get; set; }
    public string Crops { get; set; }
    public string Organisms { get; set; }
    public string Organism_codes { get; set; }
    public long Owner_group_id { get; set; }
    public int NumAssessments { get; set; }
    public int NumImages { get; set; }
    public int NumPlots { get; set; }
    public DateTime Latest_assessment_date { get; set; }
    public DateTime Latest_assessment_date_ignoring_samples { get; set; }
    public DateTime Latest_assessment_date_ignoring_samples_until_today { get; set; }
    public string Plots { get; set; }
    public string StringCrops { get; set; }
    public string StringOrganisms { get; set; }
    public bool IsFavorite { get; set; }
    public string IconFavorite { get; set; }
    /// <summary>
    /// Stands in for Trial.Positioning, an untyped object that has no column here.
    /// </summary>
    public bool HasPositionInfo { get; set; }
}
