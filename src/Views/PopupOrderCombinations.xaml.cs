/*
 * Popup page that loads its XAML layout, then calls the main view model's accessor.
 */
using MiroLix.ViewModels;

using Mopups.Pages;

namespace MiroLix.Views;

public partial class PopupOrderCombinations : PopupPage
{
    public PopupOrderCombinations()
    {
        InitializeComponent();
        // The returned instance is discarded, so only the call itself matters here.
        var _ = MainViewModel.GetInstance();
    }
}
