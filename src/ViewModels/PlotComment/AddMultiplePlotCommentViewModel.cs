/*
 * Edits the comments of several plot and sample combinations in one popup. Init copies the items
 * from NavigationParameter into an observable collection and prefills each item's Comment from the
 * stored combination. The view edits Comment on each item. Accept writes every item back and
 * closes the popup, while cancel closes it without saving.
 */
using MiroLix.Common.Services;
using MiroLix.Models;
using MiroLix.Models.PlotComment;
using Microsoft.AppCenter.Crashes;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MiroLix.ViewModels.PlotComment;
public class AddMultiplePlotCommentViewModel : BaseViewModel
{
    private ObservableCollection<PlotCommentInitialDataModel>? _plotsComments;
    private Command? _acceptCommand;
    private Command? _cancelCommand;

    public AddMultiplePlotCommentViewModel()
    {
    }

    public ObservableCollection<PlotCommentInitialDataModel>? PlotsComments
    {
        get => this._plotsComments;
        set
        {
            this._plotsComments = value;
            this.OnPropertyChanged(nameof(PlotsComments));
        }
    }

    public ICommand AcceptCommand => this._acceptCommand ?? (this._acceptCommand = new Command(this.AcceptCommandExecute));
    public ICommand CancelCommand => this._cancelCommand ?? (this._cancelCommand = new Command(this.CancelCommandExecute));

    public override async void Init()
    {
        try
        {
            // IsBusy stays true across all the lookups, and the finally block resets it even when
            // a lookup throws.
            IsBusy = true;

            // If NavigationParameter is not such a sequence, PlotsComments keeps its previous
            // value and nothing is loaded.
            if (NavigationParameter is IEnumerable<PlotCommentInitialDataModel> plotCommentstList)
            {
                PlotsComments = new ObservableCollection<PlotCommentInitialDataModel>(plotCommentstList);
                foreach (var plotCommentData in PlotsComments)
                {
                    var combinationdb = await DataService.Instance.GetCombinationFromParams(plotCommentData.AssessmentId, plotCommentData.PartRatedId, plotCommentData.NumPlot, plotCommentData.NumSample);
                    // Items with no stored combination keep the comment they arrived with.
                    if (combinationdb != null)
                    {
                        plotCommentData.Comment = combinationdb.Comment;
                    }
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
            // Updates are awaited one after another. If one throws, the later items are not
            // written and the popup stays open.
            foreach (var plotCommentData in PlotsComments)
            {
                await DataService.Instance.UpdateCombinationComment(plotCommentData.AssessmentId, plotCommentData.PartRatedId, plotCommentData.PartRated, plotCommentData.PlotId, plotCommentData.NumPlot, plotCommentData.NumSample, plotCommentData.NumTreatment, plotCommentData.Comment);
            }
            await TryPopAsyncMopupService();
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
    }

    /// <summary>
    /// Pops the top popup, with animation, only when the Mopups stack holds at least one; with an
    /// empty stack it does nothing.
    /// </summary>
    private async Task TryPopAsyncMopupService()
    {
        if (Mopups.Services.MopupService.Instance.PopupStack.Any())
        {
            await Mopups.Services.MopupService.Instance.PopAsync(true);
        }
    }

    /// <summary>
    /// Closes the popup without writing any of the edited comments.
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
}
