/*
 * A page whose layout and bindings are all defined in its XAML.
 */
namespace MiroLix.Views;

public partial class SettingView : ContentPage
{
    public SettingView()
    {
        InitializeComponent();
    }
}
