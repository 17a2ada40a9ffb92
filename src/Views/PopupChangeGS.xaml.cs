/*
 * A popup whose content and bindings all come from its XAML.
 */
using Mopups.Pages;

namespace MiroLix.Views;

public partial class PopupChangeGS : PopupPage
{
    public PopupChangeGS()
    {
        InitializeComponent();
    }
}
