/*
 * Defines a SQLite row for keyboard settings: a GUID key plus one serialized data string.
 */
using SQLite;

namespace MiroLix.Models.Database;

public class KeyboardSettingsDb
{
    public KeyboardSettingsDb()
    {
        Id = Guid.NewGuid();
    }

    /// <summary>
    /// Filled with a new GUID in the constructor, so two new instances never share a key.
    /// </summary>
    [PrimaryKey]
    public Guid Id { get; set; }
    public string SerializedData { get; set; }
}
