/*
 * Popup page whose content comes entirely from InitializeComponent.
 */
using Mopups.Pages;

namespace MiroLix.Views.EditCombinations;

public partial class EditCombinationFilterView : PopupPage
{
    public EditCombinationFilterView()
    {
        InitializeComponent();
    }
}
