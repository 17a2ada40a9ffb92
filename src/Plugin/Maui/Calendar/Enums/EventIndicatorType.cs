namespace Plugin.Maui.Calendar.Enums;

/// <summary>
/// Event indicator type.
/// </summary>
public enum EventIndicatorType
{
    /// <summary>
    /// Show the event indicator as a bottom dot.
    /// </summary>
    BottomDot,

    /// <summary>
    /// Show the event indicator as a top dot.
    /// </summary>
    TopDot,

    /// <summary>
    /// Show the event indicator as background cirle.
    /// </summary>
    Background,

    /// <summary>
    /// Show the event indicator as background full.
    /// </summary>
    BackgroundFull
}
