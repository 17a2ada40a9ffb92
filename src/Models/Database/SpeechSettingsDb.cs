/*
 * SQLite row holding serialized data; each new instance gets a new random Guid key.
 */
using SQLite;

namespace MiroLix.Models.Database;

public class SpeechSettingsDb
{
    public SpeechSettingsDb()
    {
        Id = Guid.NewGuid();
    }

    [PrimaryKey]
    public Guid Id { get; set; }
    public string SerializedData { get; set; }
}
