/*
 * Each time the binding context becomes a SpeechCommandEditionViewModel, that view model receives
 * the MicrophoneEllipses element. Hardware back then runs its GoBackCommand and is consumed. With
 * any other binding context, back falls through to the default handling.
 */
using MiroLix.ViewModels.Speech;

namespace MiroLix.Views.Speech;

public partial class SpeechCommandEditionView : ContentPage
{
    public SpeechCommandEditionView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The view model animates the microphone circle while it hears sound.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (BindingContext is SpeechCommandEditionViewModel viewModel)
        {
            viewModel.SetViewElements(MicrophoneEllipses);
        }
    }

    protected override bool OnBackButtonPressed()
    {
        if (BindingContext is SpeechCommandEditionViewModel viewModel)
        {
            viewModel.GoBackCommand.Execute(null);
            return true;
        }
        return false;
    }
}
