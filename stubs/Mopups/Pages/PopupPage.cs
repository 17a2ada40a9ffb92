// Stand-in for Mopups' PopupPage: a ContentPage shown over the current page by IPopupNavigation.
namespace Mopups.Pages;

public class PopupPage : ContentPage
{
	public static readonly BindableProperty BackgroundInputTransparentProperty = BindableProperty.Create(nameof(BackgroundInputTransparent), typeof(bool), typeof(PopupPage), false);
	public static readonly BindableProperty HasSystemPaddingProperty = BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

	// Taps outside the popup pass through to the page below.
	public bool BackgroundInputTransparent
	{
		get => (bool)GetValue(BackgroundInputTransparentProperty);
		set => SetValue(BackgroundInputTransparentProperty, value);
	}

	// Pads the popup for the status and navigation bars.
	public bool HasSystemPadding
	{
		get => (bool)GetValue(HasSystemPaddingProperty);
		set => SetValue(HasSystemPaddingProperty, value);
	}
}
