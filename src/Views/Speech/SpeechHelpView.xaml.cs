/*
 * Hardware back runs the bound SpeechHelpViewModel's GoBackCommand and is consumed; with any other
 * binding context, the default back handling applies.
 */
using MiroLix.ViewModels.Speech;

namespace MiroLix.Views.Speech;

public partial class SpeechHelpView : ContentPage
{
    public SpeechHelpView()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        if (BindingContext is SpeechHelpViewModel viewModel)
        {
            viewModel.GoBackCommand.Execute(null);
            return true;
        }
        return false;
    }
}
