/*
 * Builds a popup page and, on construction, sets the camera flag on the shared main view model to
 * mark this watch-video popup.
 */
using CommunityToolkit.Maui.Core.Primitives;
using Mopups.Pages;

namespace MiroLix.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PopupWatchVideo : Mopups.Pages.PopupPage
{
	public PopupWatchVideo()
	{
		InitializeComponent();

        // The flag is set only after InitializeComponent has loaded the page's XAML.
        MiroLix.ViewModels.MainViewModel.GetInstance().Camera.isPopupWatchVideo = true;
	}
}
