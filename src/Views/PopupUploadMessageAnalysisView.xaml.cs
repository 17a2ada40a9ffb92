/*
 * Popup page from the Mopups library whose constructor only loads its XAML layout.
 */
using Mopups.Pages;

namespace MiroLix.Views;

public partial class PopupUploadMessageAnalysisView : PopupPage
{
	public PopupUploadMessageAnalysisView()
	{
		InitializeComponent();
	}
}
