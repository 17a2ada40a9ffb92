using CommunityToolkit.Maui.Core.Primitives;
using Mopups.Pages;
using Mopups.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MiroLix.Views;

public partial class PopupVideo : Mopups.Pages.PopupPage
{
	public PopupVideo()
	{
		InitializeComponent();
    }

    /// <summary>
    /// Back swaps this video popup for the options popup. Neither task is awaited, so false returns
    /// before either push or pop completes.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        ShowPop();
        MopupService.Instance.PopAsync(true);
        return false;
    }

    private async Task TryPopAsyncMopupService()
    {
        if (MopupService.Instance.PopupStack.Any())
            await MopupService.Instance.PopAsync(true);
    }

    private async Task ShowPop()
    {
        await Mopups.Services.MopupService.Instance.PushAsync(new PopupCombinationPage(),true);
    }
}
