/*
 * Code-behind for a Mopups popup that stops past start dates from being picked and slides the
 * popup up while an input has focus.
 */
using Mopups.Pages;

namespace MiroLix.Views;

public partial class PopupCopyAssessment : PopupPage
{
    public PopupCopyAssessment()
    {
        InitializeComponent();

        startDatePicker.MinimumDate = DateTime.Now;
    }

    private void OnEntryFocused(object sender, FocusEventArgs e)
    {
        if (sender is VisualElement entry)
        {
            var yourAbsoluteLayoutLayoutBounds = popup.Bounds;
            // Moves the popup 100 units up over 250 ms; the unfocus handler moves it back to its
            // resting offset.
            popup.TranslateTo(0, -100, 250, Easing.CubicInOut);
        }
    }

    private void OnEntryUnfocused(object sender, FocusEventArgs e)
    {
        if (sender is VisualElement entry)
        {
            popup.TranslateTo(0, 0, 250, Easing.CubicInOut);
        }
    }
}
