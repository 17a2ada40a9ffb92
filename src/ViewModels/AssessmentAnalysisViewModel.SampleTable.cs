/*
 * Builds a sample-level analysis table out of three MAUI grids. allCabeceraGrid holds a header
 * column per assessment/combination, allPlotTrainGrid holds one cell per plot and sample under
 * each column, and allRowGrid labels each of those rows. PutTableAnalysisWithSamples averages
 * stored combination values for each cell and picks either an editable entry or a read-only label,
 * then calls AddValuesGridWithSamples to draw color-banded row labels. Both methods walk lPlots
 * and then samples 1..numImagsPlot in the same order, so row indices match across grids. Typing in
 * an entry goes through OnAgeTextChanged, which cleans and range-checks the number and then calls
 * SaveCurrentGridItem.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using MiroLix.Models;
using MiroLix.Models.Base;
using MiroLix.Models.Speech.Settings;
using Newtonsoft.Json;

namespace MiroLix.ViewModels
{
    public partial class AssessmentAnalysisViewModel : NotifyModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds the header and body grids from
        /// AssCombinationSelectorData.FinalCombinationsOrderedList, one 100-wide column per
        /// combination. Each cell's SpeechGridModel is collected into _speechItemsModel for later
        /// selection and saving. Errors are logged and tracked, and IsRunning is always reset in
        /// finally.
        /// </summary>
        public async Task PutTableAnalysisWithSamples()
        {
            try
            {
                IsRunning = true;
                int countAssComb = 0;
                // The header is cleared and rebuilt from scratch, so calling this again replaces
                // the old columns instead of appending to them.
                allCabeceraGrid.Children.Clear(); allCabeceraGrid.ColumnDefinitions.Clear();
                allCabeceraGrid.RowSpacing = 1; allCabeceraGrid.ColumnSpacing = 1;
                allCabeceraGrid.RowDefinitions.Clear();
                // Row 0 holds the assessment number and row 1 the combination text. Their label
                // height requests (25 and 110) are larger than these row heights.
                allCabeceraGrid.RowDefinitions.Add(new RowDefinition { Height = 15 });
                allCabeceraGrid.RowDefinitions.Add(new RowDefinition { Height = 90 });

                var labelUp = new Label
                {
                    Text = "",
                    Padding = 5,
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill
                };

                labelUp.HeightRequest = 40;

                List<CombinationsBD> listValueComb = new();

                // Must finish before the loops below, which read numImagsPlot as the number of
                // sample rows per plot.
                await GetNumImagPlot();
                allPlotTrainGrid.Children.Clear();
                allPlotTrainGrid.ColumnDefinitions.Clear();
                allPlotTrainGrid.RowDefinitions.Clear();

                // lPlots fixes the row order used by this method and by AddValuesGridWithSamples.
                var lPlots = await GetOrderedPlots();
                string lCombText = "";
                // Get Items for Speech TASK
                List<SpeechItemsAndBc> listGridItems = new();

                foreach (MiroLix.Models.AssCombination.AssCombinationOrderCombinationModel item in AssCombinationSelectorData.FinalCombinationsOrderedList)
                {
                    // The key EvNumber + DisplayData is concatenated and used to index
                    // dictGetIdAss and dictGetCombAss. Both dictionaries need an entry for every
                    // combination in the list.
                    string labelAssText = item.CombinationData.Assessment.EvNumber;
                    string labelCombText = item.CombinationData.Combination.DisplayData;
                    allCabeceraGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = 100
                    });

                    allPlotTrainGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = 100
                    });

                    var assSel = MainViewModel.GetInstance().TrialAssessments.Assesments.Find(x => x.EvNumber == labelAssText);
                    List<MiroLix.Models.PredefinedEvaluationBD> listPred = await dataService.GetPredefinedEvaluationAss(assSel.Id);
                    bool isToday = false;
                    // Only an assessment dated today can get editable cells; older ones are shown
                    // read-only.
                    if (assSel.EvDate.Date == DateTime.Now.Date)
                    {
                        isToday = true;
                    }

                    var labelUp1 = new Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        Text = labelAssText,
                        Padding = 2,
                        FontSize = 10,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Fill
                    };

                    labelUp1.HeightRequest = 25;
                    // The assessment label goes in header row 0 of this combination's column,
                    // countAssComb.
                    allCabeceraGrid.Add(labelUp1, countAssComb, 0);

                    listValueComb = await dataService.GetValuesCombination(dictGetIdAss[labelAssText + labelCombText]);
                    List<Sample> sampBD = await dataService.GetSamplesBD(Trial.Id, dictGetIdAss[labelAssText + labelCombText]);

                    var label = new Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        Text = labelCombText,
                        Padding = 2,
                        FontSize = 10,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Fill
                    };

                    label.HeightRequest = 110;
                    allCabeceraGrid.Add(label, countAssComb, 1);
                    lCombText = labelCombText;
                    int contRow = 0;
                    long idAs = dictGetIdAss[labelAssText + labelCombText];
                    // vcount caps the editable samples: a sample number above vcount gets a label
                    // even when the assessment is today's.
                    long vcount = await GetNumSamplesPlot(listPred, assSel, lCombText);

                    foreach (Plot plotV in lPlots)
                    {
                        // Every plot yields numImagsPlot consecutive rows, so the row index is
                        // contRow = plot index × numImagsPlot + (contImg − 1).
                        int contImg = 1;
                        while (contImg <= numImagsPlot)
                        {
                            // upload marks a cell as locked (read-only). textPlot defaults to "-"
                            // when there is no stored value.
                            var upload = false;
                            string? textPlot = "-";

                            if (listValueComb != null && listValueComb.Count > 0)
                            {
                                // Stored value records are matched on plot number, treatment
                                // number and sample number.
                                var comb = listValueComb.FindAll(x => x.NumPlot == plotV.Number && x.NumTreatment == plotV.TreatNumber && x.NumSample == contImg);
                                if (comb != null && comb.Count > 0)
                                {
                                    // sum and countP accumulate over every matching record for
                                    // this part rated, so the cell shows the mean across all of
                                    // them.
                                    decimal? sum = 0;
                                    long countP = 0;
                                    foreach (CombinationsBD by in comb)
                                    {
                                        // Only records whose PartRated equals the combination's
                                        // part rated name contribute. The last matching record's
                                        // IsUpload wins.
                                        if (by.PartRated == item.CombinationData.PartRatedName)
                                        {
                                            upload = by.IsUpload;
                                            // A stored JSON can hold an empty value such as
                                            // "value":} or "value":,. Writing -1 there lets it
                                            // deserialize, and the Value >= 0 check then skips it.
                                            if (by.Combination.Contains("\"value\":}"))
                                                by.Combination = by.Combination.Replace("\"value\":}", "\"value\":-1}");
                                            if (by.Combination.Contains("\"value\":,"))
                                                by.Combination = by.Combination.Replace("\"value\":,", "\"value\":-1,");

                                            // Decimal values are parsed with the current culture's
                                            // settings.
                                            var aJsonSettings = new JsonSerializerSettings
                                            {
                                                Culture = System.Globalization.CultureInfo.CreateSpecificCulture(System.Globalization.CultureInfo.CurrentCulture.Name)
                                            };
                                            var val = JsonConvert.DeserializeObject<CombinationValue[]>(by.Combination, aJsonSettings);
                                            if (val != null && val.Length > 0)
                                            {
                                                foreach (CombinationValue cCmw in val)
                                                {
                                                    // Only the entry whose Id equals this combination's
                                                    // id (from dictGetCombAss) counts.
                                                    if (cCmw.Id == dictGetCombAss[labelAssText + labelCombText])
                                                    {
                                                        // A missing entry shows "." and adds nothing to the
                                                        // sum.
                                                        if (cCmw.Missing == true) { textPlot = "."; continue; }
                                                        if (cCmw.Value >= 0) { sum = sum + cCmw.Value; countP++; }
                                                    }
                                                }
                                                // With countP > 0 the cell first shows the raw sum;
                                                // when that sum is 0 it stays "0".
                                                if (countP > 0)
                                                    textPlot = sum.ToString();
                                            }
                                            else
                                                textPlot = "-";

                                            // Turns a non-zero sum into the mean, rounded to two
                                            // decimals and printed without trailing zeros.
                                            // Example: values 3 and 4 give sum 7 and countP 2, so
                                            // 3.5 shows as "3.5"; 1, 1 and 2 give 4/3 = 1.333…,
                                            // shown as "1.33".
                                            if (sum != 0)
                                            {
                                                var suml = (decimal)(sum.Value / countP);
                                                suml = Math.Round(suml, 2);
                                                textPlot = suml.ToString("0.##");
                                            }
                                        }
                                    }
                                }
                            }

                            // If no value record marked the cell uploaded, a local sample can
                            // still lock it. The sample must match plot and sample number, have a
                            // part rated contained in the combination text, not be flagged
                            // forUpload, and have an ImageLocal longer than two characters.
                            if (!upload)
                            {
                                if (sampBD != null)
                                {
                                    foreach (var pr in sampBD)
                                    {
                                        if (plotV.Number == pr.PlotNumber && contImg == pr.SampleNumber &&
                                            labelCombText.Contains(pr.PartRated) && !pr.forUpload && pr.ImageLocal != null 
                                            && pr.ImageLocal.Length > 2)
                                            upload = true;
                                    }
                                }
                            }
                            // The cell is editable only when all three hold: the assessment is
                            // today's, nothing locked it, and the sample number is within vcount.
                            if (isToday && !upload && vcount >= contImg)
                            {
                                // An editable cell starts empty instead of showing the "-"
                                // placeholder value.
                                if (textPlot == "-") { textPlot = ""; }
                                // IsEditTemplate marks the model as backing an entry; the label
                                // branch below leaves it unset.
                                var modelData = new SpeechGridModel
                                {
                                    RowPosition = contRow,
                                    ColumnPosition = countAssComb,
                                    IsEditTemplate = true,
                                    PlotData = plotV,
                                    CombinationData = item.CombinationData,
                                    SampleNumber = contImg
                                };

                                var entryAssessmentValue = new MyEntry
                                {
                                    Text = textPlot,
                                    ReturnType = ReturnType.Go,
                                    Placeholder = "                                              " + lCombText,
                                    PlaceholderColor = Colors.White,
                                    FontSize = 12,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    VerticalOptions = LayoutOptions.Fill,
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HeightRequest = 40,
                                    BindingContext = modelData,
                                };

                                // Background and text color follow the model's IsSelected through
                                // converters, so selecting a cell's model recolors its entry.
                                entryAssessmentValue.SetBinding(Entry.BackgroundColorProperty, nameof(modelData.IsSelected),
                                                                                        converter: new Converters.BoolIsSelectedToBackgroundColorConverter());

                                entryAssessmentValue.SetBinding(Entry.TextColorProperty, nameof(modelData.IsSelected),
                                                                                        converter: new Converters.BoolIsSelectedToLabelColorConverter());

                                // OnAgeTextChanged validates each keystroke and saves the cell;
                                // Entry_Focused handles focusing the cell.
                                entryAssessmentValue.TextChanged += OnAgeTextChanged;
                                entryAssessmentValue.Focused += Entry_Focused;
                                // A row definition is added only while building the first column,
                                // and only in this editable branch. Later columns place cells at
                                // the same contRow indices.
                                if (countAssComb == 0)
                                {
                                    allPlotTrainGrid.RowDefinitions.Add(new RowDefinition
                                    {
                                        Height = 40
                                    });
                                }

                                // Keeps the entry together with its model so the cell can later be
                                // found by position and updated.
                                listGridItems.Add(new SpeechItemsAndBc
                                {
                                    EntryItem = entryAssessmentValue,
                                    ItemBc = modelData,
                                    IsEditTemplate = true
                                });
                                allPlotTrainGrid.Add(entryAssessmentValue, countAssComb, contRow);
                            }
                            else
                            {
                                // Read-only cell: same position data as an editable one, but shown
                                // as a Label.
                                var modelData = new SpeechGridModel
                                {
                                    RowPosition = contRow,
                                    ColumnPosition = countAssComb,
                                    PlotData = plotV,
                                    CombinationData = item.CombinationData,
                                    SampleNumber = contImg
                                };
                                var label1 = new Label
                                {
                                    Text = textPlot,
                                    FontSize = 12,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    VerticalOptions = LayoutOptions.Fill,
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HeightRequest = 40,
                                    BindingContext = modelData
                                };

                                label1.SetBinding(Label.BackgroundColorProperty, nameof(modelData.IsSelected),
                                                                                        converter: new Converters.BoolIsSelectedToBackgroundColorConverter());

                                label1.SetBinding(Label.TextColorProperty, nameof(modelData.IsSelected),
                                                                                        converter: new Converters.BoolIsSelectedToLabelColorConverter());

                                int col = countAssComb;

                                listGridItems.Add(new SpeechItemsAndBc
                                {
                                    LabelItem = label1,
                                    ItemBc = modelData
                                });
                                allPlotTrainGrid.Add(label1, countAssComb, contRow);

                            }

                            // contRow keeps counting across plots, so each plot-sample pair gets
                            // its own row in this column.
                            contRow++;
                            contImg++;
                        }
                    }

                    countAssComb++;
                }
                // The table is 100 units wide per column; three combinations give 300.
                WidthTable = countAssComb * 100;
                // Row labels are drawn after the body, using the same numImagsPlot and lPlots so
                // they line up with the cells.
                await AddValuesGridWithSamples(numImagsPlot, lPlots);

                // Replaces the cell list with the one just built, dropping the cells of any
                // earlier table.
                _speechItemsModel = new() { ListGridItems = listGridItems };

                IsRunning = false;

                MainViewModel.GetInstance().TrialAssessments.IsRunning = false;

            }
            catch (Exception e)
            {
                // On failure the shared TrialAssessments busy flag is cleared here; the local
                // IsRunning is cleared in finally.
                MainViewModel.GetInstance().TrialAssessments.IsRunning = false;
                Console.WriteLine(e.ToString());
                Console.Write(e.StackTrace);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>
        /// Cleans each edit of an editable cell. It keeps only digits and one decimal separator,
        /// converts separators to the current culture, limits input to two decimals, and enforces
        /// 0–100 integers for percentage combinations. finally always saves the cell, including
        /// after every early return.
        /// </summary>
        private async void OnAgeTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // isEdit is false while the alert below is shown, so edits raised in that window
                // are skipped here.
                if (!isEdit) { return; }
                Entry entry = (Entry)sender;
                if (entry.Text != null && entry.Text.Length > 0)
                {
                    // A lone "." is left as typed so the user can go on to enter a decimal.
                    if (entry.Text == ".") { return; }

                    // A last character that is not a digit, '.' or ',' is removed and the method
                    // returns. Example: "12a" becomes "12".
                    if (entry.Text.Last() != '0' && entry.Text.Last() != '1' && entry.Text.Last() != '2' && entry.Text.Last() != '3' &&
                        entry.Text.Last() != '4' && entry.Text.Last() != '5' && entry.Text.Last() != '6' && entry.Text.Last() != '7' &&
                        entry.Text.Last() != '8' && entry.Text.Last() != '9' && entry.Text.Last() != '.' &&
                        entry.Text.Last() != ',')
                    {
                        var texto = entry.Text;
                        texto = texto.Remove(texto.Length - 1);

                        entry.Text = texto;

                        return;
                    }

                    // Both '.' and ',' are turned into the culture's decimal separator. Example:
                    // with ',' as the separator, "3.5" becomes "3,5".
                    string separator = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name,
                        false).NumberFormat.NumberDecimalSeparator;
                    string srN;
                    if (separator == ".")
                        srN = entry.Text.Replace(",", ".");
                    else
                        srN = entry.Text.Replace(".", ",");

                    // A second separator typed at the end is dropped. Example: "3,5," becomes
                    // "3,5".
                    if ((srN.Substring(srN.Length - 1) == ".") || (srN.Substring(srN.Length - 1) == ","))
                    {
                        if ((srN.Count(f => f == ',') + srN.Count(f => f == '.')) > 1)
                            srN = srN.Substring(0, srN.Length - 1);
                    }

                    // Keeps at most two digits after the separator when it is not the first
                    // character. Example: "3,456" has pos 1 and length 5; 5 − 1 = 4 > 3, so it is
                    // cut to "3,45".
                    int pos = srN.IndexOf(separator);
                    if (pos > 0)
                    {
                        if (srN.Length - pos > 3)
                            srN = srN.Substring(0, pos + 3);
                    }

                    // A '%' in the placeholder, which comes from the combination text, switches on
                    // the percentage rule. The integer part is parsed for the range check.
                    if (entry.Placeholder.Contains('%'))
                    {
                        long valN = 0;

                        if (srN.Contains(separator))
                            valN = long.Parse(srN.Substring(0, srN.IndexOf(separator)));
                        else
                            valN = long.Parse(srN);

                        // Rejects values below 0 or above 100, and 100 with any separator.
                        // Example: "100,5" and "100," fail, while "99,5" passes.
                        if (valN < 0 || valN == 100 && srN.Contains(separator) || valN > 100)
                        {
                            isEdit = false;
                            // The alert is awaited with isEdit off, so the text resets below
                            // happen only after it is dismissed.
                            await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Wrong value", "You can only enter integers between 0 and 100", "Accept");
                            isEdit = true;
                            // A rejected decimal entry is cleared completely. A rejected integer
                            // loses its last digit, so "101" becomes "10".
                            if (srN.Contains(separator))
                                entry.Text = "";
                            else
                            {
                                var val = valN.ToString();
                                entry.Text = val.ToString().Substring(0, val.Length - 1);
                            }
                            return;
                        }
                        else
                            entry.Text = srN;
                    }
                    else
                    {
                        entry.Text = srN;
                    }
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err.ToString());
                Console.Write(err.StackTrace);
            }
            finally
            {
                // Runs on every path, so the cell's current text is saved whether it was accepted,
                // trimmed or cleared.
                SaveCurrentGridItem(sender as MyEntry);
            }
        }

        /// <summary>
        /// Fills allRowGrid with one 40-high label per plot and sample, in the same order as the
        /// body grid. Each label reads plot-sample-treatment, e.g. "101-2-3". It also derives
        /// numTotalSamples and colors the labels in bands. Returns true when done and false after
        /// logging an exception.
        /// </summary>
        public async Task<bool> AddValuesGridWithSamples(long numImagsPlot, List<Plot> lPlots)
        {
            try
            {
                MainViewModel mainViewModel = MainViewModel.GetInstance();
                // Background colors in hex form, passed to Color.FromArgb in turn as countFon
                // advances; the index wraps to 0 at the end of the array.
                string[] colorFon = { "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFBC8F8F",
                                    "D0CECE","F8CBAD","F2F2F2","FFE699","FFBC8F8F",
                                    "D0CECE","F8CBAD","F2F2F2","FFE699","FFBC8F8F","FFDAA520","FFF0FFF0","FFF5F5F5",
                                    "D0CECE","F8CBAD","F2F2F2","FFE699","FFFD700","FF20B2AA","FF80000","FFF0FF0","FF40E0D0","FF5F5FDC","FFFFFFF0","FFDAA520","FFF0FFF0","FFF5F5F5",
                                    "D0CECE","F8CBAD","F2F2F2","FFE699","FFFD700","FF20B2AA","FF80000","FFF0FF0","FF40E0D0","FF5F5FDC","FFFFFFF0","FFDAA520","FFF0FFF0","FFF5F5F5",
                                    "D0CECE","F8CBAD","F2F2F2","FFE699","FFFD700","FF20B2AA","FF80000","FFF0FF0","FF40E0D0","FF5F5FDC","FFFFFFF0","FFDAA520","FFF0FFF0","FFF5F5F5",
                                    "D0CECE","F8CBAD","F2F2F2","FFE699","FFFD700","FF20B2AA","FF80000","FFF0FF0","FF40E0D0","FF5F5FDC","FFFFFFF0","FFDAA520","FFF0FFF0","FFF5F5F5",
                                    "D0CECE","F8CBAD","F2F2F2","FFE699","FFFD700","FF20B2AA","FF80000","FFF0FF0","FF40E0D0","FF5F5FDC","FFFFFFF0","FFDAA520","FFF0FFF0","FFF5F5F5"};
                // numTream is the band size in plots. It comes from the largest plot ColumnNumber,
                // or otherwise from plot count divided by the number of plots in the lowest
                // treatment.
                long numTream = 0;
                var num = mainViewModel.TrialAssessments.Trial.NumPlots;
                var numImg = mainViewModel.TrialAssessments.Trial.NumPlots;

                long countR = 0;
                if (mainViewModel.TrialAssessments.Trial.Plots != null)
                {
                    Plot[] plots = mainViewModel.TrialAssessments.Trial.Plots;
                    // After sorting by treatment, countR counts the plots that share the lowest
                    // treatment number.
                    plots = plots.OrderBy(item => item.TreatNumber).ToArray();
                    if (plots != null && plots.Length > 0)
                    {
                        long firstTreatment = plots[0].TreatNumber;
                        foreach (var item in plots)
                        {
                            if (item.TreatNumber != firstTreatment)
                                break;
                            countR++;
                        }
                        numTream = plots.Max(item => item.ColumnNumber);
                        // Fallback when no plot has a column number. Example: 12 plots with 3 in
                        // the lowest treatment give 12 / 3 = 4.
                        if (numTream == 0)
                            numTream = mainViewModel.TrialAssessments.Trial.Plots.Length / countR;
                    }
                }


                // Example: numTream 4 and 2 samples per plot give numTotalSamples 8.
                numTotalSamples = numTream * numImagsPlot;

                allRowGrid.RowDefinitions.Clear(); allRowGrid.Children.Clear();

                // orderDataEntry is true for any ordering setting other than
                // GrowingTreatmentNumber. It selects banding by row count instead of by treatment
                // change.
                bool orderDataEntry = !((await _appSettingsService.GetAppSettings()).OrderDataEntry == Models.Enum.OrderDataEntryEnum.GrowingTreatmentNumber);
                int countR1 = 0;
                int countFon = 0;
                int contRow = 0;
                long numTreatm7 = 0;
                foreach (var plor1 in lPlots)
                {
                    for (int countImage = 1; countImage <= numImagsPlot; countImage++)
                    {
                        // Treatment ordering: the color advances each time the plot's treatment
                        // number differs from the previous one. The first plot seeds numTreatm7.
                        if (!orderDataEntry)
                        {
                            if (numTreatm7 == 0)
                            {
                                numTreatm7 = plor1.TreatNumber;
                            }
                            if (numTreatm7 != plor1.TreatNumber)
                            {
                                numTreatm7 = plor1.TreatNumber;
                                countFon++;
                            }
                        }
                        // Wraps the color index so any number of bands reuses the array.
                        if (colorFon.Length <= countFon) { countFon = 0; }
                        string colorFon1 = colorFon[countFon];
                        allRowGrid.RowDefinitions.Add(new RowDefinition
                        {
                            Height = 40
                        });
                        var label = new Label
                        {
                            BackgroundColor = Color.FromArgb(colorFon1),
                            Text = plor1.Number.ToString() + "-" + countImage.ToString() + "-" + plor1.TreatNumber.ToString(),
                            Padding = 5,
                            FontSize = 12,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.Fill,
                            HorizontalOptions = LayoutOptions.Fill
                        };

                        label.HeightRequest = 40;
                        // Labels go in column 0 at contRow, the same row index the body grid uses
                        // for this plot and sample.
                        allRowGrid.Add(label, 0, contRow);

                        // Other orderings: the color advances every numTream × numImagsPlot rows.
                        // Example: 4 × 2 gives a new band every 8 rows.
                        if (orderDataEntry)
                        {
                            countR1++;
                            if (countR1 >= numTream * numImagsPlot)
                            {
                                countR1 = 0;
                                countFon++;
                            }
                        }
                        contRow++;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                Console.Write(e.StackTrace);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                return false;
            }
        }
        /// <summary>
        /// Each read returns a new Command that forwards the tapped item to
        /// ExecuteEventSelectedCommand.
        /// </summary>
        public ICommand EventSelectedCommand => new Command(async (object item) => await ExecuteEventSelectedCommand(item));

        /// <summary>
        /// Only an AdvancedEventModel triggers anything. It shows an alert with the event name, the
        /// start time as HH:mm, and the description.
        /// </summary>
        async Task ExecuteEventSelectedCommand(object item)
        {
            if (item is AdvancedEventModel aEvent)
            {
                var s1 = "Selected: " + aEvent.Name;
                var s2 = $"Starts: {aEvent.Starting:HH:mm}{Environment.NewLine}Details: {aEvent.Description}";

                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(s1, s2, "Ok");
            }
        }

        /// <summary>
        /// Event data read by ExecuteEventSelectedCommand; that method uses Name, Starting and
        /// Description.
        /// </summary>
        class AdvancedEventModel
        {
            public DateTime Data { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public DateTime Starting { get; set; }
            public int Length { get; set; }
        }
    }
}
