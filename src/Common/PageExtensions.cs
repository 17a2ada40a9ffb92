using System.Diagnostics.CodeAnalysis;

namespace MiroLix.Common;

/// <summary>
/// These helpers always show on Application.Current.MainPage, never on the page they are called on;
/// sender is ignored. Current and MainPage must both be set when called, or a
/// NullReferenceException is thrown.
/// </summary>
public static class PageExtensions
{
    /// <summary>
    /// Displays the custom action sheet - used by maui app. Does not rely on telerik, and thus will still work
    /// when app runs offline.
    /// </summary>
    /// <returns>The custom action sheet.</returns>
    /// <param name="sender">Sender.</param>
    /// <param name="title">Title.</param>
    /// <param name="cancel">Cancel.</param>
    /// <param name="destruction">Destruction.</param>
    /// <param name="buttons">Buttons.</param>
    [SuppressMessage("Maintainability", "CA1502: Cyclomatic Complexity", Justification = "<Pending>")]
    [SuppressMessage("Style", "CC0091: Use static method", Justification = "<Pending>")]
    public static Task<string> CustomDisplayActionSheet(this Page sender, string title, string cancel, string destruction, params string[] buttons)
    {
        // MatchParent lets the sheet take the layout direction of its parent.
        return DisplayActionSheet(sender, title, cancel, destruction, FlowDirection.MatchParent, buttons);
    }

    /// <summary>
    ///  Displays a custom action sheet.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="title">Title.</param>
    /// <param name="cancel">Cancel.</param>
    /// <param name="destruction">Destruction.</param>
    /// <param name="flowDirection">Flow direction.</param>
    /// <param name="buttons">Buttons.</param>
    [SuppressMessage("Maintainability", "CA1502: Cyclomatic Complexity", Justification = "<Pending>")]
    [SuppressMessage("Style", "CC0091: Use static method", Justification = "<Pending>")]
    public static Task<string> CustomDisplayActionSheet(this Page sender, string title, string cancel, string destruction, Microsoft.Maui.FlowDirection flowDirection, params string[] buttons)
    {
        return DisplayActionSheet(sender, title, cancel, destruction, flowDirection, buttons);
    }

    /// <summary>
    /// Displays the action sheet.
    /// </summary>
    /// <returns>The action sheet.</returns>
    /// <param name="sender">Sender.</param>
    /// <param name="title">Title.</param>
    /// <param name="cancel">Cancel.</param>
    /// <param name="destruction">Destruction.</param>
    /// <param name="flowDirection">Flow direction.</param>
    /// <param name="buttons">Buttons.</param>
    private static Task<string> DisplayActionSheet(Page sender, string title, string cancel, string destruction, FlowDirection flowDirection, string[] buttons)
    {
        new Task<string>(
            delegate
            {
                return string.Empty;
            });

        // The task completes with the text of the button the user picks, so callers compare the
        // result against the same strings they passed in.
        return Microsoft.Maui.Controls.Application.Current!.MainPage!.DisplayActionSheet(title, cancel, destruction, flowDirection, buttons);
    }

    /// <summary>
    /// Display a custom alert. Used by maui app. Does not rely on telerik, and thus will still work
    /// when app runs offline.
    /// </summary>
    /// <returns>The custom display alert.</returns>
    /// <param name="sender">Sender.</param>
    /// <param name="title">Title.</param>
    /// <param name="message">Message.</param>
    /// <param name="cancel">Cancel.</param>
    [SuppressMessage("Maintainability", "CA1502: Cyclomatic Complexity", Justification = "<Pending>")]
    [SuppressMessage("Style", "CC0091: Use static method", Justification = "<Pending>")]
    public static Task CustomDisplayAlert(this Page sender, string title, string message, string cancel)
    {
        // A null accept makes MAUI show only the cancel button. The bool answer is dropped by
        // returning it as a plain Task.
        return CustomDisplayAlert(sender, title, message, null!, cancel, FlowDirection.MatchParent);
    }

    /// <summary>
    /// Display a custom alert. Used by maui app. Does not rely on telerik, and thus will still work
    /// when app runs offline.
    /// </summary>
    /// <returns>The custom display alert.</returns>
    /// <param name="sender">Sender.</param>
    /// <param name="title">Title.</param>
    /// <param name="message">Message.</param>
    /// <param name="accept">Accept.</param>
    /// <param name="cancel">Cancel.</param>
    [SuppressMessage("Maintainability", "CA1502: Cyclomatic Complexity", Justification = "<Pending>")]
    [SuppressMessage("Style", "CC0091: Use static method", Justification = "<Pending>")]
    public static Task<bool> CustomDisplayAlert(this Page sender, string title, string message, string accept, string cancel)
    {
        return CustomDisplayAlert(sender, title, message, accept, cancel, FlowDirection.MatchParent);
    }

    /// <summary>
    /// Display a custom alert. Used by maui app. Does not rely on telerik, and thus will still work
    /// when app runs offline.
    /// </summary>
    /// <returns>The custom display alert.</returns>
    /// <param name="sender">Sender.</param>
    /// <param name="title">Title.</param>
    /// <param name="message">Message.</param>
    /// <param name="cancel">Cancel.</param>
    [SuppressMessage("Maintainability", "CA1502: Cyclomatic Complexity", Justification = "<Pending>")]
    [SuppressMessage("Style", "CC0091: Use static method", Justification = "<Pending>")]
    public static Task CustomDisplayAlert(this Page sender, string title, string message, string cancel, FlowDirection flowDirection)
    {
        // Same single-button form as above, with the caller choosing the flow direction.
        return CustomDisplayAlert(sender, title, message, null!, cancel, flowDirection);
    }

    /// <summary>
    /// Display a custom alert. Used by maui app. Does not rely on telerik, and thus will still work
    /// when app runs offline.
    /// </summary>
    /// <returns>The custom display alert.</returns>
    /// <param name="sender">Sender.</param>
    /// <param name="title">Title.</param>
    /// <param name="message">Message.</param>
    /// <param name="accept">Accept.</param>
    /// <param name="cancel">Cancel.</param>
    [SuppressMessage("Maintainability", "CA1502: Cyclomatic Complexity", Justification = "<Pending>")]
    [SuppressMessage("Style", "CC0091: Use static method", Justification = "<Pending>")]
    public static Task<bool> CustomDisplayAlert(this Page sender, string title, string message, string accept, string cancel, FlowDirection flowDirection)
    {
        new Task<bool>(
            delegate
            {
                return false;
            });
        // The task completes with true when accept is tapped and false when cancel is tapped.
        return Microsoft.Maui.Controls.Application.Current!.MainPage!.DisplayAlert(title, message, accept, cancel, flowDirection);
    }
}
