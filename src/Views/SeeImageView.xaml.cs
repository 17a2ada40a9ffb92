/*
 * A page whose layout and bindings are all defined in its XAML.
 */
namespace MiroLix.Views;

public partial class SeeImageView : ContentPage
{
    public SeeImageView()
    {
        InitializeComponent();
    }
}
