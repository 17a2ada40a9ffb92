/*
 * Mopups popup page whose constructor builds the UI declared in its XAML markup.
 */
namespace MiroLix.Views
{
	public partial class PopupUploadMessageAnalysis : global::Mopups.Pages.PopupPage
	{
		public PopupUploadMessageAnalysis()
		{
			InitializeComponent();
		}
	}
}
