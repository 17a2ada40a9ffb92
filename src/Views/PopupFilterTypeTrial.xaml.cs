using Mopups.Pages;


namespace MiroLix.Views;

public partial class PopupFilterTypeTrial : PopupPage
{
    public PopupFilterTypeTrial()
	{
		InitializeComponent();
	}

	private void toggledTraining(object sender, ToggledEventArgs e)
	{
		// Turning off the last active type switches it back on, so one type always stays selected;
		// the re-raised Toggled carries true and does nothing.
		if (e.Value == false && !SMixed.IsToggled && !SAssessment.IsToggled)
		{
			STraining.IsToggled = true;
		}
	}
	private void toggledAssessment(object sender, ToggledEventArgs e)
	{
		if (e.Value == false && !SMixed.IsToggled && !STraining.IsToggled)
		{
			SAssessment.IsToggled = true;
		}
	}

	private void toggledMixed(object sender, ToggledEventArgs e)
	{
		if (e.Value == false && !SAssessment.IsToggled && !STraining.IsToggled)
		{
			SMixed.IsToggled = true;
		}
	}

	private void OnEntryFocused(object sender, FocusEventArgs e)
	{
		if (sender is VisualElement entry) // Prüfen, ob eine VisualElement fokussiert wurde
		{

			// Animation, um das gesamte StackLayout nach oben zu verschieben
			var layoutBounds = popup.Bounds;
			// Shifting up by its own Y puts the popup's top edge at the page top while an editor
			// has focus.
			popup.TranslateTo(0, -layoutBounds.Y, 250, Easing.CubicInOut); // Animation nach oben
		}
	}

	private void OnEntryUnfocused(object sender, FocusEventArgs e)
	{
		if (sender is VisualElement entry) // Prüfen, ob eine VisualElement fokussiert wurde
		{
			// Animation, um das gesamte StackLayout nach unten zu verschieben
			popup.TranslateTo(0, 0, 250, Easing.CubicInOut);  // Animation zurück zur ursprünglichen Position
		}
	}

}
