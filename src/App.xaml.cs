/*
 * Starts the app locked to the light theme and chooses the first page from stored credentials. A
 * saved user name and password lead to the trials page after logging in through the shared main
 * view model. Otherwise the login page is shown.
 */
using MiroLix.Helpers;
using MiroLix.ViewModels;
using MiroLix.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;

namespace MiroLix
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            Current.UserAppTheme = AppTheme.Light;
            // Re-applies the light theme on every system theme change, so a switch to dark never
            // takes effect.
            RequestedThemeChanged += (s, e) => { Current.UserAppTheme = AppTheme.Light;};

            string UserName = "";
            string password = "";
                        
            if (Preferences.ContainsKey("UserName"))
            {
                UserName = Preferences.Get("UserName", "");
            }
            password = SecureStorage.Default.GetAsync("Password").Result ?? "";

            // A missing key from either source leaves an empty string, which sends the user to the
            // login page.
            if(UserName != "" && password != "")
            {
                GoTrialPage(UserName, password);
            }
            else
            {
                MainPage = new NavigationPage(new LoginPage()) { BarBackgroundColor = ResourceHelper.GetResource<Color>("PrimarySelravanColor") };
            }
            

            SetBinding(Page.TitleProperty, new Binding("Trials"));
        }

        private void GoTrialPage(string UserN, string pass)
        {
            MainViewModel main = MainViewModel.GetInstance();
            // Credentials are passed to the login view model before the trials view model and page
            // are created.
            main.Login.Login(UserN, pass);
            main.Trials = new TrialsViewModel();
            MainPage = new NavigationPage(new TrialsPage()) { BarBackgroundColor = ResourceHelper.GetResource<Color>("PrimarySelravanColor") };
        }

        protected override void OnStart()
        {
            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
        }
    }
}
