/*
 * Edits the comment of a single plot and sample combination in a popup. Init takes a
 * PlotCommentInitialDataModel from NavigationParameter and loads its stored comment into Comment,
 * which the view binds to. Accept saves Comment under the item's identifying fields and closes the
 * popup. Cancel only closes it.
 */
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Models.PlotComment;
using Microsoft.AppCenter.Crashes;
using System.Windows.Input;

namespace MiroLix.ViewModels.PlotComment;
public class AddSinglePlotCommentViewModel : BaseViewModel
{
    private string _comment = string.Empty;
    private PlotCommentInitialDataModel? _plotCommentData;
    private Command? _acceptCommand;
    private Command? _cancelCommand;

    public AddSinglePlotCommentViewModel()
    {
    }

    public string Comment
    {
        get => this._comment;
        set
        {
            this._comment = value;
            this.OnPropertyChanged(nameof(Comment));
        }
    }

    public PlotCommentInitialDataModel? PlotCommentData
    {
        get => this._plotCommentData;
        set
        {
            this._plotCommentData = value;
            this.OnPropertyChanged(nameof(PlotCommentData));
        }
    }

    public ICommand AcceptCommand => this._acceptCommand ?? (this._acceptCommand = new Command(this.AcceptCommandExecute));
    public ICommand CancelCommand => this._cancelCommand ?? (this._cancelCommand = new Command(this.CancelCommandExecute));

    public override async void Init()
    {
        try
        {
            IsBusy = true;
            // Cleared first, so a reused instance shows no leftover text when the parameter is of
            // another type or no combination is stored.
            Comment = string.Empty;
            // The as cast yields null for any other parameter type, and then no lookup is made.
            PlotCommentData = NavigationParameter as PlotCommentInitialDataModel;
            if(PlotCommentData != null)
            {
                var combinationdb = await DataService.Instance.GetCombinationFromParams(PlotCommentData.AssessmentId, PlotCommentData.PartRatedId, PlotCommentData.NumPlot, PlotCommentData.NumSample);
                if (combinationdb != null)
                {
                    Comment = combinationdb.Comment;
                }
            }
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);

        }
        finally
        {
            IsBusy = false;
        }
    }

    private async void AcceptCommandExecute()
    {
        try
        {
            // Saves the edited Comment property, not PlotCommentData.Comment. A null
            // PlotCommentData throws here, which is caught, and the popup stays open.
            await DataService.Instance.UpdateCombinationComment(PlotCommentData!.AssessmentId, 
                PlotCommentData!.PartRatedId, 
                PlotCommentData!.PartRated, 
                PlotCommentData!.PlotId,
                PlotCommentData!.NumPlot,
                PlotCommentData!.NumSample, 
                PlotCommentData!.NumTreatment, 
                Comment);

            await TryPopAsyncMopupService();
        }
        catch(Exception ex)
        {
            Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
    }

    /// <summary>
    /// Leaves without saving, so any edit to Comment is discarded.
    /// </summary>
    private async void CancelCommandExecute()
    {
        try
        {
            await TryPopAsyncMopupService();
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
    }

    /// <summary>
    /// Pops the top popup, with animation, only when the Mopups stack is not empty.
    /// </summary>
    private async Task TryPopAsyncMopupService()
    {
        if (Mopups.Services.MopupService.Instance.PopupStack.Any())
        {
            await Mopups.Services.MopupService.Instance.PopAsync(true);
        }
    }
}
