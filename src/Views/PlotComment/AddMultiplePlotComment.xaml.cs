namespace MiroLix.Views.PlotComment;

public partial class AddMultiplePlotComment : Mopups.Pages.PopupPage
{
    /// <summary>
    /// The caller sets the BindingContext to an initialised AddMultiplePlotCommentViewModel.
    /// </summary>
    public AddMultiplePlotComment()
    {
        InitializeComponent();
    }
}
