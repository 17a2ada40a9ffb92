using MiroLix.ViewModels;

namespace MiroLix.Views;

public partial class EditAssessmentAnalysisPage : ContentPage
{
	public EditAssessmentAnalysisPage()
	{
        InitializeComponent();
        // Hides the default back button; on iOS the title bar supplies its own.
        NavigationPage.SetHasBackButton(this, false);
        MainViewModel.GetInstance().EditAssessmentAnalysis.GetGrid(plotTrainGrid);
    }

    /// <summary>
    /// The plot inside the two-way scroll view has no size of its own; it takes the visible area.
    /// </summary>
    private void PlotScrollView_OnSizeChanged(object sender, EventArgs e)
    {
        plotView.WidthRequest = PlotScrollView.Width;
        plotView.HeightRequest = PlotScrollView.Height;
    }
}
