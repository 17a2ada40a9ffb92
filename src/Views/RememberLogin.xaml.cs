namespace MiroLix.Views;

public partial class RememberLogin : ContentPage
{
	public RememberLogin()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Returning true suppresses the default back action, so only PopAsync navigates.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Navigate back to the previous page
        Navigation.PopAsync();

        // Return true to indicate that the back button was handled
        return true;
    }
}
