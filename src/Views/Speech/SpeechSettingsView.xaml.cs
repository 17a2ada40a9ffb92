/*
 * Page that sends hardware back presses to its bound view model's go-back command.
 */
using MiroLix.ViewModels.Speech;

namespace MiroLix.Views.Speech;

public partial class SpeechSettingsView : ContentPage
{
    public SpeechSettingsView()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        if (BindingContext is SpeechSettingsViewModel viewModel)
        {
            viewModel.GoBackCommand.Execute(null);
            // Returning true marks the press as handled, so the platform skips its own back
            // navigation.
            return true;
        }
        return false;
    }
}
