namespace Plugin.Maui.Calendar.Enums;

/// <summary>
/// List of days title max length
/// </summary>
public enum DaysTitleMaxLength
{
    /// <summary>
    /// Day title with a length of one char
    /// </summary>
    OneChar = 1,

    /// <summary>
    /// Day title with a length of two chars
    /// </summary>
    TwoChars = 2,

    /// <summary>
    /// Day title with a length of three chars
    /// </summary>
    ThreeChars = 3,
}
