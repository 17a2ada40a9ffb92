/*
 * A Mopups popup page whose layout comes entirely from its XAML.
 */
using Mopups.Pages;

namespace MiroLix.Views;

public partial class AlertUpdatePopup : PopupPage
{
    public AlertUpdatePopup()
	{
		// Builds the controls declared in XAML before the popup is shown.
		InitializeComponent();
	}
}
