using MiroLix.ViewModels;
using Mopups.Pages;

namespace MiroLix.Views;

public partial class PopupSelectAss : PopupPage
{
    /// <summary>
    /// The day's assessments come from the page that opened the picker: the analysis page or the
    /// trial's assessment calendar.
    /// </summary>
    public PopupSelectAss()
    {
        InitializeComponent();

        MainViewModel mainViewModel = MainViewModel.GetInstance();
        if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is AssessmentAnalysisPage)
        {
            BindingContext = mainViewModel.AssessmentAnalysis;
        }
        else
        {
            BindingContext = mainViewModel.TrialAssessments;
        }
    }
}
