using Microsoft.Maui.Controls.Xaml;

namespace MiroLix.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class LoginPage : Microsoft.Maui.Controls.ContentPage
    { 
    }
}
