/*
 * Defines a Mopups popup page whose constructor only loads its XAML-defined content.
 */
using Microsoft.Maui.Controls;
using Mopups.Pages;
using Mopups.Animations;

namespace MiroLix.Views
{
	public partial class PopupUploadMessage : PopupPage
	{
		public PopupUploadMessage()
		{
            InitializeComponent();
		}
    }
}
