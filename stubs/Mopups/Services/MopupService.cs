// Stand-in for Mopups' MopupService and its popup navigation. There is no native window for a popup
// here: a pushed popup is parented to the window's page (so it finds its window and Appearing fires),
// and whoever draws the screen shows the top of PopupStack over the current page.
using Mopups.Interfaces;
using Mopups.Pages;

namespace Mopups.Services;

public static class MopupService
{
	public static IPopupNavigation Instance { get; } = new PopupNavigation();
}

public class PopupNavigation : IPopupNavigation
{
	readonly List<PopupPage> popupStack = new List<PopupPage>();

	public IReadOnlyList<PopupPage> PopupStack { get; }

	public PopupNavigation()
	{
		PopupStack = popupStack.AsReadOnly();
	}

	public Task PushAsync(PopupPage page, bool animate = true)
	{
		if (popupStack.Contains(page))
			throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
		popupStack.Add(page);
		page.Parent ??= Application.Current?.Windows.FirstOrDefault()?.Page;
		page.SendAppearing();
		return Task.CompletedTask;
	}

	public Task PopAsync(bool animate = true)
	{
		if (popupStack.Count == 0)
			throw new InvalidOperationException("PopupStack is empty");
		var page = popupStack[popupStack.Count - 1];
		popupStack.RemoveAt(popupStack.Count - 1);
		page.SendDisappearing();
		page.Parent = null;
		return Task.CompletedTask;
	}
}
