/*
 * Steps the assessment editor back through a trial's plots, and lets the user jump to another
 * plot, resize the photo carousel, or move one plot's data and images onto another plot.
 * CommandPrevPlot saves the open combination and copies the current plot's number, block, column
 * and id into the shared fields NumPlotCom, numBlock, numColumnNumber and plotId. One Order...Prev
 * method then moves those fields according to the data-entry order in the app settings, and the
 * editor reloads for the chosen plot. GoChangePlot and GoMovePlot pick a plot from an action sheet
 * whose entries begin with the plot number, and both save the open combination first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

using MiroLix.Common;
using MiroLix.Models;
using MiroLix.Models.AppSettings;
using MiroLix.Models.Enum;

namespace MiroLix.ViewModels;

public partial class EditAssessmentViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Steps back one position in within-block order, where columns run inside each block: the
    /// column drops by one, and from column 1 it wraps to maxColumnNumber of the previous block. It
    /// relies on numBlock, numColumnNumber and maxColumnNumber having been set by CommandPrevPlot.
    /// </summary>
    public void OrderReplicatesPrev()
    {
        bool exitLoop = false;
        // Example: block 2, column 1 with maxColumnNumber 5 becomes block 2→1, column 5; block 1,
        // column 1 returns at once, so the plot fields stay unchanged.
        if (numColumnNumber > 1)
            numColumnNumber--;
        else
        if (numBlock > 1)
        {
            numBlock--;
            numColumnNumber = maxColumnNumber;
        }
        else
            return;
        // The sorted list is only used for the lookup and for the fallback below; the first plot
        // whose block and column both match wins.
        var list = trial.Plots.OrderBy(p => (p.Block, p.ColumnNumber)).ToList();
        foreach (Plot _plot in list)
        {
            if (_plot.Block == numBlock && _plot.ColumnNumber == numColumnNumber)
            {
                NumPlotCom = _plot.Number;
                numBlock = _plot.Block;
                numColumnNumber = _plot.ColumnNumber;
                plotId = _plot.Id;
                NumSampCom = 1;
                exitLoop = true;
                break;
            }
        }
        // When no plot sits at the new block/column, which can happen in an incomplete grid, the
        // first plot in block-then-column order is chosen instead; numBlock and numColumnNumber
        // keep the unmatched position.
        if (!exitLoop)
        {
            NumPlotCom = list[0].Number;
            plotId = list[0].Id;
            NumSampCom = 1;
            NumSampCom = 1;
        }

    }

    /// <summary>
    /// Across-blocks counterpart of OrderReplicatesPrev: the block moves first, and the column
    /// changes only when wrapping past block 1.
    /// </summary>
    public void OrderAcrossBlocksPrev()
    {
        bool exitLoop = false;
        // Example: block 1, column 3 with maxBlock 4 becomes column 2, block 4; block 1, column 1
        // returns without change.
        if (numBlock > 1)
        {
            numBlock--;
        }
        else
         if (numColumnNumber > 1)
        {
            numColumnNumber--;
            numBlock = maxBlock;
        }
        else
            return;

        // Sorting by column and then block gives the fallback below the first plot of column
        // order.
        var list = trial.Plots.OrderBy(p => (p.ColumnNumber, p.Block)).ToList();
        foreach (Plot _plot in list)
        {
            if (_plot.Block == numBlock && _plot.ColumnNumber == numColumnNumber)
            {
                NumPlotCom = _plot.Number;
                numBlock = _plot.Block;
                numColumnNumber = _plot.ColumnNumber;
                plotId = _plot.Id;
                NumSampCom = 1;
                exitLoop = true;
                break;
            }
        }
        if (!exitLoop)
        {
            NumPlotCom = list[0].Number;
            plotId = list[0].Id;
            NumSampCom = 1;
            NumSampCom = 1;
        }
    }

    public async Task CommandPrevPlot()
    {
        try
        {
            // ChangeCombination blocks re-entry while a previous navigation is still saving or
            // loading, so a second tap returns at once; it is cleared on success and in the catch
            // block.
            if (ChangeCombination) { 
                return; 
            }
            ChangeCombination = true;
            await SaveCurrentCombinationsToDb(EditCombinationsData);
            // The grid limits and the starting position come from the combination data just saved,
            // so the Order methods start from the plot the editor shows.
            maxBlock = EditCombinationsData.PlotsMaxBlock;
            maxColumnNumber = EditCombinationsData.PlotsMaxColumnNumber;
            NumPlotCom = EditCombinationsData.CurrentCombinations.CurrentPlot.Number;
            numBlock = EditCombinationsData.CurrentCombinations.CurrentPlot.Block;
            numColumnNumber = EditCombinationsData.CurrentCombinations.CurrentPlot.ColumnNumber;
            TreatmentCom = EditCombinationsData.CurrentCombinations.CurrentPlot.TreatNumber;
            plotId = EditCombinationsData.CurrentCombinations.CurrentPlot.Id;
            NumSampCom = 1;
            AppSettingsDataModel _appSett = await _appSettingsService.GetAppSettings();
            // Treatment-number order does not depend on the block/column layout, so it runs even
            // when maxBlock or maxColumnNumber is zero.
            if (_appSett.OrderDataEntry == OrderDataEntryEnum.GrowingTreatmentNumber)
            {
                OrderTreatmentNumberPrev();
            }
            else
            {
                // Block- and column-based orders need both maxima above zero; otherwise the code
                // falls back to plot-number order, which is also the default for unlisted
                // settings.
                if (maxBlock > 0 && maxColumnNumber > 0)
                {
                    switch (_appSett.OrderDataEntry)
                    {
                        case OrderDataEntryEnum.GrowingPlotNumber:
                            OrderNumPlotPrev();
                            break;
                        case OrderDataEntryEnum.GrowingTreatmentNumber:
                            OrderTreatmentNumberPrev();
                            break;
                        case OrderDataEntryEnum.AcrossBlocks:
                            OrderAcrossBlocksPrev();
                            break;
                        case OrderDataEntryEnum.WithinBlocks:
                            OrderReplicatesPrev();
                            break;
                        case OrderDataEntryEnum.SerpentineAcrossBlocks:
                            OrderSerpentineAcrossPrev();
                            break;
                        case OrderDataEntryEnum.SerpentineWithinBlocks:
                            OrderSerpentineReplicatesPrev();
                            break;
                        default:
                            OrderNumPlotPrev();
                            break;
                    }
                }
                else
                    OrderNumPlotPrev();
            }
            // Whichever Order method ran has left the target plot in NumPlotCom and reset
            // NumSampCom to 1, so the editor opens the first sample of that plot.
            long numPl = NumPlotCom;
            long numSmp = NumSampCom;
            await LoadEditCombinationDataFromPlotAndSample(EditCombinationsData, numPl, numSmp);
            ChangeCombination = false;
            UpdateEditCombinationGridValues();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Crashes.TrackError(ex);
            // Resetting the flag here keeps a failed navigation from blocking all later ones.
            ChangeCombination = false;
        }
    }
    /// <summary>
    /// Returns the Id of the first plot with this number, or 0 when no plot matches or the lookup
    /// throws; callers cannot tell these two cases apart.
    /// </summary>
    public long GetPlotId(long numPlot)
    {
        try
        {
            foreach (Plot _plot in trial.Plots.OrderBy(p => p.Number).ToList())
                if (_plot.Number == numPlot)
                    return _plot.Id;
            return 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Crashes.TrackError(ex);
            return 0;
        }
    }
    public async Task GoChangeSizeCar()
    {
        // The current icon name acts as the mode flag: the enter-full-screen icon means the
        // carousel is in split view and is about to fill the page.
        if (ImageFullScreen == "ic_fullscreen.png")
        {
            ImageFullScreen = "ic_fullscreen_exit.png";
            RowCarrusel = "0";
            RowSpanCarrusel = "2";
            // The page view's height is preferred, and the main page's height is used when no page
            // view is set; Convert.ToInt16 rounds the double height to a whole number.
            if (_pageView != null)
                SizePhoto = Convert.ToInt16(_pageView.Height);
            else
                SizePhoto = Convert.ToInt16(Application.Current.MainPage.Height);
            SizeData = 0;
        }
        else
        {
            ImageFullScreen = "ic_fullscreen.png";
            RowCarrusel = "1";
            RowSpanCarrusel = "1";
            if (_pageView != null)
            {
                // Split view gives the photo half the height minus 50 and the data area half plus
                // 50; for a height of 800 that is 350 and 450.
                SizePhoto = Convert.ToInt16(_pageView.Height) / 2 - 50;
                SizeData = Convert.ToInt16(_pageView.Height) / 2 + 50;
            }
            else
            {
                SizePhoto = Convert.ToInt16(Application.Current.MainPage.Height) / 2 - 50;
                SizeData = Convert.ToInt16(Application.Current.MainPage.Height) / 2 + 50;
            }
        }
        // The carousel is rebuilt so the images take the new size.
        await AddDataCarosuel();
    }
    public async Task GoChangePlot()
    {
        try
        {
            List<string> lstPlotTrat = new List<string>();
            // Each entry reads like "12 (Treat. number: 3)"; the plot number is later read back
            // from this text.
            foreach (Plot _plot in trial.Plots.OrderBy(p => p.Number).ToList())
                lstPlotTrat.Add(_plot.Number.ToString() + " (Treat. number: " + _plot.TreatNumber.ToString() + ")");
            string action = await Application.Current.MainPage.CustomDisplayActionSheet("Select Plot number:", "Cancel", null, lstPlotTrat.ToArray());
            // Cancelling leaves the open combination unsaved and unchanged.
            if (action == null || action == "Cancel")
                return;
            await SaveCurrentCombinationsToDb(EditCombinationsData);
            // Everything before the last "(" is the plot number, so "12 (Treat. number: 3)" gives
            // "12"; the chosen plot opens at sample 1.
            int pos = action.LastIndexOf("(");
            string numPl = action.Substring(0, pos).Trim();
            await LoadEditCombinationDataFromPlotAndSample(EditCombinationsData, long.Parse(numPl), 1);
            UpdateEditCombinationGridValues();

        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.CustomDisplayAlert("Error select plot", ex.Message, "ACCEPT");
            Crashes.TrackError(ex);
        }
    }
    public async Task GoMovePlot()
    {
        try
        {
            // The plot moved is the one the editor shows, with the values typed on it.
            await SaveCurrentCombinationsToDb(EditCombinationsData);
            // The source plot is the one the editor shows, taken from the combination data after
            // the save.
            NumPlotCom = EditCombinationsData.CurrentCombinations.CurrentNumPlotCom;
            // Combinations that are already uploaded are not written again here.
            if (!IsUpload)
            {
                // The record is built from the current editor state; the flags are read into it
                // before they are reset below.
                CombinationsBD combination = new CombinationsBD()
                {
                    AssessmentId = Assesment.Id,
                    NumSample = NumSampCom,
                    NumPlot = NumPlotCom,
                    NumTreatment = TreatmentCom,
                    PlotId = GetPlotId(numPlotCom),
                    PartRateId = partRatesId,
                    PartRated = ssuPR,
                    IsImage = IsImage,
                    IsUpload = IsUpload,
                    Combination = GetCombinationsGrid()
                };
                IsImage = false;
                IsUpload = false;
                // "[]" is an empty grid, so only a grid with values is stored, added to the
                // organism data and saved as sample data.
                if (combination.Combination != "[]")
                {
                    await dataService.InserOrReplaceCombination(combination);
                    AddDataOrganimsComb(SuuPR);
                    await SaveCombintationSample(combination.Combination.Replace(":.0", ":0"));
                }
            }

            List<string> lstPlotTrat = new List<string>();
            // Candidate targets are the other plots that have a sample marked for upload, listed
            // in plot-number order.
            foreach (Plot _plot in trial.Plots.OrderBy(p => p.Number).ToList())
                if (_samples.Find(x => x.PlotNumber == _plot.Number && x.forUpload) != null)
                    if (_plot.Number != NumPlotCom && _samples.Find(z => z.PlotNumber == _plot.Number && z.forUpload) != null)
                        lstPlotTrat.Add(_plot.Number.ToString() + " (Treat. number: " + _plot.TreatNumber.ToString() + ")");
            string action = await Application.Current.MainPage.CustomDisplayActionSheet("Select Plot where to paste current Plot data&image:", "Cancel", null, lstPlotTrat.ToArray());
            if (action == null || action == "Cancel")
                return;
            int pos = action.LastIndexOf("(");
            string numPSt = action.Substring(0, pos).Trim();
            // The target sample and the target's stored combinations are read before anything is
            // overwritten, so the user can be warned about losing them.
            Sample _toSample = _samples.Find(y => y.PlotNumber == long.Parse(numPSt) && y.forUpload);
            List<CombinationsBD> lstSampleCom = await dataService.GetValuesCombination(Assesment.Id, ssuPR, long.Parse(numPSt));
            if (_toSample != null)
            {
                // A stored combination longer than three characters counts as an existing
                // evaluation, which rules out an empty "[]".
                bool exitsImEval = false;
                if (lstSampleCom != null)
                    foreach (CombinationsBD _comb in lstSampleCom)
                    {
                        if (_comb.Combination != null)
                        {
                            if (_comb.Combination.Length > 3)
                                exitsImEval = true;
                        }
                    }
                // The target counts as holding data when it has more than three combinations, a
                // real image name (not empty and not noimages.png), or a stored evaluation;
                // answering "No" aborts before anything is copied.
                if ((_toSample.Combinations.Count() > 3 ||
                    (_toSample.ImageLocal != null && _toSample.ImageLocal.ToLower() != "noimages.png" && _toSample.ImageLocal != "")) | exitsImEval)
                    if (!await Application.Current.MainPage.CustomDisplayAlert("", "Selected Plot has already images or evaluations that will be lost.\nDo you want to continue?", "Yes", "No"))
                        return;
            }

            // The source plot's combinations and its upload samples with a real image are what get
            // moved.
            List<CombinationsBD> lstCombCop = await dataService.GetValuesCombination(Assesment.Id, ssuPR, NumPlotCom);
            List<Sample> sampCop = _samples.FindAll(y => y.PlotNumber == NumPlotCom && y.forUpload && y.ImageLocal != null && y.ImageLocal.ToLower() != "noimages.png");
            long movPlot = 0;
            long movSample = 0;
            if (lstCombCop != null)
            {
                // Each combination keeps its Id and sample data but takes the target plot's
                // number, id and treatment, and replaces the original record.
                foreach (CombinationsBD _comb in lstCombCop)
                {
                    var _newComb = new CombinationsBD();
                    _newComb.NumPlot = _toSample.PlotNumber;
                    _newComb.PlotId = _toSample.PlotId;
                    _newComb.NumTreatment = _toSample.TreatNumber;
                    movPlot = _toSample.PlotNumber;
                    movSample = _comb.NumSample;
                    _newComb.Id = _comb.Id;
                    _newComb.AssessmentId = _comb.AssessmentId;
                    _newComb.Combination = _comb.Combination.Replace(":.0", ":0");
                    _newComb.IsImage = _comb.IsImage;
                    _newComb.IsUpload = _comb.IsUpload;
                    _newComb.NumSample = _comb.NumSample;
                    _newComb.PartRateId = _comb.PartRateId;
                    _newComb.PartRated = _comb.PartRated;
                    await dataService.ReplaceCombination(_newComb, _comb);
                }
                // Each image sample is rebuilt for the target plot and replaces the source sample;
                // the carousel is refreshed after every replacement.
                foreach (Sample _sampA in sampCop)
                {
                    Sample _newSample = new Sample();
                    _newSample.PlotId = _toSample.PlotId;
                    _newSample.PlotNumber = _toSample.PlotNumber;
                    _newSample.TreatNumber = _toSample.TreatNumber;
                    _newSample.TrialId = _sampA.TrialId;
                    _newSample.AssessmentId = _sampA.AssessmentId;
                    _newSample.ImageLocal = _sampA.ImageLocal;
                    _newSample.ImageLocalLow = _sampA.ImageLocalLow;
                    _newSample.ImageUpload = _sampA.ImageUpload;
                    _newSample.PartRated = _sampA.PartRated;
                    _newSample.SampleNumber = _sampA.SampleNumber;
                    _newSample.Combinations = _sampA.Combinations;
                    _newSample.PartRatedId = _sampA.PartRatedId;
                    _newSample.forUpload = _sampA.forUpload;
                    movPlot = _toSample.PlotNumber;
                    movSample = _sampA.SampleNumber;

                    await dataService.ReplaceSample(_newSample, _sampA);
                    await AddDataCarosuel();
                }
                // movPlot and movSample hold the last moved item, an image sample when there was
                // one, and the editor then switches to that plot and sample.
                if (movPlot != 0 && movSample != 0)
                {
                    await ChangePlot(movPlot, movSample);
                    await LoadEditCombinationDataFromPlotAndSample(EditCombinationsData, movPlot, movSample);
                    UpdateEditCombinationGridValues();
                }
                // When the source had no images, the target's old images are deleted so they do
                // not stay beside the moved evaluations; on Android the local file is removed too.
                if (sampCop == null || sampCop.Count < 1)
                {
                    List<Sample> sampDel = _samples.FindAll(y => y.PlotNumber == long.Parse(numPSt) && y.forUpload && y.ImageLocal != null && y.ImageLocal.ToLower() != "noimages.png");
                    foreach (Sample _sampDel in sampDel)
                    {
                        await dataService.DeleteImageSample(_sampDel.ImageLocal, false);
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                            if (File.Exists(_sampDel.ImageLocal))
                                File.Delete(_sampDel.ImageLocal);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure during the move is shown to the user and reported to crash tracking;
            // items replaced before the failure stay replaced.
            await Application.Current.MainPage.CustomDisplayAlert("Error select plot", ex.Message, "ACCEPT");
            Crashes.TrackError(ex);
        }
    }
}
