/*
 * SQLite row for a favorite trial; Id auto-increments, and IdTrial links the row to its trial.
 */
using SQLite;

namespace MiroLix.Models;

public class FavoriteTrialBD
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public long IdTrial { get; set; }
    public bool IsFavorite { get; set; }
    public string IconFavorite { get; set; }
}
