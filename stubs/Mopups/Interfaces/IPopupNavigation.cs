// Stand-in for Mopups' IPopupNavigation: the popup stack over the app's pages.
using Mopups.Pages;

namespace Mopups.Interfaces;

public interface IPopupNavigation
{
	// The open popups, bottom first; the last one is shown on top.
	IReadOnlyList<PopupPage> PopupStack { get; }

	Task PushAsync(PopupPage page, bool animate = true);

	Task PopAsync(bool animate = true);
}
