/*
 * Result of checking typed input: whether it is valid, and the entry text.
 */
namespace MiroLix.Models;

public class CheckValueModel
{
    public bool IsValidValue { get; set; }
    public string NewEntryString { get; set; }
}
