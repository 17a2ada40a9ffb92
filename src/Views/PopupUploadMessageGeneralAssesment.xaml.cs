/*
 * Mopups popup page that shows a layout defined in its paired XAML and adds no logic of its own.
 */
using MiroLix;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Mopups.Pages;

namespace MiroLix.Views;

public partial class PopupUploadMessageGeneralAssesment : PopupPage
{
	public PopupUploadMessageGeneralAssesment()
	{
		// Builds the controls declared in the XAML; skipping this call leaves the popup empty.
		InitializeComponent();
	
	}



}
