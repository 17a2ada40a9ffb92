/*
 * Defines a SQLite row that stores the speech action dictionaries as one serialized string under a
 * GUID key.
 */
using SQLite;

namespace MiroLix.Models.Database;

public class SpeechActionDictionariesDb
{
    public SpeechActionDictionariesDb()
    {
        Id = Guid.NewGuid();
    }

    /// <summary>
    /// Filled with a new GUID by the constructor, so a new row never needs a key assigned by hand.
    /// </summary>
    [PrimaryKey]
    public Guid Id { get; set; }

    public string SerializedData { get; set; }
}
