/*
 * Gives the popup page a parameterless constructor that only builds its XAML-defined layout.
 */
using MiroLix.Models.Combinations;
using MiroLix.Services.Combinations.Library;
using Mopups.Pages;
using Mopups.Services;
using MiroLix.ViewModels;

namespace MiroLix.Views.EditCombinations;

public partial class EditCombinationView : PopupPage
{
	public EditCombinationView()
	{
		// Creates the XAML-declared elements, so named controls exist only after this call.
		InitializeComponent();
	}
}
