/*
 * Drives the assessment edit screen's upload chain and its sample-by-sample data entry.
 * SeeUploadMen and NoUploadEdit step through pending sample and general-view uploads. They share
 * the IndListAss cursor over ListAssessment and the BoolUpload flags, which stop a stage from
 * running twice. CommandNextSample and CommandPrevSample first persist the grid through
 * SaveCurrentCombinationsToDb, then work out the target plot and sample and reload the grid, with
 * ChangeCombination blocking overlapping moves. The completion checks compare an expected sample
 * count (per-plot share times plot count) with stored value rows plus image-only samples.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using MiroLix.Interfaces;
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Models;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using MiroLix.Interfaces.Speech;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Graphics.Text;
using MiroLix.Models.EditCombinations;
using MiroLix.Models.EditCombinations.Filter;
using System.Linq;
using MiroLix.Models.AppSettings;
using Mopups.Services;

namespace MiroLix.ViewModels;

public partial class EditAssessmentViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Runs two stages, samples then general views, each guarded by its flag so a later call skips
    /// a finished stage. The analysis screen is rebuilt only when both flags are set and
    /// isUploadAnalysis is true.
    /// </summary>
    public async Task SeeUploadMen()
	{
		if (BoolUploadSample == false)
		{
			if (isUploadAnalysis == false)
			{
				await Application.Current.MainPage.CustomDisplayAlert("Upload All Samples", "There are no Samples to upload", "Accept");

				if (await dataService.ExitImagVideGeneral() == false)
				{
					await Application.Current.MainPage.CustomDisplayAlert("Upload General Views", "There are no General Images or Videos to upload", "Accept");

					// Returning here leaves BoolUploadGeneral untouched, so the analysis reload at
					// the end of the method is not reached on this call.
					BoolUploadSample = true;
					return;
				}
				else
				{
					// "ASSESSMENT" scopes the general-view upload to idAssessmentIV; any other
					// value passes 0 in place of the assessment id.
					if (typeUploadIV == "ASSESSMENT")
                    {
						await UploadAllGeneralViews(typeUploadGB, idTrialUploadGB, idAssessmentIV);
					}
					else
                    {
						await UploadAllGeneralViews(typeUploadGB, idTrialUploadGB, 0);
					}
                }
			}

			BoolUploadSample = true;
		}

		// The existence check and upload are repeated here, so general views still present after
		// the sample stage are uploaded under the same type rules.
		if (BoolUploadGeneral == false)
		{
			if (isUploadAnalysis == false)
			{
				if (await dataService.ExitImagVideGeneral() == false)
				{
					await Application.Current.MainPage.CustomDisplayAlert("Upload General Views", "There are no General Images or Videos to upload", "Accept");
					BoolUploadSample = true;
					return;
				}
				else
				{
					if (typeUploadIV == "ASSESSMENT")
                    {
						await UploadAllGeneralViews(typeUploadGB, idTrialUploadGB, idAssessmentIV);
					}
					else
                    {
						await UploadAllGeneralViews(typeUploadGB, idTrialUploadGB, 0);
					}
                }
			}

			BoolUploadGeneral = true;
		}

		if (BoolUploadSample && BoolUploadGeneral && isUploadAnalysis)
        {
            // The flag is cleared before rebuilding so a repeated call cannot rebuild the analysis
            // again.
            isUploadAnalysis = false;

            var mainViewModel = MainViewModel.GetInstance();

            // A fresh analysis view model replaces the shared one. Its data is loaded before the
            // defaults are applied, so the defaults act on the loaded assessment.
            mainViewModel.AssessmentAnalysis = new AssessmentAnalysisViewModel(trial, true);

            await mainViewModel.AssessmentAnalysis.getDataAssessment(trial.Id, false);
            mainViewModel.AssessmentAnalysis.LoadAssessmentAnalysisWithDefaultValues();
        }
    }

	/// <summary>
	/// Does nothing unless a popup is open. Otherwise it moves IndListAss forward by one and
	/// continues the upload chain from that assessment.
	/// </summary>
	public async Task NoUploadEdit()
	{
		
		if (MopupService.Instance.PopupStack.Count < 1)
		{
			return;
		}
		else
		{
			// The increment comes before the bounds check. With three assessments and IndListAss
			// at 2, it becomes 3, fails Count > 3 and falls to the else branch.
			IndListAss++;
			if (ListAssessment != null && ListAssessment.Count > IndListAss)
			{
				if (IsSamplesUpload == true)
				{
					await GoUploadSamplesAssessment(ListAssessment[IndListAss].TrialId,
															ListAssessment[IndListAss].Id,
															ListAssessment[IndListAss].CodeTrial,
															ListAssessment[IndListAss].EvNumber);
				}
				else
				{
					// Skips assessments that have no general images or videos and starts the
					// upload for the first one that has them. The break leaves IndListAss on that
					// assessment; if none qualifies, IndListAss ends equal to Count.
					while (ListAssessment.Count > IndListAss)
					{
						if (await ExitImgVidGeneral(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id) == true)
						{
							await goUploadImaVidGenAssessment(ListAssessment[IndListAss].TrialId,
																	ListAssessment[IndListAss].CodeTrial,
																	ListAssessment[IndListAss].EvNumber);
							break;
						}
						else
						{
							IndListAss++;
						}
					}

					if (AllListAssessment != null)
					{
						// With a trial-wide list and typeUploadIV "ALL", the chain moves to the
						// next trial after the scan, whether or not an upload was started.
						if (typeUploadIV == "ALL")
						{
							await NextTrialUpload();
						}
					}
				}
			}
			else
			{
				// When the list runs out in sample mode, the chain switches to general-view mode
				// and rescans from index 0. Running out in general-view mode ends the chain here.
				if (IsSamplesUpload == true)
				{
					IsSamplesUpload = false;
					IndListAss = 0;

					while (ListAssessment.Count > IndListAss)
					{
						if (await ExitImgVidGeneral(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id) == true)
						{
							await goUploadImaVidGenAssessment(ListAssessment[IndListAss].TrialId,
																ListAssessment[IndListAss].CodeTrial,
																ListAssessment[IndListAss].EvNumber);
							break;
						}
						else
						{
							IndListAss++;
						}
					}

					if (AllListAssessment != null)
					{
						if (typeUploadIV == "ALL")
						{
							await NextTrialUpload();
						}
					}
				}
			}
		}
	}

	public async Task SeeCompletedPlot()
	{
		// Expected samples are each group's SamplesPlot share times the plot count, truncated per
		// group. For example, 0.5 × 7 plots gives 3.5, which counts as 3.
		var TotalPlot = this.trial.Plots.Length;
		var TotalSamplPlot = 0;
		foreach (var gropsSamplePlot in DateAssessment.GroupsSamplesPLot)
		{
			TotalSamplPlot = TotalSamplPlot + (int)(gropsSamplePlot.SamplesPlot * TotalPlot);
		}

		// Samples complete
		var combinationsBD =  await dataService.GetCombinationBD(Assesment.Id);
        // Stored combination strings longer than three characters are treated as holding values;
        // the empty value list "[]" is two characters and is excluded.
        var imagesLis = combinationsBD.FindAll(x => x.Combination.Length > 3);

		// With no samples loaded, the method returns after the database read and never reaches the
		// completion message.
		if (_samples == null)
			return;

		var samples = _samples.FindAll(x => x.forUpload == false && x.Combinations.Length < 4);

		var cantIma = imagesLis.Count + samples.Count;

		var combination = combinationsBD.Find(x => x.IsImage == false || x.Combination.Length < 3);

		var sampleIma = _samples.Find(x => x.forUpload == true && x.ImageLocal.ToLower() != "noimages.png" && x.Combinations.Length >= 4 && x.AssessmentId == Assesment.Id);

		// The alert appears at most once while _mensajeCompletedPlots stays true, and
		// SaveCurrentCombinationsToDb also stops calling this method once it is set.
		if (_mensajeCompletedPlots == false)
		{
			if (await this.ShowMessageComplete() == true)
			{
				_mensajeCompletedPlots = true;
			    await Application.Current.MainPage.CustomDisplayAlert("Complete samples", "All the plots and their samples are completed", "Accept");
			}
		}
	}

	/// <summary>
	/// Returns true while more samples are expected than are covered; it also returns true when no
	/// samples are loaded. Example: groups with shares 1 and 0.5 over 10 plots expect 15. Nine
	/// stored value rows plus four image-only samples make 13, so the result is true.
	/// </summary>
	public async Task<bool> SeeMensajeNoImageNoValue()
	{
		var TotalPlot = this.trial.Plots.Length;
		var TotalSamplPlot = 0;
		foreach (var gropsSamplePlot in DateAssessment.GroupsSamplesPLot)
		{
			TotalSamplPlot = TotalSamplPlot + (int)(gropsSamplePlot.SamplesPlot * TotalPlot);
		}

		// Samples complete
		var combinationsBD = await dataService.GetCombinationBD(Assesment.Id);
		var imagesLis = combinationsBD.FindAll(x => x.Combination.Length > 3);
		if (_samples == null)
			return true;
		// Counts samples that carry an image other than the "noimages.png" placeholder but whose
		// combination string is under four characters, i.e. holds no values.
		var samples = _samples.FindAll(x => x.ImageLocal.ToLower() != "noimages.png" && x.Combinations.Length < 4);

		var cantIma = imagesLis.Count + samples.Count;

		if (TotalSamplPlot > cantIma)
			return true;
		else
			return false;
	}

	/// <summary>
	/// Same count for an explicit assessment and sample list. A missing trial or plot array returns
	/// true. Missing groups leave the expected total at 0, so the result is false.
	/// </summary>
	public async Task<bool> SeeMensajeNoImageNoValue(long idAssessment, List<Sample> listSample)
	{
		if (this.trial == null || this.trial.Plots == null)
			return true;

		var TotalPlot = this.trial.Plots.Length;
		var TotalSamplPlot = 0;
		if (DateAssessment != null && DateAssessment.GroupsSamplesPLot != null)
			foreach (var gropsSamplePlot in DateAssessment.GroupsSamplesPLot)
			{
				TotalSamplPlot = TotalSamplPlot + (int)(gropsSamplePlot.SamplesPlot * TotalPlot);
			}

		// Samples complete
		var combinationsBD = await dataService.GetCombinationBD(idAssessment);
		var imagesLis = combinationsBD.FindAll(x => x.Combination.Length > 3);
		var samples = listSample.FindAll(x => x.ImageLocal.ToLower() != "noimages.png" && x.Combinations.Length < 4);

		var cantIma = imagesLis.Count + samples.Count;

		if (TotalSamplPlot > cantIma)
			return true;
		else
			return false;
	}

	#region SaveChangeGSandGSText
	public async Task CommandCancelGs()
	{
		// The popup flag is cleared before the popup is removed from the stack.
		isPopupChangeGS = false;

		await TryPopAsyncMopupService();
	}
	

	/// <summary>
	/// The title decides whether a crop or an organism is edited. A server result of "false" aborts
	/// with an alert and leaves the local model unchanged. Any other result writes the new GS range
	/// locally, and "NoConnection" marks the change as made offline.
	/// </summary>
	public async Task CommandChangeGS()
	{
		bool icon = false;

		if (TitleChangeGs.Contains("Edit Crop"))
		{
			var resultData = await goSaveChangeGSCrop(Assesment.Id, IdChangeCrop, EntryGSFrom, EntryGSTo);

			if (resultData == "false")
			{
				await Application.Current.MainPage.CustomDisplayAlert("Error saving Crop GSs", "Changes have not been saved in the SelraVan server", "Accept");

				return;
			}

			// No break, so every crop carrying the matching id is updated.
			foreach (var crop in Assesment.Crops)
			{
				if (crop.Id == IdChangeCrop)
                {
					crop.GsFrom = EntryGSFrom;
					crop.GsTo = EntryGSTo;
				}
			}

			if (resultData == "NoConnection")
			{
				icon = true;
			}
		}
		else
		{
			var resultData = await goSaveChangeGSOrganism(Assesment.Id, IdChangeOrganims, EntryGSFrom, EntryGSTo);

			if (resultData == "false")
			{
				await Application.Current.MainPage.CustomDisplayAlert("Error saving Organism GSs", "Changes have not been saved in the SelraVan server", "Accept");

				return;
			}

			// The organism id is searched under every crop, so each crop's copy of that organism
			// receives the new range.
			foreach (var crop in Assesment.Crops)
			{
				foreach (var orga in crop.Organisms)
				{
					if (orga.Id == IdChangeOrganims)
					{
						orga.GsFrom = EntryGSFrom;
						orga.GsTo = EntryGSTo;
					}
				}
			}

			if (resultData == "NoConnection")
			{
				icon = true;
			}
		}

		// The edit popup is closed before the organism data is rebuilt.
		await CommandCancelGs();

		var currentUserName = Preferences.Get("LastUserName", "");
		var enableDatePS = true;

		// Evaluations dated more than four days before today are passed on with enableDatePS
		// false. With today the 10th, the 5th is before the 6th and gives false, while the 6th
		// stays true.
		if (Assesment.EvDate.Date < (DateTime.Now.Date.AddDays(-4)))
		{
			enableDatePS = false;
		}

		await AddDataOrganims(false, enableDatePS, Assesment.EvNumber, 0, 0, icon);

		// Offline changes only warn the user. Online changes are persisted through the shared
		// TrialAssessments view model.
		if (icon == true)
		{
			await Application.Current.MainPage.CustomDisplayAlert("App is working offline", "Indications cannot be changed", "Accept");
		}
		else
		{
			await MainViewModel.GetInstance().TrialAssessments.SaveAssessmentsToDB();
		}
	}
    #endregion

    /// <summary>
    /// Saves the grid, then advances one sample within the current plot. ChangeCombination is a
    /// re-entry guard, cleared on both the success and the exception path.
    /// </summary>
    public async Task CommandNextSample()
	{
		try
        {
			if (ChangeCombination == true)
				return;

            ChangeCombination = true;

            await this.SaveCurrentCombinationsToDb(this.EditCombinationsData);

            var curPlot = this.EditCombinationsData.CurrentCombinations.CurrentPlot;

            var nextPlotNumber = this.EditCombinationsData.CurrentCombinations.CurrentNumPlotCom;
            var nextSampleNumber = this.EditCombinationsData.CurrentCombinations.CurrentNumSampCom + 1;

            var appSettings = await this._appSettingsService.GetAppSettings();
            this.isAuto = appSettings.AutomaticControlSamplesPerPlot;

            // The per-plot maximum comes only from groups whose part rated is selected in the
            // filter. If none is selected, Max throws on the empty sequence and the catch below
            // clears the guard.
            var selectedFilteredItems = this.EditCombinationsData.FilterData.FinalSelectedItemsAndOrder.Select(i => i.PartRatedName).Distinct();
            var groupSample = this.EditCombinationsData.GroupsSamplesPlot.Where(g => selectedFilteredItems.Contains(g.PartRates));
            var numMaxSamples = groupSample.Max(p => p.SamplesPlot);

            // In automatic mode, stepping past the last sample moves to another plot. For example,
            // with a maximum of 3 on sample 3, the next value 4 exceeds it. Without automatic
            // mode, sample 4 is loaded as computed.
            if (isAuto == true && nextSampleNumber > numMaxSamples)
            {
                var combinations = await dataService.GetCombinationBD(this.EditCombinationsData.Assesment.Id);
				var combinationsPlot = combinations.FindAll(x => x.NumPlot == nextPlotNumber && x.Combination.Length > 3);

				var sample1 = this._samples.FindAll(x => x.PlotNumber == nextPlotNumber && x.forUpload == false && x.Combinations.Length < 4);

				// These fields are seeded from the current plot before the ordering step, and the
				// chosen position is read back from NumPlotCom and NumSampCom afterward.
				this.maxBlock = this.EditCombinationsData.PlotsMaxBlock;
                this.maxColumnNumber = this.EditCombinationsData.PlotsMaxColumnNumber;
                this.NumPlotCom = this.EditCombinationsData.CurrentCombinations.CurrentPlot.Number;
                this.numBlock = this.EditCombinationsData.CurrentCombinations.CurrentPlot.Block;
                this.numColumnNumber = this.EditCombinationsData.CurrentCombinations.CurrentPlot.ColumnNumber;
                this.plotId = this.EditCombinationsData.CurrentCombinations.CurrentPlot.Id;
                this.NumSampCom = 1;

				// Treatment order is used whatever the layout. The other orders require both a
				// positive block count and a positive column count, and otherwise fall back to
				// plot-number order.
				if (appSettings.OrderDataEntry == Models.Enum.OrderDataEntryEnum.GrowingTreatmentNumber)
				{
					OrderTreatmentNumber();
				}
				else
				{
					if (maxBlock <= 0 || maxColumnNumber <= 0)
					{
						OrderNumPlot();
					}
					else
					{
						switch (appSettings.OrderDataEntry)
						{
							case Models.Enum.OrderDataEntryEnum.GrowingPlotNumber:
								OrderNumPlot();
								break;
							case Models.Enum.OrderDataEntryEnum.GrowingTreatmentNumber:
								OrderTreatmentNumber();
								break;
							case Models.Enum.OrderDataEntryEnum.AcrossBlocks:
								await OrderAcrossBlocks();
								break;
							case Models.Enum.OrderDataEntryEnum.WithinBlocks:
								await OrderReplicates();
								break;
							case Models.Enum.OrderDataEntryEnum.SerpentineAcrossBlocks:
								await OrderSerpentineAcross();
								break;
							case Models.Enum.OrderDataEntryEnum.SerpentineWithinBlocks:
								await OrderSerpentineReplicates();
								break;
							default:
								OrderNumPlot();
								break;
						}
					}
				}

				nextPlotNumber = this.NumPlotCom;
                nextSampleNumber = this.NumSampCom;

				// The beep is played only when the plot's samples are exhausted and the setting
				// enables it.
				if (appSettings.CameraAudioSignalAllPlotSamplesAreCompleted)
				{
					_speechPlatformService.PlayBeep();
				}
			}

			// The target is loaded before the guard is released, and the grid refresh runs last so
			// it shows the newly loaded combination.
			await this.LoadEditCombinationDataFromPlotAndSample(this.EditCombinationsData, nextPlotNumber, nextSampleNumber);

            ChangeCombination = false;

			UpdateEditCombinationGridValues();
		}
		catch (Exception e)
        {
            // Errors are logged and reported as handled crash events rather than rethrown.
            Console.WriteLine(e.ToString());
            Console.Write(e.StackTrace);

            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);

            ChangeCombination = false;
        }
	}

    /// <summary>
    /// Moves back one sample. From sample 1 it goes to the last sample of the previous plot, and
    /// from the first plot's sample 1 it does nothing.
    /// </summary>
    public async Task CommandPrevSample()
    {
		try
		{
			if (this.ChangeCombination == true)
				return;

			this.ChangeCombination = true;

			await this.SaveCurrentCombinationsToDb(this.EditCombinationsData);

			var curPlot = this.EditCombinationsData.CurrentCombinations.CurrentPlot;

			var selectedFilteredItems = this.EditCombinationsData.FilterData.FinalSelectedItemsAndOrder.Select(i => i.PartRatedName).Distinct();
			var groupSample = this.EditCombinationsData.GroupsSamplesPlot.Where(g => selectedFilteredItems.Contains(g.PartRates));
			// The maximum is taken before the plot change so that it can serve as the last sample
			// of the previous plot.
			var numMaxSamples = groupSample.Max(p => p.SamplesPlot);

			var nextPlotNumber = this.EditCombinationsData.CurrentCombinations.CurrentNumPlotCom;
			var nextSampleNumber = this.EditCombinationsData.CurrentCombinations.CurrentNumSampCom - 1;

			if (this.EditCombinationsData.CurrentCombinations.CurrentNumSampCom == 1)
			{
				// The previous plot is the one before the current in the plot list; plot numbers
				// need not be consecutive (101, 102, 201, ...).
				var prevPlot = this.EditCombinationsData.Plots.TakeWhile(p => p.Number != this.EditCombinationsData.CurrentCombinations.CurrentNumPlotCom).LastOrDefault();
				if (prevPlot != null)
				{
					nextPlotNumber = prevPlot.Number;
					nextSampleNumber = numMaxSamples;
				}
				else
				{
					this.ChangeCombination = false;
					return;
				}
			}


			var appSettings = await this._appSettingsService.GetAppSettings();
			this.isAuto = appSettings.AutomaticControlSamplesPerPlot;

			selectedFilteredItems = this.EditCombinationsData.FilterData.FinalSelectedItemsAndOrder.Select(i => i.PartRatedName).Distinct();
			groupSample = this.EditCombinationsData.GroupsSamplesPlot.Where(g => selectedFilteredItems.Contains(g.PartRates));
			// This holds only when the current sample exceeds the maximum by more than one. For
			// example, a maximum of 3 with current sample 5 gives 4 > 3, and the configured order
			// then picks the plot.
			if (isAuto == true && nextSampleNumber > numMaxSamples)
			{
				var combinations = await dataService.GetCombinationBD(this.EditCombinationsData.Assesment.Id);
				var combinationsPlot = combinations.FindAll(x => x.NumPlot == nextPlotNumber && x.Combination.Length > 3);

				var sample1 = this._samples.FindAll(x => x.PlotNumber == nextPlotNumber && x.forUpload == false && x.Combinations.Length < 4);

				this.maxBlock = this.EditCombinationsData.PlotsMaxBlock;
				this.maxColumnNumber = this.EditCombinationsData.PlotsMaxColumnNumber;
				this.NumPlotCom = this.EditCombinationsData.CurrentCombinations.CurrentPlot.Number;
				this.numBlock = this.EditCombinationsData.CurrentCombinations.CurrentPlot.Block;
				this.numColumnNumber = this.EditCombinationsData.CurrentCombinations.CurrentPlot.ColumnNumber;
				this.plotId = this.EditCombinationsData.CurrentCombinations.CurrentPlot.Id;
				this.NumSampCom = 1;

				if (appSettings.OrderDataEntry == Models.Enum.OrderDataEntryEnum.GrowingTreatmentNumber)
				{
					OrderTreatmentNumber();
				}
				else
				{
					if (maxBlock <= 0 || maxColumnNumber <= 0)
					{
						OrderNumPlot();
					}
					else
					{
						switch (appSettings.OrderDataEntry)
						{
							case Models.Enum.OrderDataEntryEnum.GrowingPlotNumber:
								OrderNumPlot();
								break;
							case Models.Enum.OrderDataEntryEnum.GrowingTreatmentNumber:
								OrderTreatmentNumber();
								break;
							case Models.Enum.OrderDataEntryEnum.AcrossBlocks:
								await OrderAcrossBlocks();
								break;
							case Models.Enum.OrderDataEntryEnum.WithinBlocks:
								await OrderReplicates();
								break;
							case Models.Enum.OrderDataEntryEnum.SerpentineAcrossBlocks:
								await OrderSerpentineAcross();
								break;
							case Models.Enum.OrderDataEntryEnum.SerpentineWithinBlocks:
								await OrderSerpentineReplicates();
								break;
							default:
								OrderNumPlot();
								break;
						}
					}
				}

				nextPlotNumber = this.NumPlotCom;
				nextSampleNumber = this.NumSampCom;

				if (appSettings.CameraAudioSignalAllPlotSamplesAreCompleted)
				{
					_speechPlatformService.PlayBeep();
                }
			}

			// The loading and guard-release order matches CommandNextSample.
			await this.LoadEditCombinationDataFromPlotAndSample(this.EditCombinationsData, nextPlotNumber, nextSampleNumber);

			this.ChangeCombination = false;

			this.UpdateEditCombinationGridValues();
		}
		catch (Exception e)
		{
			Console.WriteLine(e.ToString());
			Console.Write(e.StackTrace);

			Microsoft.AppCenter.Crashes.Crashes.TrackError(e);

			this.ChangeCombination = false;
		}
	}

	/// <summary>
	/// For each part rated not yet uploaded, builds a row for the current plot and sample from the
	/// grid values. A non-empty row is inserted or replaced, and is mirrored into the matching
	/// sample when that sample has an image. An empty row deletes the stored one unless that row
	/// carries a comment.
	/// </summary>
	private async Task SaveCurrentCombinationsToDb(EditCombinationsDataModel editCombinationsData)
    {
		try
        {
            foreach (var item in editCombinationsData.CurrentCombinations.PartRatedImageIsUploadInfoItems)
            {
                // Part-rated entries already uploaded are skipped, so their stored rows stay as
                // they are.
                if (item.IsUpload == false)
                {
                    var partRated = editCombinationsData.GroupsSamplesPlot.FirstOrDefault(i => i.PartRates == item.PartRatedName);
                    // A part rated with no matching group is skipped without saving anything.
                    if (partRated != null)
                    {
                        var combinations = editCombinationsData.CurrentCombinations.AllCombinationItems.Where(c => c.PartRatedName == partRated.PartRates);

                        foreach (var comb in combinations)
                        {
                            var com = editCombinationsData.CurrentCombinations.CombinationItems.FirstOrDefault(c => c.Id == comb.Id && c.PartRatedName == comb.PartRatedName && c.PartRatedCode == comb.PartRatedCode);
                        }
                        
                        var combination = new CombinationsBD();
                        combination.AssessmentId = editCombinationsData.Assesment.Id;
                        combination.NumSample = editCombinationsData.CurrentCombinations.CurrentNumSampCom;
                        combination.NumPlot = editCombinationsData.CurrentCombinations.CurrentNumPlotCom;
                        combination.NumTreatment = editCombinationsData.CurrentCombinations.CurrentTreatmentCom;
                        combination.PlotId = editCombinationsData.CurrentCombinations.CurrentPlotId;
                        combination.PartRateId = partRated.IdPartRated;
                        combination.PartRated = partRated.PartRates;

                        combination.IsImage = item.IsImage;
                        combination.IsUpload = item.IsUpload;
                        
                        combination.Combination = GetCombinationsValuesFromGridData(combinations);

                        // "[]" is the empty value list, so only rows with at least one value are
                        // written.
                        if (combination.Combination != "[]")
                        {
                            await this.dataService.InserOrReplaceCombination(combination);

                            // The sample must match plot, sample number, part rated and
                            // assessment, which ties the mirrored values to exactly one sample
                            // record.
                            var sample = this._samples.FirstOrDefault(x => x.PlotNumber == combination.NumPlot
                                && x.SampleNumber == combination.NumSample && x.PartRatedId == combination.PartRateId && x.AssessmentId == combination.AssessmentId);
                            if (sample != null && sample.ImageLocal != null && sample.ImageLocal.ToLower() != "noimages.png" && sample.ImageLocal != "")
                            {
                                this.IsImage = true;

                                // The ":.0" to ":0" rewrite applies only to the copy saved into
                                // the sample; the combination row keeps the string as built.
                                await this.dataService.SaveCombintationSampleBD(combination.AssessmentId, combination.NumPlot, combination.NumSample, combination.PartRateId, combination.Combination.Replace(":.0",":0"));
                            }
                            
                        }
                        else
                        {
                            // An emptied grid keeps the stored row when it has a comment, so a
                            // comment entered without values is not lost.
                            var com = await Common.Services.DataService.Instance.GetCombinationFromParams(combination.AssessmentId, combination.PartRateId, combination.NumPlot, combination.NumSample);

                            if (com == null || string.IsNullOrEmpty(com.Comment))
                            {
                                await dataService.DeleteCombintationSampleBD(combination, combination.AssessmentId, combination.NumPlot, combination.NumSample, combination.PartRateId);
                            }
                        }
                    }
                }
            }

			// After each save, completion is checked again until the message has been shown once.
			if (_mensajeCompletedPlots == false)
				await this.SeeCompletedPlot();
		}
        catch (Exception e)
        {
            // Exceptions are logged and swallowed, so navigation continues even when saving fails.
            Console.WriteLine(e.ToString());
            Console.Write(e.StackTrace);

            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
        }
    }
}
