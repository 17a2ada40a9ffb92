/*
 * Moves the editor's plot-and-sample cursor from one trial plot to the next, and saves and reloads
 * the combination values shown in the entry grid. CommandNextPlot is the main path. Guarded by the
 * ChangeCombination flag, it saves the current combinations and copies the current plot's number,
 * block, column and treatment into the shared cursor fields. It then reads the data-entry order
 * from the app settings, lets one Order method move the cursor, and loads and redraws the data for
 * the new plot at sample 1. The Order methods overwrite the same state (NumPlotCom, numBlock,
 * numColumnNumber, plotId, NumSampCom and, for treatment order, TreatmentCom), and the grid-based
 * ones step within maxBlock and maxColumnNumber; the Prev variants walk the same orders backwards.
 * GetCombinationsValuesFromGridData turns the grid entries into a JSON array string, and the menu
 * and back commands route user choices to other parts of the view model.
 */
using MiroLix.Common.Services;
using MiroLix.Interfaces;
using MiroLix.Models;
using MiroLix.Models.EditCombinations;
using MiroLix.Common;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Mopups.Services;
using MiroLix.Models.AppSettings;
using Microsoft.AppCenter.Crashes;

namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel
    {
        /// <summary>
        /// Builds a JSON array such as [{"id":5, "value":2.5},{"id":7, "value":0,"missing":true}]
        /// after first pulling the current text of each grid row into the matching item. The items
        /// are changed in place, because their Entrytext is overwritten from the grid. Items whose
        /// Entrytext is null or empty are left out entirely, so a list with nothing typed yields
        /// "[]".
        /// </summary>
        private string GetCombinationsValuesFromGridData(IEnumerable<CombinationItemModel> combinations)
        {
            var txtOne = "[";
            if (_gridDataCombination != null)
            {
                // The grid holds four children per row, with the crop label at i and the Entry at
                // i+3, so stepping by four always lands on a row's label. A row whose label
                // matches no item's DisplayDataCrop is skipped, and if several items share that
                // text only the first one gets the value.
                for (var i = 0; i < _gridDataCombination.Children.ToList().Count; i = i + 4)
                {
                    var firstLabel = (Microsoft.Maui.Controls.Label)_gridDataCombination.Children[i];
                    var selectedCombination = combinations.FirstOrDefault(c => c.DisplayDataCrop == firstLabel.Text);
                    if (selectedCombination != null)
                    {
                        var entry = (Microsoft.Maui.Controls.Entry)_gridDataCombination.Children[i + 3];
                        selectedCombination.Entrytext = entry.Text;
                    }
                }
            }

            foreach (var item in combinations)
            {
                if (item.Entrytext != null && item.Entrytext.Length > 0)
                {
                    // Commas become dots, so "2,5" and "2.5" are written alike. Replace swaps one
                    // character for one, so datBD keeps the length of Entrytext, and the
                    // trailing-dot check below relies on that.
                    var datBD = item.Entrytext.Replace(',', '.');
                    // An entry holding only a separator, "," or ".", is written as a missing value
                    // with value 0 instead of as a number.
                    if (datBD == ".")
                    {
                        // txtOne stays "[" (length 1) until the first object is appended, so a
                        // comma goes before every object except the first.
                        if (txtOne.Length > 2)
                        {
                            txtOne += ",";
                        }

                        txtOne += "{\"id\":" + item.Id + ", \"value\":0,\"missing\":true}";
                    }
                    else
                    {
                        // Index Entrytext.Length - 1 is also the last character of datBD, since
                        // the lengths match. A trailing separator is dropped, so "12," becomes
                        // "12".
                        if (datBD.Substring(item.Entrytext.Length - 1, 1) == ".")
                        {
                            datBD = datBD.Substring(0, datBD.Length - 1);
                        }

                        if (txtOne.Length > 2)
                        {
                            txtOne += ",";
                        }

                        // A value that starts with the dot gets a leading zero, so ".5" is written
                        // as 0.5, a JSON number.
                        if (datBD.StartsWith("."))
                        {
                            datBD = "0" + datBD;
                        }

                        // posDot is taken after the leading zero is added, so for ".5" it is 1,
                        // not 0. With no dot it is -1, and both checks below are skipped.
                        var posDot = datBD.IndexOf(".");
                        // Digits after the second decimal are cut, not rounded: "3.14159" becomes
                        // "3.14" and "2.999" becomes "2.99".
                        if (posDot > 0 && datBD.Length - posDot > 3)
                        {
                            datBD = datBD.Substring(0, posDot + 3);
                        }

                        // A trailing ".0" is removed, so "3.0" becomes "3" and ".0" (made "0.0"
                        // above) becomes "0". "3.00" is kept as it is, because its last two
                        // characters are "00".
                        if (posDot > 0 && datBD.Length > 2 && datBD.Substring(datBD.Length - 2, 2) == ".0")
                        {
                            datBD = datBD.Substring(0, datBD.Length - 2);
                        }

                        // The value is written unquoted, as a JSON number.
                        txtOne += "{\"id\":" + item.Id + ", \"value\":" + datBD + "}";
                    }
                }
            }

            txtOne += "]";
            return txtOne;
        }

        /// <summary>
        /// Looks up the sample by the numPlotCom and numSampCom fields and refreshes IsUpload and
        /// IsImage from it. The database write happens only when that sample has a local image that
        /// is neither empty nor "noimages.png" (compared ignoring case). With no matching sample,
        /// or no image, nothing is saved and no error is raised.
        /// </summary>
        public async Task SaveCombintationSample(string combination)
        {
            try
            {
                var sam = _samples.Find(x => x.PlotNumber == numPlotCom && x.SampleNumber == numSampCom);
                if (sam != null)
                {
                    // IsUpload is set to the inverse of the sample's forUpload flag, and this
                    // happens even when no save follows.
                    IsUpload = !sam.forUpload;
                    if (sam.ImageLocal != null && sam.ImageLocal.ToLower() != "noimages.png" && sam.ImageLocal != "")
                    {
                        IsImage = true;
                        // The plot number is passed from the numPlotCom field, while the sample
                        // number comes from the NumSampCom property.
                        await dataService.SaveCombintationSampleBD(Assesment.Id, numPlotCom, NumSampCom, partRatesId, combination);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the data service, is written to the console and
                // reported to App Center, then swallowed, so callers never see the exception.
                Console.WriteLine(ex);
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Each read of this property creates a new Command instance.
        /// </summary>
        public ICommand ButCommandExitEditComb
        {
            get { return new Command(async () => await CommandExitEditComb()); }
        }

        /// <summary>
        /// Each step is awaited before the next begins: the combination is saved before the edit is
        /// cancelled, and the carousel is refilled only after both have finished.
        /// </summary>
        public async Task CommandExitEditComb()
        {
            await SaveCombination();
            await GoButCancelCommand();
            await AddDataCarosuel();
        }

        public ICommand ComMenu
        {
            get { return new Command(async () => await MenuSecundary()); }
        }

        /// <summary>
        /// Shows an action sheet and runs the chosen action. The "Samples details" option is
        /// offered only while IsSampleImages is true.
        /// </summary>
        private async Task MenuSecundary()
        {
            var action = string.Empty;
            if (IsSampleImages)
            {
                action = await Microsoft.Maui.Controls.Application.Current.MainPage.CustomDisplayActionSheet(null, "Cancel", null, TxtChangeSamGen, "Samples details", "Settings", "Upload All", "Delete All");
            }
            else
            {
                action = await Microsoft.Maui.Controls.Application.Current.MainPage.CustomDisplayActionSheet(null, "Cancel", null, TxtChangeSamGen, "Settings", "Upload All", "Delete All");
            }

            // A null result or "Cancel" ends the method without any action.
            if (action == null || action == "Cancel")
            {
                return;
            }

            // TxtChangeSamGen is a property, not a constant, so it cannot be a switch case label
            // and is tested before the switch. Text that matches none of the cases does nothing.
            if (action == TxtChangeSamGen)
            {
                await GoChangeSampleGeneral();
                return;
            }
            switch (action)
            {
                case "Samples details":
                    GoSamplesDetails();
                    break;

                case "Settings":
                    SettingsCommandExecute();
                    break;

                case "Upload All":
                    await UpdateImagesAssessment();
                    break;

                case "Delete All":
                    await DeleteAllSampleAssessment();
                    break;
            }
        }

        public ICommand CommBack
        {
            get { return new Command(async () => await GoBack()); }
        }

        /// <summary>
        /// The command does nothing while any popup is on the Mopups stack, so the page is not left
        /// from under an open popup.
        /// </summary>
        public async Task GoBack()
        {
            if (MopupService.Instance.PopupStack.Count < 1)
            {
                await GoInit();
            }
        }

        /// <summary>
        /// Leaves the edit page only when the shared EditAssessment exists and its IsEnable is
        /// false. For an assessment dated today or later, the user must confirm through
        /// ShowMessageBack; for an earlier date the page is popped without asking. The carousel is
        /// refilled in every case, including when the page stays.
        /// </summary>
        public async Task GoInit()
        {
            var main = MainViewModel.GetInstance();

            if (main.EditAssessment != null && !main.EditAssessment.IsEnable)
            {
                var answer = true;
                if (Assesment.EvDate.Date >= DateTime.Now.Date)
                {
                    answer = await main.EditAssessment.ShowMessageBack();
                }

                if (answer)
                {
                    // Pops the page without animation, then switches the main view model to the
                    // trial assessments list.
                    await Application.Current.MainPage.Navigation.PopAsync(false);
                    main.GoTrialAssessmentsViewModel();
                }
            }

            await AddDataCarosuel();
        }

        /// <summary>
        /// ChangeCombination works as a re-entry guard: a second call while a move is in progress
        /// returns at once. The flag is cleared after the new plot's data loads, and again in the
        /// catch block, so a failure does not leave navigation locked.
        /// </summary>
        public async Task CommandNextPlot()
        {
            try
            {
                if (ChangeCombination)
                {
                    return;
                }
                ChangeCombination = true;
                // The current values are saved while the cursor still points at the plot they
                // belong to.
                await SaveCurrentCombinationsToDb(EditCombinationsData);

                // The cursor fields are reseeded from EditCombinationsData's current plot on every
                // call, so the Order methods start from the plot on screen, and the sample always
                // restarts at 1.
                maxBlock = EditCombinationsData.PlotsMaxBlock;
                maxColumnNumber = EditCombinationsData.PlotsMaxColumnNumber;
                NumPlotCom = EditCombinationsData.CurrentCombinations.CurrentPlot.Number;
                numBlock = EditCombinationsData.CurrentCombinations.CurrentPlot.Block;
                numColumnNumber = EditCombinationsData.CurrentCombinations.CurrentPlot.ColumnNumber;
                TreatmentCom = EditCombinationsData.CurrentCombinations.CurrentPlot.TreatNumber;
                plotId = EditCombinationsData.CurrentCombinations.CurrentPlot.Id;
                NumSampCom = 1;

                var settings = await _appSettingsService.GetAppSettings();

                // Treatment order is handled before the grid check because it uses no block or
                // column bounds, so it also works for plots without a grid layout.
                if (settings.OrderDataEntry == Models.Enum.OrderDataEntryEnum.GrowingTreatmentNumber)
                {
                    OrderTreatmentNumber();
                }

                else if (maxBlock > 0 && maxColumnNumber > 0)
                {
                    // The block and column orders run only when both bounds are above zero.
                    // Otherwise plot-number order is used; for example, AcrossBlocks with maxBlock
                    // 0 falls back to OrderNumPlot.
                    switch (settings.OrderDataEntry)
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
                else
                {
                    OrderNumPlot();
                }

                // The plot and sample are read after the Order method has run, so the load uses
                // the moved cursor. When an Order method returns without moving, the same plot is
                // reloaded.
                var numPlotCom = NumPlotCom;
                var numSampCom = NumSampCom;
                await LoadEditCombinationDataFromPlotAndSample(EditCombinationsData, numPlotCom, numSampCom);
                ChangeCombination = false;
                UpdateEditCombinationGridValues();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                ChangeCombination = false;
            }
        }

        /// <summary>
        /// Asks the combination view, if one is attached, to rebuild its grid; errors are logged
        /// and swallowed.
        /// </summary>
        private void UpdateEditCombinationGridValues()
        {
            try
            {
                _editCombinationView?.ReloadGridDataCombination();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Copies values from the shared EditAssessment's DataCombination into the grid rows, using
        /// the same four-children layout: label at i, previous-value label at i+1, MyEntry at i+3.
        /// Only items whose DisplayDataCrop equals the row label and whose Name equals SuuPR are
        /// applied; if several match, the last one in the list wins.
        /// </summary>
        private void UpdateGridCombination()
        {
            try
            {
                if (_gridDataCombination != null)
                {
                    for (var i = 0; i < _gridDataCombination.Children.ToList().Count; i = i + 4)
                    {
                        var label0 = (Microsoft.Maui.Controls.Label)_gridDataCombination.Children[i];
                        foreach (var item in MainViewModel.GetInstance().EditAssessment.DataCombination)
                        {

                            var pr_entry = (MyEntry)_gridDataCombination.Children[i + 3];
                            if ((item.DisplayDataCrop == label0.Text) && item.Name == MainViewModel.GetInstance().EditAssessment.SuuPR)
                            {
                                if (pr_entry != null)
                                {
                                    pr_entry.Text = item.Entrytext;
                                }

                                // The entry's enabled state follows the item's IsEnab, and the
                                // previous value is shown centred, at font size 15, in the row's
                                // second child.
                                pr_entry.IsEnabled = item.IsEnab;
                                var prev_exit = (Microsoft.Maui.Controls.Label)_gridDataCombination.Children[i + 1];
                                prev_exit.HorizontalOptions = LayoutOptions.Center;
                                prev_exit.FontSize = 15;
                                if (prev_exit != null)
                                {
                                    prev_exit.Text = item.PrevValue;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        #region Ordinas

        /// <summary>
        /// Moves to the plot with the next higher Number. With plots 101, 102 and 103, a current
        /// plot of 102 gives 103, and 103 wraps around to 101. If the trial has no plots,
        /// plotsOrder[0] throws.
        /// </summary>
        public void OrderNumPlot()
        {
            var iterate = false;
            var plotsOrder = trial.Plots.OrderBy(p => p.Number).ToList();
            foreach (var p in plotsOrder)
            {
                if (p.Number > NumPlotCom)
                {
                    NumPlotCom = p.Number;
                    numBlock = p.Block;
                    numColumnNumber = p.ColumnNumber;
                    plotId = p.Id;
                    NumSampCom = 1;
                    iterate = true;
                    break;
                }
            }

            // On wrap, only the number, id and sample are set; numBlock and numColumnNumber keep
            // their earlier values.
            if (!iterate)
            {
                NumPlotCom = plotsOrder[0].Number;
                plotId = plotsOrder[0].Id;
                NumSampCom = 1;
                NumSampCom = 1;
            }
        }

        /// <summary> Order by treatment number, then plot number</summary>
        private void OrderTreatmentNumber()
        {

            // Plots are sorted by TreatNumber, then Number. For example, with 101 and 103 in
            // treatment 1 and 102 and 104 in treatment 2, the order is 101, 103, 102, 104. From
            // 103 no higher plot of treatment 1 exists, so 102 is taken; from 104 it wraps to 101.
            var plotsOrder = trial.Plots
                  .OrderBy(p => p.TreatNumber)
                  .ThenBy(p => p.Number)
                  .ToList();

            // Because the list is sorted, this returns the lowest higher plot number within the
            // current treatment. The fallback returns the lowest plot of the nearest higher
            // treatment.
            var nextPlot = plotsOrder.Where(p => p.TreatNumber == TreatmentCom
            && p.Number > NumPlotCom).FirstOrDefault();

            if (nextPlot == null)
            {
                nextPlot = plotsOrder.FirstOrDefault(p => p.TreatNumber > TreatmentCom);
            }

            if (nextPlot != null)
            {
                NumPlotCom = nextPlot.Number;
                numBlock = nextPlot.Block;
                numColumnNumber = nextPlot.ColumnNumber;
                plotId = nextPlot.Id;
                NumSampCom = 1;
                TreatmentCom = nextPlot.TreatNumber;
            }
            else
            {
                // Wrapping leaves numBlock and numColumnNumber unchanged, as in OrderNumPlot.
                NumPlotCom = plotsOrder[0].Number;
                plotId = plotsOrder[0].Id;
                NumSampCom = 1;
                TreatmentCom = plotsOrder[0].TreatNumber;
            }
        }

        /// <summary> Order by Block and Columns and SerpentineAcross </summary>
        public async Task OrderSerpentineAcross()
        {
            // Walks the grid column by column and reverses direction in every other column.
            // Columns in odd positions run from block 1 up to maxBlock; columns in even positions
            // run back down to block 1. Example with maxBlock 3 and columns 1 and 2: (block 1, col
            // 1), (2,1), (3,1), (3,2), (2,2), (1,2), then a wrap to the first plot.
            var encontrado = false;
            // Obtener los valores únicos de la columna
            var Columnas = trial.Plots
                    .Select(p => p.ColumnNumber)
                    .Distinct()
                    .OrderBy(columna => columna);

            // contador ends as the 1-based position of the current column among the distinct
            // column numbers in ascending order, or as the count plus one if numColumnNumber is
            // not among them. The parity of that position, not of the column number, sets the
            // direction.
            var contador = 1;
            foreach (var columna in Columnas)
            {
                if (columna == numColumnNumber)
                {
                    break;
                }
                contador++;
            }

            var isSerIzq = contador % 2 == 0;

            // Even position, downward pass: at block 1 the column advances while numBlock stays at
            // 1, which is where the next, odd-position column starts its upward pass.
            if (isSerIzq)
            {
                if (numBlock > 1)
                {
                    numBlock--;
                }
                else
                {
                    if (numColumnNumber < maxColumnNumber)
                    {
                        numColumnNumber++;
                    }
                    else
                    {
                        // At the end of the last column on a downward pass, the cursor wraps to
                        // the first plot ordered by block then column, without taking numBlock and
                        // numColumnNumber from it.
                        var plotsOrder = trial.Plots.OrderBy(p => p.Block)
                            .ThenBy(p => p.ColumnNumber).ToList();
                        NumPlotCom = plotsOrder[0].Number;
                        plotId = plotsOrder[0].Id;
                        NumSampCom = 1;
                        NumSampCom = 1;
                        return;
                    }
                }
            }
            else
            {
                // Odd position, upward pass: at maxBlock the column advances while numBlock stays
                // at maxBlock, which is where the next column starts its downward pass.
                if (numBlock < maxBlock)
                {
                    numBlock++;
                }
                else
                {
                    if (numColumnNumber < maxColumnNumber)
                    {
                        numColumnNumber++;
                    }
                    else
                    {
                        // At the end of the last column on an upward pass, the method returns with
                        // the cursor unchanged.
                        return;
                    }
                }
            }

            var plotsOrder2 = trial.Plots.OrderBy(p => p.Block)
                      .ThenBy(p => p.ColumnNumber).ToList();
            foreach (var p in plotsOrder2)
            {
                if (p.Block == numBlock && p.ColumnNumber == numColumnNumber)
                {
                    NumPlotCom = p.Number;
                    numBlock = p.Block;
                    numColumnNumber = p.ColumnNumber;
                    plotId = p.Id;
                    NumSampCom = 1;
                    encontrado = true;
                    break;
                }
            }

            // When no plot sits at the stepped cell, the method calls itself to take another step,
            // recomputing the direction from the new column. It does this while the bound check
            // for the current direction allows; otherwise it wraps to the first plot by block then
            // column.
            if (!encontrado)
            {
                if (isSerIzq)
                {
                    if (numColumnNumber < maxColumnNumber || numBlock < maxBlock)
                    {
                        await OrderSerpentineAcross();
                        return;
                    }
                }
                else
                {
                    if (numColumnNumber < maxColumnNumber || numBlock > 1)
                    {
                        await OrderSerpentineAcross();
                        return;
                    }
                }

                NumPlotCom = plotsOrder2[0].Number;
                plotId = plotsOrder2[0].Id;
                NumSampCom = 1;
                NumSampCom = 1;
            }
        }

        /// <summary> Order by Block and Columns and SerpentineReplicates </summary>
        public async Task OrderSerpentineReplicates()
        {
            // Walks block by block, with the direction set by the block number's parity. Odd
            // blocks run from column 1 up to maxColumnNumber, even blocks run back down to column
            // 1, and moving to the next block keeps numColumnNumber. Example with maxColumnNumber
            // 3 and maxBlock 2: (1,1), (1,2), (1,3), (2,3), (2,2), (2,1), after which the method
            // returns without moving.
            var encontrado = false;
            if (numBlock % 2 == 0)
            {
                if (numColumnNumber > 1)
                {
                    numColumnNumber--;
                }
                else
                {
                    if (numBlock < maxBlock)
                    {
                        numBlock++;
                    }
                    else
                    {
                        // At the end of the last block the cursor is left unchanged.
                        return;
                    }
                }
            }
            else
            {
                if (numColumnNumber < maxColumnNumber)
                {
                    numColumnNumber++;
                }
                else
                {
                    if (numBlock < maxBlock)
                    {
                        numBlock++;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            var plotsOrder = trial.Plots.OrderBy(p => p.Block).ThenBy(p => p.ColumnNumber).ToList();
            foreach (var p in plotsOrder)
            {
                if (p.Block == numBlock && p.ColumnNumber == numColumnNumber)
                {
                    NumPlotCom = p.Number;
                    numBlock = p.Block;
                    numColumnNumber = p.ColumnNumber;
                    plotId = p.Id;
                    NumSampCom = 1;
                    encontrado = true;
                    break;
                }
            }

            // A cell with no plot triggers another step through recursion. Each call either moves
            // one cell or returns, so the depth stays within the number of grid cells. When no
            // further step is allowed, the cursor wraps to the first plot by block then column.
            if (!encontrado)
            {
                if (numBlock % 2 == 0)
                {
                    if (numColumnNumber > 1 || numBlock < maxBlock)
                    {
                        await OrderSerpentineReplicates();
                        return;
                    }
                }
                else
                {
                    if (numColumnNumber < maxColumnNumber || numBlock < maxBlock)
                    {
                        await OrderSerpentineReplicates();
                        return;
                    }
                }

                NumPlotCom = plotsOrder[0].Number;
                plotId = plotsOrder[0].Id;
                NumSampCom = 1;
                NumSampCom = 1;
            }
        }

        /// <summary> Order by Block and Columns within blocks </summary>
        public async Task OrderReplicates()
        {
            // Steps through columns 1 to maxColumnNumber within a block, then moves to column 1 of
            // the next block. At the last cell of the last block it returns with the cursor
            // unchanged. Example with maxColumnNumber 2 and maxBlock 2: (1,1), (1,2), (2,1),
            // (2,2).
            var encontrado = false;
            if (numColumnNumber < maxColumnNumber)
            {
                numColumnNumber++;
            }
            else
            {
                if (numBlock < maxBlock)
                {
                    numBlock++;
                    numColumnNumber = 1;
                }
                else
                {
                    return;
                }
            }

            var plotsOrder = trial.Plots.OrderBy(p => p.Block).ThenBy(p => p.ColumnNumber).ToList();
            foreach (var p in plotsOrder)
            {
                if (p.Block == numBlock && p.ColumnNumber == numColumnNumber)
                {
                    NumPlotCom = p.Number;
                    numBlock = p.Block;
                    numColumnNumber = p.ColumnNumber;
                    plotId = p.Id;
                    NumSampCom = 1;
                    encontrado = true;
                    break;
                }
            }

            // For a cell with no plot it recurses to the next cell. Only when no cell is left does
            // it wrap to the first plot ordered by block then column.
            if (!encontrado)
            {
                if (numColumnNumber < maxColumnNumber || numBlock < maxBlock)
                {
                    await OrderReplicates();
                }
                else
                {
                    NumPlotCom = plotsOrder[0].Number;
                    plotId = plotsOrder[0].Id;
                    NumSampCom = 1;
                    NumSampCom = 1;
                }
            }
        }

        /// <summary> Order by Columns and Blocks across blocks </summary>
        public async Task OrderAcrossBlocks()
        {
            // Here the block advances first, up to maxBlock, then the column advances and the
            // block restarts at 1. Example with maxBlock 2 and maxColumnNumber 2: (block 1, col
            // 1), (2,1), (1,2), (2,2), then a return with the cursor unchanged.
            var encontrado = false;
            if (numBlock < maxBlock)
            {
                numBlock++;
            }
            else
            {
                if (numColumnNumber < maxColumnNumber)
                {
                    numColumnNumber++;
                    numBlock = 1;
                }
                else
                {
                    return;
                }
            }

            // Plots are sorted by column then block, so the wrap below lands on the lowest block
            // of the lowest column.
            var plotsOrder = trial.Plots.OrderBy(p => p.ColumnNumber).ThenBy(p => p.Block).ToList();
            foreach (var p in plotsOrder)
            {
                if (p.Block == numBlock && p.ColumnNumber == numColumnNumber)
                {
                    NumPlotCom = p.Number;
                    numBlock = p.Block;
                    numColumnNumber = p.ColumnNumber;
                    plotId = p.Id;
                    NumSampCom = 1;
                    encontrado = true;
                    break;
                }
            }

            if (!encontrado)
            {
                if (numBlock < maxBlock || numColumnNumber < maxColumnNumber)
                {
                    await OrderAcrossBlocks();
                }
                else
                {
                    NumPlotCom = plotsOrder[0].Number;
                    plotId = plotsOrder[0].Id;
                    NumSampCom = 1;
                    NumSampCom = 1;
                }
            }
        }
        /// <summary>
        /// Moves to the plot with the next lower Number. The loop walks the plots in ascending
        /// order, keeps the last one below the starting number, and stops at the first that is not
        /// lower. For 101, 102 and 103, starting at 103, it ends on 102. From the lowest plot it
        /// lands on plotsOrder[0], which is that same plot. numBlock and numColumnNumber are not
        /// touched.
        /// </summary>
        public void OrderNumPlotPrev()
        {
            var iterate = false;
            var plotsOrder = trial.Plots.OrderBy(p => p.Number).ToList();
            // The starting number is copied because NumPlotCom is overwritten inside the loop;
            // comparing against the property would stop after the first plot.
            var NumPlotCom2 = NumPlotCom;
            foreach (var p in plotsOrder)
            {
                if (p.Number >= NumPlotCom2)
                {
                    break;
                }

                NumPlotCom = p.Number;
                plotId = p.Id;
                NumSampCom = 1;
                iterate = true;
            }

            if (!iterate)
            {
                NumPlotCom = plotsOrder[0].Number;
                plotId = plotsOrder[0].Id;
                NumSampCom = 1;
                NumSampCom = 1;
            }
        }

        /// <summary> Order by treatment number, then plot number, descending</summary>
        private void OrderTreatmentNumberPrev()
        {

            // Works like OrderTreatmentNumber, but with both sort keys descending. With 101 and
            // 103 in treatment 1 and 102 and 104 in treatment 2, the order is 104, 102, 103, 101.
            // From 102 no lower plot remains in treatment 2, so 103, the highest plot of the
            // nearest lower treatment, is taken; from 101 it wraps to 104.
            var plotsOrder = trial.Plots
          .OrderByDescending(p => p.TreatNumber).ThenByDescending(p => p.Number).ToList();

            var nextPlot = plotsOrder.Where(p => p.TreatNumber == TreatmentCom
            && p.Number < NumPlotCom).FirstOrDefault();

            if (nextPlot == null)
            {
                nextPlot = plotsOrder.FirstOrDefault(p => p.TreatNumber < TreatmentCom);
            }

            if (nextPlot != null)
            {
                NumPlotCom = nextPlot.Number;
                numBlock = nextPlot.Block;
                numColumnNumber = nextPlot.ColumnNumber;
                plotId = nextPlot.Id;
                NumSampCom = 1;
                TreatmentCom = nextPlot.TreatNumber;
            }
            else
            {
                NumPlotCom = plotsOrder[0].Number;
                plotId = plotsOrder[0].Id;
                NumSampCom = 1;
                TreatmentCom = plotsOrder[0].TreatNumber;
            }
        }

        /// <summary> Order by Block and Columns and SerpentineAcross Reverse </summary>
        public void OrderSerpentineAcrossPrev()
        {
            // Retraces OrderSerpentineAcross: in even-position columns the block goes up, in
            // odd-position columns it goes down. Leaving a column keeps numBlock, so the previous
            // column is entered at the block where the forward walk left it. At the column-1
            // boundary it returns with the cursor unchanged. A cell with no plot does not trigger
            // another step: the cursor jumps straight to the first plot by block then column.
            var encontrado = false;

            var Columnas = trial.Plots
                    .Select(p => p.ColumnNumber)
                    .Distinct()
                    .OrderBy(columna => columna);

            var contador = 1;
            foreach (var columna in Columnas)
            {
                if (columna == numColumnNumber)
                {
                    break;
                }
                contador++;
            }

            if (contador % 2 == 0)
            {
                if (numBlock < maxBlock)
                {
                    numBlock++;
                }
                else
                {
                    if (numColumnNumber > 1)
                    {
                        numColumnNumber--;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                if (numBlock > 1)
                {
                    numBlock--;
                }
                else
                {
                    if (numColumnNumber > 1)
                    {
                        numColumnNumber--;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            var plotsOrder = trial.Plots.OrderBy(p => p.Block).ThenBy(p => p.ColumnNumber).ToList();
            foreach (var p in plotsOrder)
            {
                if (p.Block == numBlock && p.ColumnNumber == numColumnNumber)
                {
                    NumPlotCom = p.Number;
                    numBlock = p.Block;
                    numColumnNumber = p.ColumnNumber;
                    plotId = p.Id;
                    NumSampCom = 1;
                    encontrado = true;
                    break;
                }
            }

            if (!encontrado)
            {
                NumPlotCom = plotsOrder[0].Number;
                plotId = plotsOrder[0].Id;
                NumSampCom = 1;
                NumSampCom = 1;
            }
        }

        /// <summary> Order by Block and Columns and SerpentineReplicates Reverse </summary>
        public void OrderSerpentineReplicatesPrev()
        {
            // Retraces OrderSerpentineReplicates: even blocks move the column up, odd blocks move
            // it down. At a block's end the block drops by one and the column is kept, which is
            // where the forward walk left the previous block. At the start of block 1 it returns
            // unchanged, and a cell with no plot jumps to the first plot by block then column.
            var encontrado = false;
            if (numBlock % 2 == 0)
            {
                if (numColumnNumber < maxColumnNumber)
                {
                    numColumnNumber++;
                }
                else
                {
                    if (numBlock > 1)
                    {
                        numBlock--;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                if (numColumnNumber > 1)
                {
                    numColumnNumber--;
                }
                else
                {
                    if (numBlock > 1)
                    {
                        numBlock--;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            var plotsOrder = trial.Plots.OrderBy(p => p.Block).ThenBy(p => p.ColumnNumber).ToList();
            foreach (var p in plotsOrder)
            {
                if (p.Block == numBlock && p.ColumnNumber == numColumnNumber)
                {
                    NumPlotCom = p.Number;
                    numBlock = p.Block;
                    numColumnNumber = p.ColumnNumber;
                    plotId = p.Id;
                    NumSampCom = 1;
                    encontrado = true;
                    break;
                }
            }

            if (!encontrado)
            {
                NumPlotCom = plotsOrder[0].Number;
                plotId = plotsOrder[0].Id;
                NumSampCom = 1;
                NumSampCom = 1;
            }
        }
        #endregion
    }
}
