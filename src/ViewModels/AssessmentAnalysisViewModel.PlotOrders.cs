/*
 * Arranges a trial's plots into data-entry orders, loads assessments and server samples into the
 * local database, and works out how many subsamples each plot needs. GetSamplesSer fetches plots
 * and their samples, turns each sample's evaluations into a JSON array string with
 * GetCombinations, and stores it through dataService. AddValuesGrid draws one coloured label row
 * per plot into allRowGrid, colouring by treatment. GetNumImagPlot stores the largest subsample
 * count in numImagsPlot, which both GetNumSamplesPlot overloads return as their fallback, so it
 * should run first. Most methods catch exceptions, log them to the console and Crashes, and return
 * a fallback value instead of throwing.
 */
using MiroLix.Common.Services;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Rest;
using MiroLix.Models;
using MiroLix.Models.AssCombination;
using MiroLix.Models.Base;
using MiroLix.Models.Enum;
using MiroLix.Models.Http;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using System.Globalization;

namespace MiroLix.ViewModels
{
    public partial class AssessmentAnalysisViewModel : NotifyModel
    {
        /// <summary>
        /// Column-major order: plots sort by ColumnNumber, then by Block within a column. For
        /// example, (col 2, block 1), (col 1, block 2), (col 1, block 1) become (1,1), (1,2),
        /// (2,1).
        /// </summary>
        private List<Plot> GetPlotsOrderedByAcrossBlocks(List<Plot> plotsList)
        {
            // Starts as the caller's list, so a failed sort returns the input unchanged, in its
            // original order.
            var plots = plotsList;
            try
            {
                plots = plotsList
            .OrderBy(p => p.ColumnNumber)
            .ThenBy(p => p.Block)
            .ToList();
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }

            return plots;
        }

        /// <summary>
        /// Block-major order: plots sort by Block, then by ColumnNumber within a block, which is
        /// the transpose of the across-blocks order above.
        /// </summary>
        private List<Plot> GetPlotsOrderedByOrderReplicatesWithinBlocks(List<Plot> plotsList)
        {
            var plots = plotsList;
            try
            {
                plots = plotsList
            .OrderBy(p => p.Block)
            .ThenBy(p => p.ColumnNumber)
            .ToList();
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
            return plots;
        }

        /// <summary>
        /// Serpentine order over columns: columns are taken in ascending order, and blocks run up
        /// in the first column, down in the second, and so on. With columns 1 and 2, each holding
        /// blocks 1 to 3, the result is (1,1),(1,2),(1,3),(2,3),(2,2),(2,1).
        /// </summary>
        private List<Plot> GetPlotsOrderedBySerpentineAcross(List<Plot> plotsList)
        {
            var plots = plotsList;
            try
            {
                var alternatedPlots = new List<Plot>();
                // The parity follows each column's position in the sorted sequence, not its
                // number. If column 2 has no plots, column 3 is the second group and is reversed.
                bool isEven = true;

                foreach (var group in plotsList.GroupBy(p => p.ColumnNumber).OrderBy(g => g.Key))
                {
                    var orderedColumn = group.ToList().OrderBy(p => p.Block);

                    if (!isEven)
                    {
                        // The descending sort replaces the ascending one, and the deferred
                        // ascending query is never enumerated.
                        orderedColumn = group.ToList().OrderByDescending(p => p.Block);
                    }

                    alternatedPlots.AddRange(orderedColumn);
                    isEven = !isEven;

                }

                plots = alternatedPlots;
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }

            return plots;

        }

        /// <summary>
        /// Serpentine order over blocks: blocks are taken in ascending order, with columns
        /// ascending in the first block, descending in the second, alternating after that. It
        /// mirrors the column-based serpentine with the two keys swapped.
        /// </summary>
        private List<Plot> GetPlotsOrderedBySerpentineReplicatesWithinBlocks(List<Plot> plotsList)
        {
            var plots = plotsList;
            try
            {
                var alternatedPlots = new List<Plot>();
                bool isEven = true;

                foreach (var group in plotsList.GroupBy(p => p.Block).OrderBy(g => g.Key))
                {
                    var orderedBlock = group.ToList().OrderBy(p => p.ColumnNumber);

                    if (!isEven)
                    {
                        orderedBlock = group.ToList().OrderByDescending(p => p.ColumnNumber);
                    }

                    alternatedPlots.AddRange(orderedBlock);
                    isEven = !isEven;

                }

                plots = alternatedPlots;
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
            return plots;

        }

        /// <summary>
        /// Loads the trial's assessments into Assesments as the trial's assessment list does: from
        /// the server when it answers (with the local copies that exist only on the device), sorted
        /// by day; otherwise from the local database. Offline with bReflex (a user refresh), the
        /// current list is kept.
        /// </summary>
        public async Task getDataAssessment(long idTrial, bool bReflex)
        {
            try
            {
                // The API base URL comes from the application resources and is used only to test
                // whether the server is reachable.
                string url = Application.Current.Resources["UrlAPI"].ToString();
                List<Assesment> assessments = null;
                if (await apiService.CheckConnectionAsync(url))
                {
                    var response = await _restClientService.GetAsync<TrialAssesment>("/info/assessments/?trial_id=" + idTrial.ToString());
                    if (response.IsSuccessful)
                    {
                        assessments = response.Entity.Trial_assessments;
                        // Copies that exist only on the device are appended after the server list,
                        // so a later stable sort keeps them after the server entries of the same
                        // day.
                        var localCopies = await dataService.LoadAssessmentCancel(idTrial);
                        if (localCopies != null)
                        {
                            assessments.AddRange(localCopies);
                        }
                    }
                }
                else if (bReflex)
                {
                    // Leaving here keeps the current Assesments untouched, while a non-refresh
                    // load falls through to the database.
                    return;
                }

                // Reached with a null list when the server is unreachable (and this is not a
                // refresh) or when the request fails. Both cases load from the local database.
                assessments ??= await dataService.GetAssessmentsBD(idTrial);
                // Sorting on Date.Ticks ignores the time of day. Assessments on the same day keep
                // their incoming order, because OrderBy is stable.
                Assesments = assessments.OrderBy(a => a.EvDate.Date.Ticks).ToList();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Syncs an assessment's server samples into local combinations, and always returns null.
        /// It gives up at once when offline. It shows an alert naming evalNamer if any step throws.
        /// </summary>
        public async Task<Assesment> GetSamplesSer(long idAssessment, long idTrial, String evalNamer, String use, DateTime dateAss)
        {
            try
            {
                string url = App.Current.Resources["UrlAPI"].ToString();
                bool conex = await apiService.CheckConnectionAsync(url);
                if (!conex) { return null; }

                string serv = "/info/plots/";
                serv = serv + "?assessment=" + idAssessment.ToString();
                // Entity is read without checking IsSuccessful, so a failed response is handled by
                // the catch block below.
                PlotServerResponse plots = (await _restClientService.GetAsync<PlotServerResponse>(serv)).Entity;

                List<SampleServer> ListSampleSer = new List<SampleServer>();
               
                if (plots.success)
                {
                    var breakFlag = false; // Flag to signal break

                    // Sample requests for all plots run concurrently, so ListSampleSer fills in
                    // completion order, not plot order. Plots whose request fails or returns no
                    // samples add nothing.
                    await Parallel.ForEachAsync(plots.plots.TakeWhile(_ => !Volatile.Read(ref breakFlag)), async (plotV, ct) =>
                    {
                        string serv = "/info/samples_decimal/";
                        serv = serv + "?assessment=" + idAssessment.ToString() + "&plot=" + plotV.Id.ToString();
                        var http = await _restClientService.GetAsync<SampleServerResponse>(serv);
                        if (http.IsSuccessful)
                        {
                            SampleServerResponse samplesServer = http.Entity;
                            if (samplesServer != null && samplesServer.samples != null)
                            {
                                if (samplesServer.samples.Count > 0)
                                {
                                    foreach (SampleServer sampleV in samplesServer.samples)
                                    {
                                        // List<T> is not thread-safe, so every concurrent add goes
                                        // through this lock.
                                        lock (ListSampleSer)
                                        {
                                            ListSampleSer.Add(sampleV);
                                        }
                                    }
                                }
                            }
                        }
                    });
                }

                // The user's choice from the first insert is passed back into each later insert
                // call. A null result means the user cancelled.
                string OptionSelUser = "";

                var samplesBD = new List<Sample>();
                samplesBD = await dataService.GetSamplesBD(idTrial, idAssessment);
                // With no local samples for this assessment, one placeholder sample is created for
                // each trial plot and inserted as a batch before any combination is stored.
                if (samplesBD == null || samplesBD.Count <= 0)
                {
                    foreach (Plot p in trial.Plots)
                    {
                        // The placeholder copies the plot's number, id and treatment. It carries
                        // fixed sample and part-rated values, empty combinations and the
                        // noimages.png image, and is flagged for upload.
                        var sam = new Sample
                        {
                            TrialId = trial.Id,
                            AssessmentId = idAssessment,
                            PlotNumber = p.Number,
                            PlotId = p.Id,
                            SampleNumber = 99999,
                            TreatNumber = p.TreatNumber,
                            PartRatedId = int.MaxValue,
                            Combinations = "",
                            forUpload = true,
                            PartRated = "",
                            ImageLocal = "noimages.png",
                            ImageLocalLow = "noimages.png",
                            ImageUpload = "",
                        };

                        samplesBD.Add(sam);
                    }
                    await dataService.Insert(samplesBD);
                }

                // Starts as an empty record, so the first server sample always differs from it.
                CombinationsBD OldComb = new CombinationsBD();
                foreach (SampleServer itemss in ListSampleSer)
                {
                    CombinationsBD newComb = new CombinationsBD();
                    // The sample's order value serves as both the record id and the sample number.
                    newComb.Id = itemss.order;
                    newComb.AssessmentId = idAssessment;
                    newComb.IsImage = false;
                    newComb.IsUpload = true;
                    newComb.NumSample = itemss.order;
                    newComb.NumPlot = itemss.plot.Number;
                    newComb.PlotId = itemss.plot.Id;
                    newComb.NumTreatment = itemss.plot.TreatNumber;
                    newComb.PartRated = itemss.part_rated.Name;
                    newComb.PartRateId = itemss.part_rated.Id;
                    string lConbinations = await GetCombinations(itemss.evaluations);
                    newComb.Combination = lConbinations;

                    // OldComb only tracks the last sample that differed from its predecessor.
                    // Whatever that comparison gives, the Length >= 4 clause means any sample with
                    // a non-empty combination string enters this branch.
                    if (OldComb.AssessmentId != newComb.AssessmentId
                        || OldComb.NumPlot != newComb.NumPlot
                        || OldComb.NumSample != newComb.NumSample
                        || OldComb.NumTreatment != newComb.NumTreatment
                        || OldComb.PartRated != newComb.PartRated
                        || OldComb.PartRateId != newComb.PartRateId
                        || newComb.Combination.Length >= 4)
                    {
                        OldComb = newComb;
                        // GetCombinations returns "[]" (length 2) when no evaluation produced an
                        // entry. Any real entry makes the string far longer, so only samples with
                        // values are stored.
                        if (newComb.Combination.Length >= 4)
                        {
                            OptionSelUser = await dataService.InserOrReplaceOnlyCombination(newComb, OptionSelUser, Trial.Id);
                            // A null choice abandons the sync: the current page is popped, the
                            // trial assessments view is opened, and no further samples are stored.
                            if (OptionSelUser == null)
                            {
                                MainViewModel mainViewModel = MainViewModel.GetInstance();
                                await App.Current.MainPage.Navigation.PopAsync(false);
                                mainViewModel.GoTrialAssessmentsViewModel();
                                return null;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any failure (missing plots entity, network or database error) lands here. The
                // user is alerted, the error is logged, and null is returned like on success.
                await App.Current.MainPage.DisplayAlert("Server call error", "It has not been possible to receive the answer of assessment: " + evalNamer, "Accept");
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);

                return null;
            }
        }

        /// <summary>
        /// Builds a JSON array string such as [{"id":7, "value":3.46},{"id":9,
        /// "value":0,"missing":true}] from server evaluations. Values are normalised to dot
        /// decimals with at most two decimal places.
        /// </summary>
        private async Task<string> GetCombinations(List<EvaluationServer> eval)
        {
            // Duplicates by combination_id collapse to the last occurrence. Groups keep the
            // position where each id first appears.
            eval = eval
            .GroupBy(e => e.combination_id)
            .Select(g => g.Last())
            .ToList();

            // Commas are added only once the string is longer than two characters, that is after
            // the first entry, so the first entry has no leading comma.
            string lconbinations = "[";
            foreach (EvaluationServer ev in eval)
            {
                if (ev.value != null)
                {
                    if (ev.value.ToString().Length > 0)
                    {
                        string value = ev.value.ToString().Replace(',', '.');
                        // A value that is only a decimal separator is written as a missing entry
                        // with value 0.
                        if (value.ToString() == ".")
                        {
                            if (lconbinations.Length > 2)
                                lconbinations = lconbinations + ",";
                            lconbinations = lconbinations + "{\"id\":" + ev.combination_id.ToString() + ", \"value\":0,\"missing\":true}";
                        }
                        else
                        {
                            value = value.ToString().Replace(',', '.');
                            // A trailing separator is dropped, so "7." becomes "7".
                            if (value.Substring(ev.value.ToString().Length - 1, 1) == ".")
                            {
                                value = value.Substring(0, value.Length - 1);
                            }
                            if (lconbinations.Length > 2)
                                lconbinations = lconbinations + ",";
                            int posComa = value.IndexOf('.');
                            // More than two decimals are rounded to two and cut to the integer
                            // part plus three characters. For example, "3,456" becomes "3.456",
                            // rounds to 3.46, and is written as "3.46".
                            if (posComa > 0 && value.Length - posComa > 3)
                            {
                                value = Math.Round(decimal.Parse(value, CultureInfo.InvariantCulture), 2).ToString().Substring(0, posComa + 3);
                                // decimal.ToString uses the current culture and may produce a
                                // comma, so the separator is normalised again.
                                value = value.ToString().Replace(',', '.');
                            }
                            // A single trailing ".0" is removed ("5.0" becomes "5"), while "2.00"
                            // and "5.10" stay as they are.
                            if (posComa > 0 && value.Length > 2 && value.Substring(value.Length - 2, 2) == ".0")
                            {
                                value = value.Substring(0, value.Length - 2);
                            }
                            lconbinations = lconbinations + "{\"id\":" + ev.combination_id.ToString() + ", \"value\":" + value + "}";
                        }
                    }
                }
                // This check is independent of the value branch. An evaluation that has both a
                // value and Missing set produces two entries with the same id.
                if (ev.Missing != null)
                {
                    if ((bool)ev.Missing)
                    {
                        if (lconbinations.Length > 2)
                            lconbinations = lconbinations + ",";
                        lconbinations = lconbinations + "{\"id\":" + ev.combination_id.ToString() + ", \"value\":0,\"missing\":true}";
                    }
                }
            }
            lconbinations = lconbinations + "]";
            return lconbinations;
        }

        /// <summary>
        /// Counts plots with the given treatment number that come before the plot with the given
        /// id, in order of plot Number. For plots 101(T1), 102(T2), 103(T1), 104(T1), the count for
        /// 104 and T1 is 2. If the id is absent, every plot of that treatment is counted.
        /// </summary>
        public static int CountTreatNumberBeforeId(List<Plot> plots, long id,long treatNumber)
        {
            List<Plot> sortedPlots = plots.OrderBy(p => p.Number).ThenBy(p => p.TreatNumber).ToList();
            int count = 0;
            foreach (Plot plot in sortedPlots)
            {
                if (plot.Id == id)
                {
                    break;  // Return the count when the plot with the given id is found
                }
                if (plot.TreatNumber == treatNumber)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Rebuilds allRowGrid with one 40-unit row for each plot in lPlots, in list order. Each
        /// row holds a label "Number-TreatNumber" coloured by treatment or by replicate. Returns
        /// false if anything throws.
        /// </summary>
        public async Task<bool> AddValuesGrid(List<Plot> lPlots)
        {
            try
            {
                MainViewModel mainViewModel = MainViewModel.GetInstance();

                string[] colorFon = new string[]  {
            "D0CECE" , "F8CBAD" , "F2F2F2" , "FFE699" , "FFBC8F8F",
            "D0CECE" , "F8CBAD" , "F2F2F2" , "FFE699" , "FFBC8F8F",
            "D0CECE" , "F8CBAD" , "F2F2F2" , "FFE699" , "FFBC8F8F",
            "FFDAA520" , "FFF0FFF0" , "FFF5F5F5" , "D0CECE" , "F8CBAD" , "F2F2F2" , "FFE699" , "FFFD700" , "FF20B2AA" , "FF80000" , "FFF0FF0" , "FF40E0D0" , "FF5F5FDC" , "FFFFFFF0",
            "FFDAA520" , "FFF0FFF0" , "FFF5F5F5" , "D0CECE" , "F8CBAD" , "F2F2F2" , "FFE699" , "FFFD700" , "FF20B2AA" , "FF80000" , "FFF0FF0" , "FF40E0D0" , "FF5F5FDC" , "FFFFFFF0",
            "FFDAA520" , "FFF0FFF0" , "FFF5F5F5" , "D0CECE" , "F8CBAD" , "F2F2F2" , "FFE699" , "FFFD700" , "FF20B2AA" , "FF80000" , "FFF0FF0" , "FF40E0D0" , "FF5F5FDC" , "FFFFFFF0",
            "FFDAA520" , "FFF0FFF0" , "FFF5F5F5" , "D0CECE" , "F8CBAD" , "F2F2F2" , "FFE699" , "FFFD700" , "FF20B2AA" , "FF80000" , "FFF0FF0" , "FF40E0D0" , "FF5F5FDC" , "FFFFFFF0",
            "FFDAA520" , "FFF0FFF0" , "FFF5F5F5" , "D0CECE" , "F8CBAD" , "F2F2F2" , "FFE699" , "FFFD700" , "FF20B2AA" , "FF80000" , "FFF0FF0" , "FF40E0D0" , "FF5F5FDC" , "FFFFFFF0",
            "FFDAA520" , "FFF0FFF0" , "FFF5F5F5"};

                int maxRows;
                int numPlots = mainViewModel.TrialAssessments.Trial.NumPlots;
                int columns = mainViewModel.TrialAssessments.Trial.NumPlots;
                long treatId = 0;
                int numberNewTreat = 0;
                bool group = false;
                // Finds how many plots share the lowest treatment number. When no plot has a
                // column number, rows are computed as total plots divided by that count. The count
                // is at least 1 whenever plots exist, so the division cannot be by zero.
                if (mainViewModel.TrialAssessments.Trial.Plots != null)
                {

                    var plots = mainViewModel.TrialAssessments.Trial.Plots;
                    plots = plots.OrderBy(item => item.TreatNumber).ToArray();

                    if (plots != null && plots.Length != 0)
                    {
                        treatId = plots[0].TreatNumber;
                        foreach (var plotT in plots)
                        {
                            if (plotT.TreatNumber != treatId)
                            {
                                break;
                            }
                            numberNewTreat = numberNewTreat + 1;
                        }
                        var numColumn = plots.Max(item => item.ColumnNumber);
                        if (numColumn == 0)
                            maxRows = mainViewModel.TrialAssessments.Trial.Plots.Length / numberNewTreat;
                    }
                }
                // The grid is cleared first, so repeated calls do not stack rows from earlier
                // calls.
                allRowGrid.RowDefinitions.Clear();
                allRowGrid.Children.Clear();
                var indColor = 0;
                int contAssCom = 0;
                long oldTreatNumber = 0;
                // With the GrowingTreatmentNumber order, colours step per treatment. Any other
                // data-entry order colours each plot by its replicate index within its treatment.
                group = (await _appSettingsService.GetAppSettings()).OrderDataEntry == OrderDataEntryEnum.GrowingTreatmentNumber ? false : true;
                List<long> treat = new List<long>();
                foreach (Plot item in lPlots)
                {
                    if (!group)
                    {
                        // Zero marks "no treatment seen yet". The colour index advances each time
                        // the treatment changes between consecutive plots, so a list sorted by
                        // treatment gets one colour per treatment.
                        if (oldTreatNumber == 0)
                        {
                            oldTreatNumber = item.TreatNumber;
                        }
                        if (oldTreatNumber != item.TreatNumber)
                        {
                            oldTreatNumber = item.TreatNumber;
                            indColor++;
                        }
                    }
                    else
                    {
                        // The index is the number of earlier plots of the same treatment, so first
                        // replicates share the first colour, second replicates the next, and so
                        // on. Each call re-sorts the whole list.
                        var indColorP = CountTreatNumberBeforeId(lPlots, item.Id,item.TreatNumber);
                        indColor = indColorP;
                    }
                    // An index past the end of the palette wraps back to the first colour.
                    if (colorFon.Length <= indColor)
                        indColor = 0;
                    string colorFondo = colorFon[indColor];
                    allRowGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
                    Label lblValue = new Label
                    {
                        BackgroundColor = Color.FromArgb(colorFondo),
                        Text = item.Number.ToString() + "-" + item.TreatNumber.ToString(),
                        Padding = 5,
                        FontSize = 12,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Fill,
                        HeightRequest = 40

                    };
                    // Labels go in column 0, one row per plot, in the same order as lPlots.
                    allRowGrid.Add(lblValue, 0, contAssCom);
                    contAssCom++;
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);

                return false;
            }
        }

        /// <summary>
        /// Sets numImagsPlot to the largest Subsamples_number among the selector's final ordered
        /// combinations, or 0 when that list is empty. The connection check does not affect the
        /// result.
        /// </summary>
        public async Task GetNumImagPlot()
        {
            numImagsPlot = 0;
            string url = App.Current.Resources["UrlAPI"].ToString();
            bool conex = await apiService.CheckConnectionAsync(url);
            foreach (AssCombinationOrderCombinationModel combExtract in AssCombinationSelectorData.FinalCombinationsOrderedList)
            {
                string desCrop = combExtract.CombinationData.Assessment.EvNumber;
                if (numImagsPlot < combExtract.CombinationData.Combination.CombinationData.Subsamples_number)
                {
                    numImagsPlot = combExtract.CombinationData.Combination.CombinationData.Subsamples_number;
                }
            }
        }

        /// <summary>
        /// Returns the first subsample count that matches partRate among the assessment's
        /// combinations whose part rated belongs to the assessment. Matching is by substring, so
        /// "Leaf" also matches "Leaf sheath". When nothing matches, numImagsPlot is returned.
        /// </summary>
        public async Task<long> GetNumSamplesPlot(Assesment ass, string partRate)
        {
            long numImg = numImagsPlot;
            string url = App.Current.Resources["UrlAPI"].ToString();
            bool conex = await apiService.CheckConnectionAsync(url);
            var listPred = await dataService.GetPredefinedEvaluationAss(ass.Id);
            foreach (Crop crop in ass.Crops)
            {
                foreach (Organism item in crop.Organisms)
                {
                    foreach (Combination item2 in item.Combinations)
                    {
                        foreach (PartRated varPR in ass.PartsRated)
                        {
                            if (item2.PartRated.Id == varPR.Id)
                            {
                                if (!conex)
                                {
                                    // Offline, the predefined evaluations are checked first, then
                                    // the stored PartRatePen results for this part. The online
                                    // rule below still applies if neither matches.
                                    foreach (PredefinedEvaluationBD itemPre in listPred)
                                    {
                                        if (partRate.Contains(itemPre.Name))
                                        {
                                            return itemPre.SubsampleNumber;
                                        }
                                    }
                                    // This database read is repeated for every matching
                                    // combination while offline.
                                    var numRatedPenList = await dataService.GetPartRatePen(ass.Id);
                                    foreach (PartRatePen itemQu in numRatedPenList)
                                    {
                                        if (varPR.Id == itemQu.IdPartRated)
                                        {
                                            if (partRate.Contains(item2.PartRated.Name))
                                                return itemQu.Resul;
                                        }
                                    }
                                }
                                // Both online and offline, the combination's own subsample count
                                // is returned when partRate contains its part-rated name.
                                if (partRate.Contains(item2.PartRated.Name))
                                    return item2.Subsamples_number;
                            }
                        }
                    }
                }
            }
            return numImg;
        }

        /// <summary>
        /// Unlike the other overload, this one returns the largest matching count instead of the
        /// first. Names match only as "/Name/", so partRate is expected to be slash-delimited, such
        /// as "/Leaf/Fruit/". With Leaf at 3 and Fruit at 5, the result is 5.
        /// </summary>
        public async Task<long> GetNumSamplesPlot(List<PredefinedEvaluationBD> listPred, Assesment ass, string partRate)
        {
            long numImg = numImagsPlot;
            string url = App.Current.Resources["UrlAPI"].ToString();
            bool conex = await apiService.CheckConnectionAsync(url);
            long numMaxImag = 0;
            foreach (Crop crop in ass.Crops)
            {
                foreach (Organism item in crop.Organisms)
                {
                    foreach (Combination item2 in item.Combinations)
                    {
                        foreach (PartRated varPR in ass.PartsRated)
                        {
                            if (!conex)
                            {
                                foreach (PredefinedEvaluationBD itemPre in listPred)
                                {
                                    // Predefined evaluations are supplied by the caller instead of
                                    // being loaded here. They count only while offline.
                                    if (partRate.Contains("/" + itemPre.Name + "/"))
                                    {
                                        if (numMaxImag < itemPre.SubsampleNumber)
                                        {
                                            numMaxImag = itemPre.SubsampleNumber;
                                        }
                                    }
                                }
                                var numRatedPenList = await dataService.GetPartRatePen(ass.Id);

                                // Every PartRatePen row counts once partRate contains the
                                // combination's part name, whatever part id the row has.
                                foreach (PartRatePen itemQu in numRatedPenList)
                                {
                                    if (partRate.Contains("/" + item2.PartRated.Name + "/"))
                                    {
                                        if (numMaxImag < itemQu.Resul)
                                        {
                                            numMaxImag = itemQu.Resul;
                                        }
                                    }
                                }
                            }
                            // This check runs once for each part rated in the assessment. The
                            // repetition does not change the maximum.
                            if (partRate.Contains("/" + item2.PartRated.Name + "/"))
                            {
                                if (numMaxImag < item2.Subsamples_number)
                                {
                                    numMaxImag = item2.Subsamples_number;
                                }
                            }
                        }
                    }
                }
            }
            // A maximum of 0 means nothing matched, so the value from GetNumImagPlot is returned
            // instead.
            if (numMaxImag > 0)
                return numMaxImag;
            else
                return numImg;
        }

    }
}
