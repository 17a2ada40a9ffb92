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
    /// Back swaps this video popup for the options popup. The pop and then the push run in order
    /// after true is returned, so no default back handling follows.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        Dispatcher.Dispatch(async () =>
        {
            await TryPopAsyncMopupService();
            await ShowPop();
        });
        return true;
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
