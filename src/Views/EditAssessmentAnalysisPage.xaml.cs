namespace MiroLix.Views;

public partial class EditAssessmentAnalysisPage : ContentPage
{
	public EditAssessmentAnalysisPage()
	{
        InitializeComponent();
        // Hides the default back button; on iOS the title bar supplies its own.
        NavigationPage.SetHasBackButton(this, false);
    }
}
