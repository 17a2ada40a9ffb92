using MiroLix.ViewModels;

namespace MiroLix.Views;

public partial class TrialsPage : ContentPage
{
    /// <summary>
    /// Trial indications as the server numbers them in the trials query (indications=).
    /// </summary>
    public enum State
    {
        Insecticide = 1,
        Herbicide = 2,
        Fungicide = 3,
        Disease = 4,
        PGR = 5,
        SeedTreatment = 6,
        Variety = 7
    }

    public TrialsPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The list is filtered while the user types, as the search button does.
    /// </summary>
    void Handle_TextChanged(object sender, TextChangedEventArgs e)
    {
        MainViewModel.GetInstance().Trials?.SearchCommand.Execute(e.NewTextValue);
    }

    protected override bool OnBackButtonPressed()
    {
        // Back asks whether to exit, as the title-bar back button does.
        MainViewModel.GetInstance().Trials?.commBack.Execute(null);
        return true;
    }
}
