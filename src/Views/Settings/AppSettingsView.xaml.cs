/*
 * Settings page that sends hardware back presses to its view model's GoBackCommand.
 */
using MiroLix.ViewModels.Settings;          // ✅ Required for binding context
using Microsoft.Maui.Controls;

namespace MiroLix.Views.Settings
{
    public partial class AppSettingsView : ContentPage
    {
        public AppSettingsView()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is AppSettingsViewModel vm)
            {
                vm.GoBackCommand.Execute(null);
                // True marks the press handled, so MAUI skips its own back navigation.
                return true;
            }
            return false;
        }
    }
}
