namespace Plugin.Maui.Calendar.Enums;

/// <summary>
/// MonthView Unit
/// </summary>
public enum WeekViewUnit
{
    /// <summary>
    /// By default, Month is selected.
    /// </summary>
    MonthName,

    /// <summary>
    /// If number of week is selected, the month name is replaced with the week number.
    /// </summary>
    WeekNumber
}
