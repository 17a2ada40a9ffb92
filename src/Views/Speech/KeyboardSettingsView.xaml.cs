/*
 * Hardware back runs the bound KeyboardSettingsViewModel's GoBackCommand and is consumed; with any
 * other binding context, the default back handling applies.
 */
using MiroLix.ViewModels.Speech;

namespace MiroLix.Views.Speech;

public partial class KeyboardSettingsView : ContentPage
{
    public KeyboardSettingsView()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        if (BindingContext is KeyboardSettingsViewModel viewModel)
        {
            viewModel.GoBackCommand.Execute(null);
            return true;
        }
        return false;
    }
}
