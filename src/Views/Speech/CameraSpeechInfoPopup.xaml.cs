/*
 * A popup whose content and bindings all come from its XAML.
 */
using Mopups.Pages;

namespace MiroLix.Views.Speech;

public partial class CameraSpeechInfoPopup : PopupPage
{
    public CameraSpeechInfoPopup()
    {
        InitializeComponent();
    }
}
