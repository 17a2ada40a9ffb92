/*
 * Login page that removes spaces from the username and turns the back button into an exit prompt
 * that kills the Android process when confirmed.
 */
using MiroLix.Common;
using Android.OS;
using Application = Microsoft.Maui.Controls.Application;

namespace MiroLix.Views;

public partial class LoginPage
{
    public LoginPage()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        ExitApp();
        // True consumes the back press so the page stays; the prompt runs unawaited.
        return true;
    }

    /// <summary>
    /// Setting Text re-raises this handler, but the space-free value then stays unchanged.
    /// </summary>
    private void OnUsernameTextChanged(object sender, TextChangedEventArgs e)
    {
        ((Microsoft.Maui.Controls.Entry)sender).Text = e.NewTextValue?.Replace(" ", string.Empty);
    }

    private async Task ExitApp()
    {
        var result = await Application.Current.MainPage.CustomDisplayActionSheet("Do you want to exit the application?", "", "", "CANCEL", "EXIT");
        if (result == "EXIT")
        {
            Process.KillProcess(Process.MyPid());
        }
    }
}
