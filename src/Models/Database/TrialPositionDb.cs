/*
 * SQLite row per trial, keyed by TrialId, holding its coordinates and flags for whether a position
 * exists or must still be set.
 */
using SQLite;

namespace MiroLix.Models.Database;

public class TrialPositionDb
{
    [PrimaryKey]
    public long TrialId { get; set; }
    public bool TrialNeedsSetPosition { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Altitude { get; set; }
    public bool HasPositionInfo { get; set; }
}
