namespace Plugin.Maui.Calendar.Enums;

/// <summary>
/// WeekLayout
/// </summary>
public enum WeekLayout
{
    /// <summary>
    /// Week
    /// </summary>
    Week,

    /// <summary>
    /// TwoWeek
    /// </summary>
    TwoWeek,

    /// <summary>
    /// Month
    /// </summary>
    Month
}
