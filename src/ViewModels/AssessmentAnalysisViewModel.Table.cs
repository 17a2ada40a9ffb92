/*
 * Builds the assessment analysis table: one column per selected assessment/combination, one row
 * per trial plot, and each cell holds the sum or mean of that plot's recorded values.
 * GetListCombination flattens the trial's assessments into DataCombiAnalysis rows in the shared
 * listCombinations field. PrepareTableAnalysisData and GoButAccept fetch samples when the server
 * is reachable and set the edit and camera icons, then call PutTableAnalysis. PutTableAnalysis
 * fills the header grid and the plot grid, using the plot order from GetOrderedPlots, which reads
 * the saved settings each time. The popup accept handlers save a new plot order or reorder the
 * columns, then redraw through RedrawTableAnalysis; the cancel handlers only close popups.
 */
using MiroLix.Common.Services;
using MiroLix.Interfaces;
using MiroLix.Models;
using MiroLix.Models.AssCombination;
using MiroLix.Models.Base;
using MiroLix.Models.Enum;
using MiroLix.Models.Order;
using Mopups.Services;

using System.Windows.Input;
using MiroLix.Models.AppSettings;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MiroLix.ViewModels;
using MiroLix.Views;

using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;

namespace MiroLix.ViewModels
{
    public partial class AssessmentAnalysisViewModel : NotifyModel
    {

        /// <summary>
        /// Returns false, adding nothing, when the trial has no served assessments; otherwise it
        /// appends one DataCombiAnalysis per crop, organism and combination to listCombinations and
        /// returns true. Organisms are visited in Id order and combinations in InternalOrder, but
        /// the list is sorted by combination Id at the end.
        /// </summary>
        private async Task<bool> GetListCombination()
        {
            if (MainViewModel.GetInstance().TrialAssessments.listAssGetSer == null || MainViewModel.GetInstance().TrialAssessments.listAssGetSer.Count < 1)
            {
                return false;
            }
			
            // Maps a part-rated name to the first Id seen for that name, so every combination with
            // the same part-rated name gets one shared PartRatedId, even across assessments.
            Dictionary<string, long> partRatedDictionary = new Dictionary<string, long>();

            foreach (Assesment ass in MainViewModel.GetInstance().TrialAssessments.listAssGetSer)
            {
                await AddPredAss(ass);
                // manyVariety becomes true only when the crops carry at least two different
                // non-empty varieties. For crops "A", "", "A" it stays false; for "A", "B" it
                // turns true. Empty varieties are ignored.
                bool manyVariety = false;
                string variety = "";
                foreach (Crop Cr in ass.Crops)
                {
                    if (Cr.Variety != "")
                    {
                        if (variety == "")
                        {
                            variety = Cr.Variety;
                        }
                        else {
                            if (variety != Cr.Variety) {
                                manyVariety = true;
                            }
                        }
                    }
                }
                foreach (Crop Cr in ass.Crops)
                {
                    
                    foreach (Organism or in Cr.Organisms.OrderBy(o => o.Id).ToList())
                    {
                        foreach (Combination comb in or.Combinations.OrderBy(r => r.InternalOrder).ToList())
                        {
                            
                            DataCombiAnalysis dCombiAnalysis = new DataCombiAnalysis();
                            dCombiAnalysis.Rated = comb.PartRated.PartRatedCode.Code;
                            dCombiAnalysis.RatedName = comb.PartRated.Name;
                            
                            
                            // If the name is already in the dictionary, the stored Id is used
                            // instead of this combination's own PartRated.Id.
                            if (partRatedDictionary.ContainsKey(dCombiAnalysis.RatedName))
                            {
                                dCombiAnalysis.PartRatedId = partRatedDictionary.GetValueOrDefault( dCombiAnalysis.RatedName);
                            }
                            else
                            {
                                partRatedDictionary.Add(dCombiAnalysis.RatedName, comb.PartRated.Id); 
                                dCombiAnalysis.PartRatedId = comb.PartRated.Id;
                            }
                            

                            dCombiAnalysis.idAss = ass.Id;
                            dCombiAnalysis.CropData = Cr;
                            dCombiAnalysis.OrganismData = or;
                            dCombiAnalysis.CombinationData = comb;
                            dCombiAnalysis.PartRatedData = comb.PartRated;
                            dCombiAnalysis.Organism = or.OrganismType.Name;
                            dCombiAnalysis.RatingType = comb.RatingType.Code;
                            dCombiAnalysis.Meethod = comb.EvalMethodType.Name;
                            dCombiAnalysis.PhotoType = comb.PartRated.PhotoType.Code;
                            // Size is set when either growth-stage bound is non-empty. For
                            // example, GsFrom "12" and GsTo null give " 12-", with a leading
                            // space.
                            if ((or.GsFrom != null && or.GsFrom != "") || (or.GsTo != null && or.GsTo != ""))
                            {
                                dCombiAnalysis.Size = " " + or.GsFrom + "-" + or.GsTo;
                            }
                            else
                            {
                                dCombiAnalysis.Size = "";
                            }

                            // The variety is filled in only when the assessment's crops differ, so
                            // single-variety assessments show an empty variety.
                            if (manyVariety)
                            {
                                dCombiAnalysis.Variety = Cr.Variety;
                            }
                            else
                            {
                                dCombiAnalysis.Variety = "";
                            }


                            dCombiAnalysis.SampleSize = comb.Sample_size;
                            dCombiAnalysis.IdOrganism = or.Id;
                            dCombiAnalysis.Indication = or.OrganismType.Indication;
                            // For organisms not named "NNNNN", a growth-stage label is built. For
                            // "NNNNN", the crop type name replaces the organism name and Gs is
                            // left unset.
                            if (dCombiAnalysis.Organism != "NNNNN")
                            {
                                // Both bounds null, or both empty, give the placeholder. A mix of
                                // null and empty falls through to the else branch, where null is
                                // treated as "".
                                if (or.GsFrom == null && or.GsTo == null)
                                {
                                    dCombiAnalysis.Gs = "GS__/__";
                                }
                                else if (or.GsFrom == "" && or.GsTo == "")
                                {
                                    dCombiAnalysis.Gs = "GS__/__";
                                }
                                else
                                {
                                    // ".0" is stripped from each bound, so GsFrom "12.0" and GsTo
                                    // "14" give "GS: 12 / 14".
                                    dCombiAnalysis.Gs = "GS: " + (or.GsFrom ?? "").Replace(".0","") + " / " + (or.GsTo ?? "").Replace(".0", "");
                                }
                            }
                            else
                            {
                                dCombiAnalysis.Organism = Cr.CropType.Name;
                            }
                            dCombiAnalysis.IdCombGr = comb.Id;


                            listCombinations.Add(dCombiAnalysis);


                        }
                    }
                        
                    
                }
            }
            // LINQ OrderBy is stable, so rows that share a combination Id keep the order in which
            // they were appended.
            listCombinations = listCombinations.OrderBy(o => o.IdCombGr).ToList();

            
            return true;
        }


        /// <summary>
        /// Each read of these expression-bodied properties creates a new Command.
        /// CommandOrderForComb is instead a settable property that must be assigned elsewhere.
        /// </summary>
        public ICommand CommandOrderAssComb => new Command(async () => await OrderAssComb());
        public ICommand CommandOrderForAss => new Command(async () => await OrderForAss());
        public ICommand CommandOrderForComb { get; set; }

        public ICommand ButCommandCancel => new Command(async () => await GoButCancelCommand());
        /// <summary>
        /// Switches the view back from the table to the calendar. The popup is popped, and the
        /// trial's running flag cleared, only when the popup stack has at least one entry.
        /// </summary>
        public async Task GoButCancelCommand()
        {
            VisibleCalendar = true;
            VisibleTable = false;
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                MainViewModel.GetInstance().TrialAssessments.IsRunning = false;
                await MopupService.Instance.PopAsync();
            }
        }

        //order data entry Cancel
        public ICommand ButCommandCancelOrder => new Command(async () => await GoButOrderCancelCommand());      
        /// <summary>
        /// Clears the waiting flag and reloads the order settings before the popup closes.
        /// </summary>
        public async Task GoButOrderCancelCommand()
        {   
            IsWaiting2 = false;

            await LoadAssessmentOrderSettings();
            await TryPopAsyncMopupService();
        }

        //select ass cancel
        public ICommand ButCommandSelAssCancel => new Command(async () => await GoButCancelSelAssCommand());

        /// <summary>
        /// Only closes the current popup.
        /// </summary>
        public async Task GoButCancelSelAssCommand()
        {
            await TryPopAsyncMopupService();
        }


        public ICommand ButCommand => new Command(async () => await GoButAccept());
        public ICommand ButCommandOrder => new Command(async () => await GoButOrderAccept());
        public ICommand ButCommandOrderComb => new Command(async () => await GoButOrderCombAccept());
        public ICommand ButCommandSelAss => new Command(async () => await GoButAcceptSelAss());


        //order data entry Accept
        public async Task GoButOrderAccept()
        {
           
            try
            {
                IsRunning = true;
                AppSettingsDataModel appSettingsDataModel = await _appSettingsService.GetAppSettings();
                // Maps the chosen plot-order key to the stored enum. Any key not listed, including
                // null, falls back to GrowingPlotNumber.
                switch (AnalysisOrderData.ValueOrderPlots)
                {
                    case "Plot_number":
                        appSettingsDataModel.OrderDataEntry = OrderDataEntryEnum.GrowingPlotNumber;
                        break;

                    case "Treatment_number":
                        appSettingsDataModel.OrderDataEntry = OrderDataEntryEnum.GrowingTreatmentNumber;
                        break;

                    case "Serpentine_Across":
                        appSettingsDataModel.OrderDataEntry = OrderDataEntryEnum.SerpentineAcrossBlocks;
                        break;

                    case "Serpentine_Replicates":
                        appSettingsDataModel.OrderDataEntry = OrderDataEntryEnum.SerpentineWithinBlocks;
                        break;

                    case "Order_Replicates":
                        appSettingsDataModel.OrderDataEntry = OrderDataEntryEnum.WithinBlocks;
                        break;

                    case "Across_Blocks":
                        appSettingsDataModel.OrderDataEntry = OrderDataEntryEnum.AcrossBlocks;
                        break;

                    default:
                        appSettingsDataModel.OrderDataEntry = OrderDataEntryEnum.GrowingPlotNumber;
                        break;
                }
                // The settings are saved before the redraw because GetOrderedPlots reads them from
                // _appSettingsService on every draw. Redrawing first would still show the old plot
                // order.
                await _appSettingsService.SaveAppSettings(appSettingsDataModel);
                await LoadAssessmentOrderSettings();
                await TryPopAsyncMopupService();
                await RedrawTableAnalysis();
                // Set only after saving, reloading, closing the popup and redrawing have all
                // finished; an exception in any of these steps skips it.
                MensSavedFalse = true;
                
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsRunning = false;
            }
            
        }

        /// <summary>
        /// Uses the sample-based table while IconEditVal is "ic_save.png" or IconSumAve is
        /// "ic_fullscreen.png", and the plain aggregated table otherwise.
        /// </summary>
        private async Task RedrawTableAnalysis()
        {
            if (IconEditVal == "ic_save.png" || IconSumAve == "ic_fullscreen.png")
            {
                await PutTableAnalysisWithSamples();
            }
            else
            {
                await PutTableAnalysis();
            }
        }

        /// <summary>
        /// Reorders the table columns after the popup closes, then redraws. The column list is
        /// captured before OrderForAss or OrderForComb runs, and the sort is applied to that
        /// captured list.
        /// </summary>
        public async Task GoButOrderCombAccept()
        {
            
            try
            {
                IsRunning = true;
                await TryPopAsyncMopupService();
                // The table's columns are grouped by assessment, in the trial's order, or by
                // combination, in the order each first appears, then by assessment.
                var assessments = MainViewModel.GetInstance().TrialAssessments.Assesments.Select(a => a.Id).ToList();
                var columns = AssCombinationSelectorData.FinalCombinationsOrderedList;
                // By assessment: columns are sorted by their assessment's position in the trial.
                // Because OrderBy is stable, columns within one assessment keep their current
                // order. An Id missing from the trial gives IndexOf -1 and sorts first.
                if (IsOrderAssess)
                {
                    await OrderForAss();
                    AssCombinationSelectorData.FinalCombinationsOrderedList = columns
                        .OrderBy(c => assessments.IndexOf(c.CombinationData.Assessment.Id)).ToList();
                }
                else
                {
                    // By combination: the key is the index where that DisplayData first appears.
                    // For columns [A1:x, A1:y, A2:x], x gets key 0 and y gets key 1, so the result
                    // is [A1:x, A2:x, A1:y]. Ties are then ordered by assessment position.
                    OrderForComb();
                    AssCombinationSelectorData.FinalCombinationsOrderedList = columns
                        .OrderBy(c => columns.FindIndex(f => f.CombinationData.Combination.DisplayData == c.CombinationData.Combination.DisplayData))
                        .ThenBy(c => assessments.IndexOf(c.CombinationData.Assessment.Id)).ToList();
                }
                await RedrawTableAnalysis();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
            finally
            {
                // The waiting and running flags are cleared in finally, so they reset even when
                // reordering or redrawing throws.
                IsWaiting2 = false;
                IsRunning = false;
            }
            
        }

        /// <summary>
        /// Prepares and draws the table. The camera icon defaults to fullscreen and changes only
        /// when an assessment is dated today. Offline, only the icons are set before drawing.
        /// Online, samples are fetched per assessment first.
        /// </summary>
        public async Task PrepareTableAnalysisData()
        {
            try
            {

                MainViewModel.GetInstance().TrialAssessments.IsRunning = true;
                IsRunning = true;
                long idTrial = 0;
                IconCamera = "ic_fullscreen.png";
                string serverUrl = Application.Current.Resources["UrlAPI"].ToString();
                if (!await apiService.CheckConnectionAsync(serverUrl))
                {
                    // Stops at the first assessment dated today. The camera icon is set only if
                    // the edited assessment's date is today or later. When EditAssessment is null,
                    // the lifted comparison is false and the icon stays fullscreen.
                    foreach (Assesment ass in Assesments)
                    {
                        if (ass.EvDate.Date == DateTime.Now.Date)
                        {
                            IconEditVal = "ic_create.png";
                            if (MainViewModel.GetInstance().EditAssessment?.Assesment.EvDate.Date >= DateTime.Now.Date)
                            {
                                IconCamera = "ic_camera.png";
                            }
                            break;
                        }
                    }
                    await PutTableAnalysis();
                    return;
                }
                else
                {
                    // Holds the Id of the last assessment whose samples were fetched, so samples
                    // are fetched once per run of consecutive columns from the same assessment.
                    // For columns from assessments 5, 5, 7, samples are fetched for 5 and then 7;
                    // for 5, 7, 5, they are fetched for 5 three times.
                    long OldAssC = 0;
                    foreach (var item in AssCombinationSelectorData.FinalCombinationsOrderedList)
                    {
                        // The columns added here are cleared again when PutTableAnalysis rebuilds
                        // both grids.
                        allCabeceraGrid.ColumnDefinitions.Add(new ColumnDefinition
                        {
                            Width = 100
                        });
                        allPlotTrainGrid.ColumnDefinitions.Add(new ColumnDefinition
                        {
                            Width = 100
                        });

                        string labelAssText = item.CombinationData.Assessment.EvNumber;
                        // Assessments are matched by EvNumber. The trial Id is taken from the
                        // first matched assessment and passed unchanged to every later
                        // GetSamplesSer call.
                        foreach (Assesment ass in Assesments)
                        {
                            if (ass.EvNumber == labelAssText && OldAssC != ass.Id)
                            {
                                if (ass.EvDate.Date == DateTime.Now.Date)
                                {
                                    IconEditVal = "ic_create.png";
                                    if (MainViewModel.GetInstance().EditAssessment?.Assesment.EvDate.Date >= DateTime.Now.Date)
                                    {
                                        IconCamera = "ic_camera.png";
                                    }
                                }
                                if(idTrial == 0)
                                {
                                    idTrial = ass.TrialId;
                                }
                                await GetSamplesSer(ass.Id, idTrial, ass.EvNumber, ass.Use, ass.EvDate);
                                OldAssC = ass.Id;
                                break;

                            }
                        }
                    }
                    await PutTableAnalysis();
                    return;

                }
            }
            catch (Exception ex)
            {
                // The trial's running flag is cleared here and again in finally. IsRunning is
                // cleared only in finally.
                MainViewModel.GetInstance().TrialAssessments.IsRunning = false;
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return;
            }
            finally
            {
                MainViewModel.GetInstance().TrialAssessments.IsRunning = false;
                IsRunning = false;
            }
        }

        /// <summary>
        /// Closes the popup, pushes a new AssessmentAnalysisPage, and then draws the table. Both
        /// connection branches end in PutTableAnalysis; the offline branch also sets the edit and
        /// camera icons. Unlike PrepareTableAnalysisData, no samples are fetched here.
        /// </summary>
        public async Task GoButAccept()
        {
            try
            {
                await TryPopAsyncMopupService();
                AssessmentAnalysisPage assessmentAnalysisPage = new AssessmentAnalysisPage();
                await Application.Current.MainPage.Navigation.PushAsync(assessmentAnalysisPage);

                MainViewModel.GetInstance().TrialAssessments.IsRunning = true;
                IsRunning = true;
                string serverUrl = Application.Current.Resources["UrlAPI"].ToString();
                if (!await apiService.CheckConnectionAsync(serverUrl))
                {
                    foreach (Assesment ass in Assesments)
                    {
                        if (ass.EvDate.Date == DateTime.Now.Date)
                        {
                            IconEditVal = "ic_create.png";
                            if (MainViewModel.GetInstance().EditAssessment?.Assesment.EvDate.Date >= DateTime.Now.Date)
                            {
                                IconCamera = "ic_camera.png";
                            }
                            break;
                        }
                    }
                    await PutTableAnalysis();
                    return;
                }
                else
                {
                    await PutTableAnalysis();
					return;
                }
            }
            catch (Exception ex)
            {
                MainViewModel.GetInstance().TrialAssessments.IsRunning = false;
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return;
            }
            finally
            {
                // Only the trial's running flag is reset here. IsRunning is cleared by the finally
                // block in PutTableAnalysis.
                MainViewModel.GetInstance().TrialAssessments.IsRunning = false;
            }
        }

        /// <summary>
        /// Rebuilds both grids from scratch. The header grid gets two rows, with the assessment
        /// label in row 0 and the combination label in row 1. The plot grid gets one 100-wide
        /// column per entry in FinalCombinationsOrderedList and one 40-high row per plot in
        /// GetOrderedPlots order. Each cell shows "-" with no value, "." for a missing value, or
        /// the rounded sum or mean.
        /// </summary>
        public async Task PutTableAnalysis()
        {
            try {
                int countAssComb = 0;


                // Children, columns and rows are cleared first, so repeated redraws don't stack
                // old labels or definitions.
                allCabeceraGrid.Children.Clear();
                allCabeceraGrid.ColumnDefinitions.Clear();
                allCabeceraGrid.RowSpacing = 1;
                allCabeceraGrid.ColumnSpacing = 1;
                allCabeceraGrid.RowDefinitions.Clear();
                allCabeceraGrid.RowDefinitions.Add(new RowDefinition { Height = 15 });
                allCabeceraGrid.RowDefinitions.Add(new RowDefinition { Height = 90 });

                Label labelPSTText = new Label
                {
                    Text = "P-S-T",
                    Padding = new Thickness(5),
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,

                    VerticalOptions = LayoutOptions.Fill,

                    HorizontalOptions = LayoutOptions.Fill
                };
                labelPSTText.HeightRequest = 40;

                // Holds the stored values of the current combination. It is reloaded only when the
                // combination's Id changes between columns.
                List<CombinationsBD> ListValueComb = new List<CombinationsBD>();

                allPlotTrainGrid.Children.Clear();
                allPlotTrainGrid.ColumnDefinitions.Clear();
                allPlotTrainGrid.RowDefinitions.Clear();
                
                long oldId = 0;
                
                List<Plot> lPlots = await GetOrderedPlots();

                foreach (var item in AssCombinationSelectorData.FinalCombinationsOrderedList)
                {
                    allCabeceraGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = 100
                    });
                    allPlotTrainGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = 100
                    });

                    string labelAssText = item.CombinationData.Assessment.EvNumber;
                    // Find returns null when no assessment has this EvNumber; reading EvDate then
                    // throws, and the outer catch logs the error and ends the draw.
                    DateTime dateAssesment = MainViewModel.GetInstance().TrialAssessments.Assesments.Find(x => x.EvNumber == labelAssText).EvDate;

                    Label labelAss = new Label
                    {
                        Text = labelAssText,
                        FontAttributes = FontAttributes.Bold,
                        Padding = new Thickness(2),
                        FontSize = 10,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Start,

                        VerticalOptions = LayoutOptions.Fill,

                        HorizontalOptions = LayoutOptions.Fill
                    };
                    labelAss.HeightRequest = 25;

                    Label labelAssTxt = labelAss;
                    allCabeceraGrid.Add(labelAssTxt, countAssComb, 0);

                    string labelCombText = item.CombinationData.Combination.DisplayData;
                    string PSToriginal = labelCombText;
                    // For header text containing "NNNNN", the marker is replaced by the crop type
                    // name of the first crop, in assessment and crop order, that has an organism
                    // whose name contains it. After the first replacement the text no longer
                    // contains the marker, so later matches change nothing.
                    if (labelCombText.Contains("NNNNN"))
                    {
                        foreach (Assesment ass in Assesments)
                        {
                            if (ass.EvNumber == labelAssText)
                            {
                                foreach (Crop crop in ass.Crops)
                                {
                                    foreach (Organism organism in crop.Organisms)
                                    {
                                        if (organism.OrganismType.Name.Contains("NNNNN"))
                                        {
                                            PSToriginal = PSToriginal.Replace("NNNNN", crop.CropType.Name);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Label labelComb = new Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        Text = PSToriginal,
                        Padding = new Thickness(2),
                        FontSize = 10,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Start,

                        VerticalOptions = LayoutOptions.Fill,

                        HorizontalOptions = LayoutOptions.Fill
                    };
                    labelComb.HeightRequest = 110;

                    Label labelCombTxt = labelComb;
                    allCabeceraGrid.Add(labelCombTxt, countAssComb, 1);

                    int contRow = 0;

                    // Both dictionaries are keyed by EvNumber concatenated with the original
                    // DisplayData, not the replaced header text. A missing key throws
                    // KeyNotFoundException, which ends the draw. oldId starts at 0, so the first
                    // column always loads.
                    if (oldId != dictGetIdAss[labelAssText+ labelCombText])
                    {
						ListValueComb = await dataService.GetValuesCombination(dictGetIdAss[labelAssText + labelCombText]);
                        oldId = dictGetIdAss[labelAssText + labelCombText];
					}
					
                    foreach (Plot plotV in lPlots)
                    {
                        string txt = "-";

                        if (ListValueComb != null && ListValueComb.Count > 0)
                        {
                            // Selects this plot's stored rows by matching both the plot number and
                            // the treatment number.
                            List<CombinationsBD> PlotFilter = ListValueComb.FindAll(x => x.NumPlot == plotV.Number && x.NumTreatment == plotV.TreatNumber);
                            if (PlotFilter != null && PlotFilter.Count > 0)
                            {
                                long countComb = 0;
                                decimal ? sum = 0;
                                foreach (CombinationsBD comBd in PlotFilter)
                                {
                                    // Only rows whose part-rated name matches this column's
                                    // part-rated name contribute to the cell.
                                    if (comBd.PartRated == item.CombinationData.PartRatedName)
                                    {
                                        // Empty values such as "value":} or "value":, are not
                                        // valid JSON. Turning them into -1 lets the text
                                        // deserialize, and the Value >= 0 check below then skips
                                        // them.
                                        if (comBd.Combination.Contains("\"value\":}"))
                                        {
                                            comBd.Combination = comBd.Combination.Replace("\"value\":}", "\"value\":-1}");
                                        }

                                        if (comBd.Combination.Contains("\"value\":,"))
                                        {
                                            comBd.Combination = comBd.Combination.Replace("\"value\":,", "\"value\":-1,");
                                        }

                                        // Numbers are parsed with a culture built from the
                                        // device's current culture name.
                                        JsonSerializerSettings jsonSettings = new JsonSerializerSettings
                                        {
                                            Culture = System.Globalization.CultureInfo.CreateSpecificCulture(System.Globalization.CultureInfo.CurrentCulture.Name)
                                        };
                                        CombinationValue[] listValueJson = JsonConvert.DeserializeObject<CombinationValue[]>(comBd.Combination, jsonSettings);
                                        
                                        if (listValueJson != null && listValueJson.Count() > 0)
                                        {
                                            foreach (CombinationValue valCom in listValueJson)
                                            {
                                                // Only entries whose Id equals this column's
                                                // combination Id from dictGetCombAss are used.
                                                if (valCom.Id == dictGetCombAss[labelAssText + labelCombText])
                                                {
                                                    // A value flagged Missing sets the cell to "." and
                                                    // is skipped. If another entry in the same cell has
                                                    // a value, the number replaces the dot.
                                                    if (valCom.Missing.HasValue)
                                                    {
                                                        if (valCom.Missing.Value)
                                                        {
                                                            txt = ".";
                                                            continue;
                                                        }
                                                    }
                                                    // Negative values, including the -1 inserted above,
                                                    // are neither summed nor counted.
                                                    if (valCom.Value >= 0)
                                                    {
                                                        sum += valCom.Value;
                                                        countComb++;
                                                    }


                                                }
                                            }
                                            if (countComb > 0)
                                            {
                                                // A sum of 0 from counted values is shown here as
                                                // "0", because the rounding branch below runs only
                                                // when the sum is non-zero.
                                                txt = sum.ToString();
                                            }
                                        }
                                        // With the "suma.png" icon the cell shows the mean,
                                        // otherwise the sum, rounded to two decimals with trailing
                                        // zeros dropped. Values 2, 3.5 and 4 give a sum of 9.5,
                                        // shown as "9.5", or a mean of 3.1666…, shown as "3.17".
                                        // The sum is non-zero only after at least one value is
                                        // counted, so countComb is never 0 in the division.
                                        if (sum != 0)
                                        {
                                            decimal sumC = sum.Value;
                                            if (IconSumAve == "suma.png")
                                            {
                                                sumC = sum.Value / (decimal)countComb;
                                            }

                                            sumC = Math.Round(sumC, 2);
                                            txt = sumC.ToString("0.##");
                                        }

                                    }
                                }

                            }
                        }
                        Label plotTrainLabelUn = new Label
                        {
                            Text = txt,
                            FontSize = 12,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.Fill,
                            HorizontalOptions = LayoutOptions.Fill
                        };
                        plotTrainLabelUn.HeightRequest = 40;

                        Label plotTrainLabel = plotTrainLabelUn;
                        // Row definitions are added only while the first column is filled, so each
                        // plot gets exactly one 40-high row. This relies on every column iterating
                        // the same lPlots list.
                        if (countAssComb == 0)
                        {
                            allPlotTrainGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
                        }
                        
                        allPlotTrainGrid.Add(plotTrainLabel, countAssComb, contRow);


                        allPlotTrainGrid.HorizontalOptions = LayoutOptions.Center;
                        contRow++;
                    }
                    countAssComb++;
                }
                // Each column is 100 wide, so seven columns give WidthTable 700.
                WidthTable = countAssComb * 100;
                await AddValuesGrid(lPlots);
                IsRunning = false;
                MainViewModel.GetInstance().TrialAssessments.IsRunning = false;
            }
            catch (Exception ex)
            {
                MainViewModel.GetInstance().TrialAssessments.IsRunning = false;
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return;
            }
            finally
            {
                IsRunning = false;
                MainViewModel.GetInstance().TrialAssessments.IsRunning = false;
            }
        }


        /// <summary>
        /// Starts from the plots sorted by plot number. If reading the settings throws, the error
        /// is logged and this default order is returned. Enum values without a case also keep it.
        /// </summary>
        private async Task<List<Plot>> GetOrderedPlots()
        {
            List<Plot> plotsListOrdered = MainViewModel.GetInstance().TrialAssessments.Trial.Plots.OrderBy(p => p.Number).ToList();
            try
            {

                AppSettingsDataModel appSettingsDataModel = await _appSettingsService.GetAppSettings();

                switch (appSettingsDataModel.OrderDataEntry)
                {
                    case OrderDataEntryEnum.GrowingPlotNumber:
                        plotsListOrdered = MainViewModel.GetInstance().TrialAssessments.Trial.Plots.OrderBy(p => p.Number).ToList();
                        break;

                    case OrderDataEntryEnum.GrowingTreatmentNumber:
                        // Sorts by treatment number, then by plot number within a treatment. Plots
                        // 103/T1, 101/T2 and 102/T1 become 102/T1, 103/T1, 101/T2.
                        plotsListOrdered = plotsListOrdered.OrderBy(p => p.TreatNumber).ThenBy(e => e.Number).ToList();
                        break;

                    case OrderDataEntryEnum.AcrossBlocks:
                        // The block-based and serpentine orders are delegated to helper methods.
                        // Each receives the list already sorted by plot number.
                        plotsListOrdered = GetPlotsOrderedByAcrossBlocks(plotsListOrdered);
                        break;

                    case OrderDataEntryEnum.WithinBlocks:
                        plotsListOrdered = GetPlotsOrderedByOrderReplicatesWithinBlocks(plotsListOrdered);
                        break;

                    case OrderDataEntryEnum.SerpentineAcrossBlocks:
                        plotsListOrdered = GetPlotsOrderedBySerpentineAcross(plotsListOrdered);
                        break;

                    case OrderDataEntryEnum.SerpentineWithinBlocks:
                        plotsListOrdered = GetPlotsOrderedBySerpentineReplicatesWithinBlocks(plotsListOrdered);
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }

            return plotsListOrdered;
		}

    }
}
