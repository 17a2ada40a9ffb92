/*
 * Holds the keyboard option that is kept in its serialized stored form.
 */
namespace MiroLix.Models.Database;

public class KeyboardSettingsDataDbModel
{
    public bool IsNextCommandVerticalOrientation { get; set; }
}
