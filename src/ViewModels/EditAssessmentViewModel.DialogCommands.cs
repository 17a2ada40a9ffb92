/*
 * Lets the user switch between sample groups (SSU/PR) on an assessment, works out which plot and
 * sample to edit next, and drives the Yes/No/OK buttons of the upload dialogs. ComChangeSuuPr
 * stores the grid being edited before it switches groups, then UpdateChangeSuuPr picks a plot and
 * sample and hands them to ChangePlot. The upload commands share IndListAss, ListAssessment,
 * IsSamplesUpload and typeUploadIV to step through the assessments of a trial. A samples pass runs
 * first, then a pass over general images and videos. In "ALL" mode, NextTrialUpload and
 * NextTrialUploadGeneralViews move on to the next trial in AllListAssessment; otherwise the flow
 * ends in SeeUploadMen or SeeUploadMenGeneralViews. Open popups are tracked through the Mopups
 * PopupStack, and a command only moves on when that stack allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System.ComponentModel;
using MiroLix.Common.Services;
using MiroLix.Models;
using MiroLix.Common;
using MiroLix.Models.EditCombinations;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using System.Drawing;
using Environment = System.Environment;
using MiroLix.Views;
using MiroLix.Interfaces;
using MiroLix.Models.AppSettings;
using Newtonsoft.Json;

using Mopups.Services;
using MiroLix.Common.Interfaces;
using Color = Microsoft.Maui.Graphics.Color;
using Mopups.Interfaces;
using Application = Microsoft.Maui.Controls.Application;
using Assesment = MiroLix.Models.Assesment;

namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns true when, for every sample group, every plot of the trial has at least
        /// SamplesPlot samples with that plot number and part-rated id. For example, with
        /// SamplesPlot 3 and plot 102 holding only 2 matching samples, the result is false.
        /// </summary>
        public bool IsComplentsSamplesPlots()
        {
            // A missing assessment or group list counts as incomplete. An empty group list skips
            // the loops and returns true.
            if (DateAssessment == null || DateAssessment.GroupsSamplesPLot == null)
                return false;

            foreach (var gropSP in DateAssessment.GroupsSamplesPLot)
            {
                long maxSP = gropSP.SamplesPlot;
                foreach (var plot in this.trial.Plots.OrderBy(p => p.Number).ToList())
                {

                    // _samples is only checked inside the loops, so with no groups or no plots the
                    // method returns true even when _samples is null.
                    if (_samples == null) return false;

                    // The first shortfall ends the scan, so the plot ordering above does not
                    // change the result, only how soon it is found.
                    if (_samples.FindAll(x => x.PlotNumber == plot.Number && x.PartRatedId == gropSP.IdPartRated).Count < maxSP)
                    {
                        return false;
                    }

                }
            }

            return true;
        }



        /// <summary>
        /// Thin async entry point that delegates to ComChangeSuuPr.
        /// </summary>
        public async Task CommandChangeSuuPr()
        {
            await ComChangeSuuPr();
        }


        /// <summary>
        /// At most one popup, the top one, is closed with animation before the camera opens, so the
        /// camera page is not left under a dialog.
        /// </summary>
        public async Task CommandGoCamera()
        {

            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(true);

            }

            await GoToCamera();
        }


        /// <summary>
        /// Shows the group names, then, unless the current data is marked for upload, stores or
        /// deletes the combination being edited under the old group before switching to the chosen
        /// one. Errors are logged and reported to App Center and are not rethrown.
        /// </summary>
        public async Task ComChangeSuuPr()
        {
            try
            {

                if (dateAssessment.GroupsSamplesPLot != null)
                {
                    List<String> stringList = new List<String>();
                    foreach (var gropSP in dateAssessment.GroupsSamplesPLot)
                    {
                        stringList.Add(gropSP.PartRates);

                    }

                    // The sheet lists the PartRates names in GroupsSamplesPLot order, and the
                    // returned string is the chosen name.
                    var action = await Application.Current.MainPage.CustomDisplayActionSheet("Select SSU/PR:", "Cancel", null, stringList.ToArray());

                    // Cancelling or dismissing leaves the current group and the unsaved grid
                    // untouched.
                    if (action == null || action == "Cancel")
                    {

                        return;
                    }


                    if (!IsUpload)
                    {




                        // The snapshot still uses ssuPR and partRatesId of the group being left,
                        // because the new selection is only applied further down.
                        var combination = new CombinationsBD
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
                        // The flags are cleared only after they have been copied into the
                        // snapshot, so the stored row keeps the values of the sample just edited.
                        IsImage = false;
                        IsUpload = false;


                        // A grid text of exactly "[]" removes any stored row for this assessment,
                        // plot, sample and group instead of inserting an empty one.
                        if (combination.Combination != "[]")
                        {
                            await dataService.InserOrReplaceCombination(combination);

                            AddDataOrganimsComb(SuuPR, false);
                            // Rewrites ":.0" to ":0" before saving the sample, so a fragment such
                            // as "\"v\":.0" is stored as "\"v\":0".
                            await SaveCombintationSample(combination.Combination.Replace(":.0", ":0"));
                            await AddDataCarosuel();


                        }
                        else
                        {
                            await dataService.DeleteCombintationSampleBD(combination, Assesment.Id, numPlotCom, NumSampCom, partRatesId);
                        }

                        // Once _mensajeCompletedPlots is set, this completed-plots check is
                        // skipped.
                        if (!_mensajeCompletedPlots)
                        {
                            await SeeCompletedPlot();
                        }
                    }

                    // The chosen name is applied here. UpdateChangeSuuPr then resolves the group
                    // whose PartRates equals SuuPR and repositions the plot and sample.
                    AddDataOrganimsComb(action, true);
                    await UpdateChangeSuuPr();


                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }





        }

        /// <summary>
        /// Picks the plot and sample to open for the current group. By default it opens the sample
        /// after the last stored combination of that group. When automatic control is on and that
        /// sample passes the group's maximum, it looks for the first empty slot instead. Errors are
        /// logged and reported, not rethrown.
        /// </summary>
        public async Task UpdateChangeSuuPr()
        {
            try
            {

                List<CombinationsBD> listComb = await dataService.GetCombinationBD(Assesment.Id);
                foreach (var gropSP in DateAssessment.GroupsSamplesPLot)
                {
                    // If no group name equals SuuPR, numMaxSample and partRatesId keep their
                    // earlier values.
                    if (gropSP.PartRates == SuuPR)
                    {
                        numMaxSample = gropSP.SamplesPlot;
                        partRatesId = gropSP.IdPartRated;

                    }
                }

                List<MiroLix.Models.Plot> plotsList = this.trial.Plots.OrderBy(p => p.Number).ToList();

                // These defaults of plot 1, sample 1 and treatment 0 are replaced by the first
                // plot by number just below.
                NumPlotCom = 1;
                NumSampCom = 1;
                TreatmentCom = 0;
                if (plotsList != null)
                {
                    NumPlotCom = plotsList[0].Number;
                    plotId = plotsList[0].Id;
                    TreatmentCom = plotsList[0].TreatNumber;
                }


                // Rows are not sorted here, so the last matching row in the order the data service
                // returns wins. For example, if that row is plot 101, sample 2, the result is plot
                // 101, sample 3.
                foreach (var itemComb in listComb)
                {
                    if (itemComb.PartRateId == partRatesId)
                    {
                        NumPlotCom = itemComb.NumPlot;
                        NumSampCom = itemComb.NumSample + 1;
                        TreatmentCom = itemComb.NumTreatment;
                        plotId = itemComb.PlotId;
                        partRatesId = itemComb.PartRateId;
                    }
                }

                
                var appS = await _appSettingsService.GetAppSettings();

                isAuto = appS.AutomaticControlSamplesPerPlot;
                // Example: max 2 per plot and the last stored row at sample 2 gives NumSampCom 3,
                // which is over the limit. The search below then starts at plot 1 by number.
                if (isAuto && numMaxSample < NumSampCom)
                {
                    bool isSelected = false;
                    foreach (var plot in plotsList)
                    {
                        for (long nSam = 1; nSam <= numMaxSample; nSam++)
                        {
                            // A stored combination counts only when its text is longer than 3
                            // characters, so a "[]" grid is treated as empty.
                            var isCombS = listComb.FindAll(x => x.NumPlot == plot.Number && x.PartRateId == partRatesId && x.NumSample == nSam && x.Combination.Length > 3);
                            // A slot is filled by either a sample not flagged forUpload or a
                            // stored combination. For example, with max 2, plot 101 full and plot
                            // 102 holding only sample 1, the choice is plot 102, sample 2.
                            var isSamplePlot = _samples.FindAll(x => x.PlotNumber == plot.Number && x.SampleNumber == nSam && x.PartRatedId == partRatesId && !x.forUpload).Any() ||
                            isCombS.Any();

                            if (!isSamplePlot)
                            {
                                NumPlotCom = plot.Number;
                                plotId = plot.Id;
                                NumSampCom = nSam;
                                TreatmentCom = plot.TreatNumber;

                                isSelected = true;
                                break;
                            }
                        }
                        if (isSelected) break;
                    }

                    // When every slot is filled, editing goes back to the first plot, sample 1.
                    if (!isSelected)
                    {
                        NumPlotCom = plotsList[0].Number;
                        plotId = plotsList[0].Id;
                        NumSampCom = 1;
                        TreatmentCom = plotsList[0].TreatNumber;
                    }
                }
                
                // ChangePlot receives the plot and sample chosen above and loads them into the
                // editor.
                await ChangePlot(numPlotCom, numSampCom);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Looks across every group, not just the current one, for the first empty slot: groups in
        /// list order, then plots by number, then samples 1 to SamplesPlot. It switches the editor
        /// to that slot. If none is empty, it may announce completion and opens the lowest stored
        /// plot and sample.
        /// </summary>
        public async Task ChangeSuuPrIncomp(string stSSU)
        {
            try
            {

                if (dateAssessment.GroupsSamplesPLot != null)
                {
                    List<CombinationsBD> listComb = await dataService.GetCombinationBD(Assesment.Id);
                    // The tuple sort orders by plot and then by sample, so listComb[0] at the end
                    // is the lowest plot and sample.
                    listComb = listComb.OrderBy(x => (x.NumPlot, x.NumSample)).ToList();
                    List<MiroLix.Models.Plot> plotsList = this.trial.Plots.OrderBy(p => p.Number).ToList();

                    foreach (var gropSP in DateAssessment.GroupsSamplesPLot)
                    {
                        foreach (var plot in plotsList)
                        {
                            for (long nSam = 1; nSam <= gropSP.SamplesPlot; nSam++)
                            {

                                var isCombS = listComb.FindAll(x => x.NumPlot == plot.Number && x.PartRateId == gropSP.IdPartRated && x.NumSample == nSam && x.Combination.Length > 3);
                                // Despite its name, isSamplePlot is true when the slot is empty,
                                // meaning there is no sample not flagged forUpload and no
                                // combination longer than 3 characters.
                                var isSamplePlot = _samples.FindAll(x => x.PlotNumber == plot.Number && x.SampleNumber == nSam && x.PartRatedId == gropSP.IdPartRated && !x.forUpload).Count == 0 && isCombS.Count == 0;

                                if (isSamplePlot)
                                {
                                    // The group is switched before the position fields are set,
                                    // and the method returns right after ChangePlot, so only the
                                    // first empty slot is used.
                                    AddDataOrganimsComb(gropSP.PartRates, false);
                                    NumPlotCom = plot.Number;
                                    plotId = plot.Id;
                                    NumSampCom = nSam;
                                    TreatmentCom = plot.TreatNumber;
                                    partRatesId = gropSP.IdPartRated;



                                    await ChangePlot(numPlotCom, numSampCom);
                                    
                                    return;
                                }

                            }
                        }
                    }

                    // The flag is set only after ShowMessageComplete agrees and the alert is
                    // shown, so later calls skip the alert.
                    if (!_mensajeCompletedPlots)
                    {
                        if (await ShowMessageComplete())
                        {
                            _mensajeCompletedPlots = true;
                            await Application.Current.MainPage.CustomDisplayAlert("Complete samples", "All the plots and their samples are completed", "Accept");

                        }

                    }

                    // Reached when every slot of every group is filled, and it opens the first
                    // stored combination after sorting.
                    await ChangePlot(listComb[0].NumPlot, listComb[0].NumSample);

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }




        /// <summary>
        /// Each command getter in this block builds a new Command every time it is read. The
        /// Command wraps an async lambda that awaits the named method.
        /// </summary>
        public ICommand ButCommandCancelGs
        {
            get
            {
                return new Command(
                    async () => { await CommandCancelGs(); }
                    );
            }
        }


        public ICommand ButCommandChangeGS
        {
            get
            {
                return new Command(
                    async () => { await CommandChangeGS(); }
                    );
            }
        }



        public ICommand ButCommandYesUploadEditAssessment
        {
            get
            {
                return new Command(
                    async () => { await CommandYesUploadEditAssessment(); }
                    );
            }
        }

        public ICommand ButCommandNoUploadEditAssessment
        {
            get
            {
                return new Command(
                    async () => { await CommandNoUploadEditAssessment(); }
                    );
            }
        }

        public ICommand ButCommandYesUploadGeneralEdit
        {
            get
            {
                return new Command(
                    async () => { await CommandYesUploadGeneralEdit(); }
                    );
            }
        }

        public ICommand ButCommandYesUploadEdit
        {
            get
            {
                return new Command(
                    async () => { await CommandYesUploadEdit(); }
                    );
            }
        }

        /// <summary>
        /// Binds to CommandNoUploadEditCompRep, which only closes the dialog when RepeatMessage is
        /// set.
        /// </summary>
        public ICommand ButCommandNoUploadEditCompRep
        {
            get
            {
                return new Command(
                    async () => { await CommandNoUploadEditCompRep(); }
                    );
            }
        }

        public ICommand ButCommandOkDialog
        {
            get
            {
                return new Command(
                    async () => { await CommandOkDialog(); }
                    );
            }
        }

        public ICommand ButCommandSeeValues
        {
            get
            {
                return new Command(
                    async () => { await CommandSeeValues(); }
                    );
            }
        }


        /// <summary>
        /// Despite its name, this property binds to CommandNoUploadEditGeneral, the variant for
        /// general images and videos.
        /// </summary>
        public ICommand ButCommandNoUploadEdit
        {
            get
            {
                return new Command(
                    async () => { await CommandNoUploadEditGeneral(); }
                    );
            }
        }


        public ICommand ButCommandYesUpload
        {
            get
            {
                return new Command(
                    async () => { await CommandYesUpload(); }
                    );
            }
        }


        public ICommand ButCommandNoUpload
        {
            get
            {
                return new Command(
                    async () => { await CommandNoUpload(); }
                    );
            }
        }




        /// <summary>
        /// Stores EditCombinationsData through SaveCurrentCombinationsToDb. Failures are logged and
        /// reported to App Center instead of being thrown to the caller.
        /// </summary>
        public async Task SaveCombination()
        {

            try
            {


                await SaveCurrentCombinationsToDb(EditCombinationsData);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }



        /// <summary>
        /// Uploads everything and marks the upload dialog as no longer shown, but does not pop any
        /// open popup itself.
        /// </summary>
        public async Task CommandYesUpload()
        {

            IsYesEdit = false;

            await UploadAll();
            if (MopupService.Instance.PopupStack.Count >= 1)
            {
                isPopopUploadDelete = false;
            }


        }

        /// <summary>
        /// Uploads the general images of the assessment being edited, then closes the top popup.
        /// </summary>
        public async Task CommandYesUploadEditAssessment()
        {
            IndicatorMessageEdit = true;

            IsYesEdit = false;
            await UploadGeneralImage();


            if (MopupService.Instance.PopupStack.Count > 0)
            {
                isPopopUploadDelete = false;
                await MopupService.Instance.PopAsync(true);
            }


        }

        public async Task CommandNoUploadEditAssessment()
        {


            if (MopupService.Instance.PopupStack.Count > 0)
            {
                isPopopUploadDelete = false;
                await MopupService.Instance.PopAsync(true);
            }

        }

        /// <summary>
        /// Yes answer during the general images and videos pass. It uploads for the current
        /// assessment, closes the dialog and advances IndListAss. It then opens the next assessment
        /// that has media, moves to the next trial in "ALL" mode, or shows the final upload view.
        /// </summary>
        public async Task CommandYesUploadGeneralEdit()
        {

            IndicatorMessageEdit = true;


            // The upload uses the assessment at IndListAss, so the index must still point at the
            // one the dialog was about.
            if (ListAssessment != null && ListAssessment.Count > IndListAss)
            {
                await UploadGeneralImage(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id, CodePopup);
            }

            IndicatorMessageEdit = false;



            if (MopupService.Instance.PopupStack.Count > 0)
            {
                isPopopUploadDelete = false;
                await MopupService.Instance.PopAsync(true);
            }



            // Example: with 3 assessments and IndListAss 0, the index becomes 1 and the search
            // below starts at the second assessment.
            IndListAss++;



            if (ListAssessment != null && ListAssessment.Count > IndListAss)
            {


                // While the samples pass is active, remaining assessments are not scanned for
                // media here. Only "ALL" mode moves on to the next trial.
                if (IsSamplesUpload)
                {
                    IndicatorMessageEdit = false;

                    if (AllListAssessment != null && typeUploadIV == "ALL")
                    {

                        await NextTrialUploadGeneralViews();

                        IndicatorMessageEdit = false;
                    }
                    return;
                }




                // Skips assessments for which ExitImgVidGeneral returns false. The first one that
                // returns true gets its upload dialog opened through goUploadImaVidGenAssessment.
                while (ListAssessment.Count > IndListAss)
                {
                    if (await ExitImgVidGeneral(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id))
                    {
                        await goUploadImaVidGenAssessment(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].CodeTrial, ListAssessment[IndListAss].EvNumber);
                        return;
                    }

                    IndListAss++;
                }

                if (AllListAssessment != null && typeUploadIV == "ALL")
                {

                    await NextTrialUploadGeneralViews();

                    IndicatorMessageEdit = false;


                }
                else
                {
                    await SeeUploadMenGeneralViews();

                    IndicatorMessageEdit = false;
                }

            }
            else
            {
                // The list is used up while the samples pass was active, so the pass switches to
                // general media. The flag is cleared and the scan restarts at index 0.
                if (IsSamplesUpload)
                {
                    IsSamplesUpload = false;
                    IndListAss = 0;

                    while (ListAssessment.Count > IndListAss)
                    {
                        if (await ExitImgVidGeneral(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id))
                        {
                            await goUploadImaVidGenAssessment(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].CodeTrial, ListAssessment[IndListAss].EvNumber);
                            IndicatorMessageEdit = false;
                            return;
                        }

                        IndListAss++;
                    }



                    if (AllListAssessment != null && typeUploadIV == "ALL")
                    {
                        await NextTrialUploadGeneralViews();
                        IndicatorMessageEdit = false;
                    }
                    else
                    {
                        await SeeUploadMenGeneralViews();
                        IndicatorMessageEdit = false;
                    }

                    return;
                }

                // The final step runs only when no popup is left open.
                if (MopupService.Instance.PopupStack.Count < 1)
                {
                    if (AllListAssessment != null && typeUploadIV == "ALL")
                    {

                        await NextTrialUploadGeneralViews();

                        IndicatorMessageEdit = false;


                    }
                    else
                    {
                        await SeeUploadMenGeneralViews();
                    }
                }
                IndicatorMessageEdit = false;
            }
        }


        /// <summary>
        /// Yes answer in the edit upload dialog. It uploads the samples of IdTrial and IdAssessment
        /// during the samples pass, or otherwise the general images of the current assessment. It
        /// then advances through assessments or trials much like CommandYesUploadGeneralEdit, but
        /// without incrementing IndListAss.
        /// </summary>
        public async Task CommandYesUploadEdit()
        {

            IsYesEdit = false;

            VisibleChecImg = false;

            IndicatorMessageEdit = true;


            if (IsSamplesUpload)
            {
                var samples = await dataService.GetSamplesBD(IdTrial, IdAssessment);

                await UploadAll(IdAssessment, samples);
            }
            else if (ListAssessment != null && ListAssessment.Count > IndListAss)
            {
                await UploadGeneralImage(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id, CodePopup);
            }

            IndicatorMessageEdit = false;


            // In "ASSESSMENT" mode the method stops right after the upload, so the popup stays
            // open and no further assessment is visited.
            if (typeUploadIV == "ASSESSMENT") { return; }

            if (MopupService.Instance.PopupStack.Count > 0)
            {
                isPopopUploadDelete = false;
                await MopupService.Instance.PopAsync(true);
            }



            if (ListAssessment != null && ListAssessment.Count > IndListAss)
            {


                // During the samples pass, the samples dialog opens for the assessment still at
                // the current index.
                if (IsSamplesUpload)
                {
                    await GoUploadSamplesAssessment(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id, ListAssessment[IndListAss].CodeTrial, ListAssessment[IndListAss].EvNumber);
                    return;
                }




                // The first assessment from the current index for which ExitImgVidGeneral returns
                // true ends the method without opening anything. Only when none returns true does
                // it go on to the next trial or the summary.
                while (ListAssessment.Count > IndListAss)
                {
                    if (await ExitImgVidGeneral(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id))
                    {

                        return;
                    }

                    IndListAss++;
                }

                if (AllListAssessment != null && typeUploadIV == "ALL")
                {
                    await NextTrialUpload();
                }
                else
                {
                    await SeeUploadMen();
                }

            }
            else
            {
                // Switches from the samples pass to general media by clearing IsSamplesUpload and
                // scanning again from index 0.
                if (IsSamplesUpload)
                {
                    IsSamplesUpload = false;
                    IndListAss = 0;

                    while (ListAssessment.Count > IndListAss)
                    {
                        if (await ExitImgVidGeneral(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id))
                        {
                            return;
                        }

                        IndListAss++;
                    }

                    if (AllListAssessment != null && typeUploadIV == "ALL")
                    {
                        await NextTrialUpload();
                    }
                    else
                    {
                        await SeeUploadMen();
                    }
                    return;
                }
                if (MopupService.Instance.PopupStack.Count < 1)
                {
                    if (AllListAssessment != null && typeUploadIV == "ALL")
                    {

                        await NextTrialUpload();


                    }
                    else if (IsYesEdit == false)
                    {
                        await SeeUploadMen();
                    }
                }
            }
        }

        /// <summary>
        /// Closes the dialog and clears the dialog flags. It then pops the current page without
        /// animation and asks the MainViewModel singleton to show the trial's assessments, in that
        /// order.
        /// </summary>
        public async Task CommandOkDialog()
        {



            await TryPopAsyncMopupService();

            IsOkEdit = false;

            IsYesEdit = true;
            isPopupInfo = false;
            MainViewModel mainViewModel = MainViewModel.GetInstance();
            await Application.Current.MainPage.Navigation.PopAsync(false);
            mainViewModel.GoTrialAssessmentsViewModel();

        }

        /// <summary>
        /// Clears the same dialog flags as CommandOkDialog but stays on this page and opens the
        /// sample details.
        /// </summary>
        public async Task CommandSeeValues()
        {



            await TryPopAsyncMopupService();

            IsOkEdit = false;
            IsYesEdit = true;
            isPopupInfo = false;




            //Load the sample detail page
            GoSamplesDetails();
        }

        /// <summary>
        /// With RepeatMessage set, No only closes the dialog. Otherwise it runs the full
        /// skip-and-advance flow of CommandNoUploadEdit.
        /// </summary>
        public async Task CommandNoUploadEditCompRep()
        {
            if (RepeatMessage)
            {


                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    isPopopUploadDelete = false;
                    await MopupService.Instance.PopAsync(true);
                }
            }
            else
            {
                await CommandNoUploadEdit();
            }
        }

        /// <summary>
        /// No answer for the samples dialog. It closes the popup, skips the current assessment and
        /// moves on. It does nothing when no popup is open, so the second stack check below can
        /// only be true.
        /// </summary>
        public async Task CommandNoUploadEdit()
        {
            var isPopup = MopupService.Instance.PopupStack;

            if (isPopup.Count < 1)
            {
                return;
            }

            if (isPopup.Count > 0)
            {
                isPopopUploadDelete = false;
                await MopupService.Instance.PopAsync(true);
            }


            // Skipping means advancing past the assessment the dialog asked about, without
            // uploading it.
            IndListAss++;



            // Assessments are left in this trial. In "ALL" mode the flow jumps to the next trial;
            // in other modes nothing more opens.
            if (ListAssessment != null && ListAssessment.Count > IndListAss)
            {
                if (AllListAssessment != null && typeUploadIV == "ALL")
                {

                    await NextTrialUpload();





                }
                IndicatorMessageEdit = false;
                return;
            }


            // The list is used up during the samples pass. The pass ends and the index resets
            // before the next trial or the summary.
            if (IsSamplesUpload)
            {
                IsSamplesUpload = false;
                IndListAss = 0;

                if (AllListAssessment != null && typeUploadIV == "ALL")
                {
                    await NextTrialUpload();





                }
                else
                {
                    await SeeUploadMen();

                    IndicatorMessageEdit = false;
                }


                return;
            }

            // The stack was just popped, so this is true only if that popup was the last one.
            if (MopupService.Instance.PopupStack.Count < 1)
            {


                if (AllListAssessment != null && typeUploadIV == "ALL")
                {

                    await NextTrialUpload();


                }

            }

            IndicatorMessageEdit = false;


        }

        /// <summary>
        /// Same skip-and-advance steps as CommandNoUploadEdit, for the general images and videos
        /// pass, using NextTrialUploadGeneralViews and SeeUploadMenGeneralViews.
        /// </summary>
        public async Task CommandNoUploadEditGeneral()
        {
            IndicatorMessageEdit = false;



            var isPopup = MopupService.Instance.PopupStack;

            if (isPopup.Count < 1)
            {
                return;
            }

            if (isPopup.Count > 0)
            {
                isPopopUploadDelete = false;
                await MopupService.Instance.PopAsync(true);
            }


            IndListAss++;



            if (ListAssessment != null && ListAssessment.Count > IndListAss)
            {
                if (AllListAssessment != null && typeUploadIV == "ALL")
                {
                    await NextTrialUploadGeneralViews();
                }

                IndicatorMessageEdit = false;
                return;
            }


            if (IsSamplesUpload)
            {
                IsSamplesUpload = false;
                IndListAss = 0;

                if (AllListAssessment != null && typeUploadIV == "ALL")
                {

                    await NextTrialUploadGeneralViews();

                }
                else
                {
                    await SeeUploadMenGeneralViews();
                    IndicatorMessageEdit = false;
                }


                return;
            }

            if (MopupService.Instance.PopupStack.Count < 1)
            {


                if (AllListAssessment != null && typeUploadIV == "ALL")
                {

                    await NextTrialUploadGeneralViews();


                }
            }

            IndicatorMessageEdit = false;
        }


        /// <summary>
        /// Finds the entry after the run of AllListAssessment entries whose TrialId equals
        /// ActualTrialId. It loads that trial's assessments and opens the samples upload dialog for
        /// the first one, or shows SeeUploadMen when there is no next trial.
        /// </summary>
        private async Task NextTrialUpload()
        {
            int trialSig = 0;
            // Example: TrialIds [A, A, B, C] with ActualTrialId A. The first item matches at
            // trialSig 0, and the inner loop counts both A entries, so trialSig stops at 2 and
            // trial B is loaded.
            foreach (var trialAs in AllListAssessment)
            {
                if (trialAs.TrialId == ActualTrialId)
                {
                    // Only the first run of matching entries is skipped, so the method relies on a
                    // trial's entries being next to each other.
                    for (int i = trialSig; i < AllListAssessment.Count; i++)
                    {
                        if (AllListAssessment[i].TrialId != ActualTrialId)
                        {
                            break;
                        }
                        trialSig++;
                    }

                    break;
                }

                trialSig++;
            }

            // trialSig is 0 only for an empty AllListAssessment. When ActualTrialId is not found,
            // trialSig ends at Count. Both cases fall through to SeeUploadMen.
            if (trialSig != 0 && trialSig < AllListAssessment.Count())
            {
                ListAssessment = await dataService.GetAssessmentsBD(AllListAssessment[trialSig].TrialId);

                if (ListAssessment != null && ListAssessment.Count > 0)
                {
                    IndListAss = 0;
                    AllNumber = "";
                    // The new trial starts in the samples pass, with AllNumber cleared and
                    // ActualTrialId pointing at it, so the next lookup continues past it.
                    IsSamplesUpload = true;

                    ActualTrialId = ListAssessment[IndListAss].TrialId;
                    await GoUploadSamplesAssessment(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id, ListAssessment[IndListAss].CodeTrial, ListAssessment[IndListAss].EvNumber);


                    return;
                }
            }



            await SeeUploadMen();
        }

        /// <summary>
        /// No answer for the plain upload dialog. It follows the same close, skip and advance steps
        /// as CommandNoUploadEdit.
        /// </summary>
        public async Task CommandNoUpload()
        {
            var isPopup = MopupService.Instance.PopupStack;

            if (isPopup.Count < 1)
            {
                return;
            }

            if (isPopup.Count > 0)
            {
                isPopopUploadDelete = false;
                await MopupService.Instance.PopAsync(true);
            }


            IndListAss++;



            if (ListAssessment != null && ListAssessment.Count > IndListAss)
            {
                if (AllListAssessment != null && typeUploadIV == "ALL")
                {
                    await NextTrialUpload();
                }

                IndicatorMessageEdit = false;
                return;
            }


            if (IsSamplesUpload)
            {
                IsSamplesUpload = false;
                IndListAss = 0;

                if (AllListAssessment != null && typeUploadIV == "ALL")
                {

                    await NextTrialUpload();

                }
                else
                {
                    await SeeUploadMen();
                    IndicatorMessageEdit = false;
                }


                return;
            }

            if (MopupService.Instance.PopupStack.Count < 1)
            {


                if (AllListAssessment != null && typeUploadIV == "ALL")
                {

                    await NextTrialUpload();


                }
            }
            IndicatorMessageEdit = false;

        }

        /// <summary>
        /// Same next-trial lookup as NextTrialUpload, but the next trial is scanned for assessments
        /// with general images or videos. If none are found in "ALL" mode, it moves on again. It
        /// ends in SeeUploadMenGeneralViews once the trials run out.
        /// </summary>
        private async Task NextTrialUploadGeneralViews()
        {
            int trialSig = 0;
            foreach (var trialAs in AllListAssessment)
            {
                if (trialAs.TrialId == ActualTrialId)
                {
                    for (int i = trialSig; i < AllListAssessment.Count; i++)
                    {
                        if (AllListAssessment[i].TrialId != ActualTrialId)
                        {
                            break;
                        }
                        trialSig++;
                    }

                    break;
                }

                trialSig++;
            }

            if (trialSig != 0 && trialSig < AllListAssessment.Count())
            {
                ListAssessment = await dataService.GetAssessmentsBD(AllListAssessment[trialSig].TrialId);

                if (ListAssessment != null && ListAssessment.Count > 0)
                {

                    IndListAss = 0;
                    AllNumber = "";
                    // IsSamplesUpload is set to true here as well, even though this path scans
                    // general media.
                    IsSamplesUpload = true;

                    ActualTrialId = ListAssessment[IndListAss].TrialId;

                    // The first assessment for which ExitImgVidGeneral returns true gets its media
                    // upload dialog, and the method stops there.
                    while (ListAssessment.Count > IndListAss)
                    {
                        if (await ExitImgVidGeneral(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id))
                        {
                            await goUploadImaVidGenAssessment(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].CodeTrial, ListAssessment[IndListAss].EvNumber);
                            return;
                        }

                        IndListAss++;
                    }


                    if (AllListAssessment != null && typeUploadIV == "ALL")
                    {

                        // The recursion moves forward because ActualTrialId now names the trial
                        // just scanned. It ends when the lookup passes the last trial or a trial
                        // loads no assessments.
                        await NextTrialUploadGeneralViews();

                        return;
                    }
                }
            }



            await SeeUploadMenGeneralViews();
        }

        
        /// <summary>
        /// Both upload flags are forced to true, so the check below depends only on
        /// isUploadAnalysis. The analysis rebuild therefore runs once until that flag is set again.
        /// </summary>
        public async Task SeeUploadMenGeneralViews()
        {
            if (!BoolUploadSample)
            {
                BoolUploadSample = true;
            }


            if (!BoolUploadGeneral)
            {
                BoolUploadGeneral = true;
            }

            if (BoolUploadSample && BoolUploadGeneral && isUploadAnalysis)
            {
                // Cleared before the rebuild, so a repeated call does not build the analysis
                // twice.
                isUploadAnalysis = false;



                MainViewModel mainViewModel = MainViewModel.GetInstance();
                // A new analysis view model for this trial replaces the one on MainViewModel. Its
                // data is awaited before the default values are applied.
                mainViewModel.AssessmentAnalysis = new AssessmentAnalysisViewModel(trial, true);

                await mainViewModel.AssessmentAnalysis.getDataAssessment(trial.Id, false);
                mainViewModel.AssessmentAnalysis.LoadAssessmentAnalysisWithDefaultValues();
            }
        }
    }
}
