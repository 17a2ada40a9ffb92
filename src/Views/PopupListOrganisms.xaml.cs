using MiroLix.ViewModels;
using Mopups.Pages;

namespace MiroLix.Views;

public partial class PopupListOrganisms : PopupPage
{
    public PopupListOrganisms()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The chosen text goes back to the edit view model, which closes the popup.
    /// </summary>
    private async void ListSelect_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem is string itemSel)
        {
            await MainViewModel.GetInstance().EditAssessment.GoPutNewSelect(itemSel);
        }
    }

    /// <summary>
    /// Lets go of the shared view model so the closed popup no longer follows its changes.
    /// </summary>
    public void DeleteRecuses()
    {
        ListSelect.ItemSelected -= ListSelect_OnItemSelected;
        BindingContext = null;
    }
}
