/*
 * A popup whose content and bindings all come from its XAML.
 */
using Mopups.Pages;

namespace MiroLix.Views;

public partial class PopupAssCombination : PopupPage
{
    public PopupAssCombination()
    {
        InitializeComponent();
    }
}
