/*
 * Hardware back runs the bound SpeechConfigActionsViewModel's GoBackCommand and is consumed; with
 * any other binding context, the default back handling applies.
 */
using MiroLix.ViewModels.Speech;

namespace MiroLix.Views.Speech;

public partial class SpeechConfigActionsView : ContentPage
{
    public SpeechConfigActionsView()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        if (BindingContext is SpeechConfigActionsViewModel viewModel)
        {
            viewModel.GoBackCommand.Execute(null);
            return true;
        }
        return false;
    }
}
