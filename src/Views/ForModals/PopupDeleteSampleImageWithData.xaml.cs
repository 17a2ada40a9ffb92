/*
 * A popup whose content and bindings all come from its XAML.
 */
using Mopups.Pages;

namespace MiroLix.Views.ForModals;

public partial class PopupDeleteSampleImageWithData : PopupPage
{
    public PopupDeleteSampleImageWithData()
    {
        InitializeComponent();
    }
}
