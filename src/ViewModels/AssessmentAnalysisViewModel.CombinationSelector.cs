/*
 * Drives a multi-step popup for choosing assessment combinations and builds colored rows for
 * ordering them. The part-rated step groups AssCombinationSelectorData.InitialCombinations into
 * part-rated choices. The combination step turns the chosen part-rated entries into combination
 * choices and preselects some by date. The order step copies the chosen combinations into an
 * observable list. Each step reads the list the previous step wrote to AssCombinationSelectorData
 * and then sets PopupAssCombinationStep, so the steps must run in that order.
 * LoadGridPopusAssCombination lays prebuilt row controls into a five-column grid, and OrderForComb
 * and OrderForAss assign palette colors to combination and assessment pairs.
 */
using MiroLix.Helpers;
using MiroLix.Interfaces;
using MiroLix.Models;
using MiroLix.Models.AssCombination;
using MiroLix.Models.Base;
using MiroLix.Models.Enum;
using MiroLix.Services;
using MiroLix.Views;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Mopups.Services;

using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Application = Microsoft.Maui.Controls.Application;
using Color = Microsoft.Maui.Graphics.Color;

namespace MiroLix.ViewModels
{
    public partial class AssessmentAnalysisViewModel : NotifyModel
    {
        #region LoadPopusAssCombination
        /// <summary>
        /// Builds one selectable entry per distinct pair of SSU code and part rated name, so two
        /// initial combinations that share both values end up in one entry's GroupElements.
        /// </summary>
        private void LoadPopupAssCombinationStepPartRatedSelector()
        {
            // Filled in SSU group order, then in part-rated group order inside each SSU group,
            // because GroupBy keeps the order in which keys first appear.
            var partRatedSelector = new List<AssCombinationSelectPartRatedModel>();
            var partRatedGroup = AssCombinationSelectorData.InitialCombinations
                .GroupBy(c => c.SsuCode)//Se agrupan por SSU
                .ToList();
            // The outer groups only fix the SSU order, and the inner GroupBy splits each of them
            // by PartRatedName.
            foreach (var group in partRatedGroup)
            {
                //Dentro del grupo por SSU, se agrupan por PartRated, y se guarda cada grupo en una selección de part rated
                var subGroup = group.GroupBy(c => c.PartRatedName).ToList();
                foreach (var element in subGroup)
                {
                    var groupElements = element.ToList();
                    // A GroupBy group always has at least one element, so refElement is never null
                    // here; its id, code and SSU stand for the whole group.
                    var refElement = groupElements.FirstOrDefault();
                    // Every entry starts selected, so the user clears the part-rated entries they
                    // don't want instead of picking them.
                    partRatedSelector.Add(new AssCombinationSelectPartRatedModel
                    {
                        IsSelected = true,
                        PartRatedId = refElement.PartRatedId,
                        GroupElements = groupElements,
                        ElementRef = refElement,
                        PartRatedName = refElement.PartRatedName,
                        PartRatedCode = refElement.PartRatedCode,
                        SsuCode = refElement.SsuCode
                    });
                }
            }

            // The next step reads this list, so it must be stored before the step value changes
            // the popup's view.
            AssCombinationSelectorData.PartRatedSelectorList = partRatedSelector;
            AssCombinationSelectorData.PopupAssCombinationStep = PopupAssCombinationStepEnum.PartRatedSelector;
        }
        /// <summary>
        /// Expands the selected part-rated entries into individual combinations and decides which
        /// ones start switched on. If no part-rated entry is selected, it returns without changing
        /// the list or the step.
        /// </summary>
        private async Task LoadPopupAssCombinationStepCombinationSelector()
        {
            // This query is lazy: it is re-evaluated each time it is enumerated, so it reflects
            // the IsSelected values at that moment.
            var resultFiltro = AssCombinationSelectorData
                .PartRatedSelectorList
                .Where(p => p.IsSelected);
            if (resultFiltro.Any())//Validamos que al menos hayan seleccionado un part rated
            {
                // Flattens the GroupElements of every selected part-rated entry into one sequence
                // of combinations.
                var selectedCombinations = resultFiltro
                    .SelectMany(p => p.GroupElements);
                // The grouping only sets the order in which combinations are visited, because the
                // final list is re-sorted before it is stored.
                var combinationsByAssessment = selectedCombinations
                    .GroupBy(c => c.Assessment);
                MainViewModel main = MainViewModel.GetInstance();


                // Starts as today's date. If the previous-assessment setting is off, it stays
                // today, and the check at 113 then never preselects on a previous date.
                DateTime? _fechaAnterior  = DateTime.Now.Date;


                // Reads the app settings on every call. When ShowEvaluationsOfPreviousAssessment
                // is on, this picks the latest selected assessment date that comes before a
                // reference date.
                if ((await _appSettingsService.GetAppSettings()).ShowEvaluationsOfPreviousAssessment) {
                    // The reference date depends on whether a selected combination is dated today
                    // and whether the trial's list also holds an assessment dated today.
                    if (selectedCombinations.Any(p => p.Assessment.EvDate == DateTime.Now.Date)) {
                        if (main.TrialAssessments.listAssGetSer.Any(p => p.EvDate == DateTime.Now.Date)) {
                            // Reference date is today. Example: with selected dates of today, the
                            // 3rd and the 10th of an earlier month, the 10th is chosen. When
                            // nothing is earlier, FirstOrDefault returns the default value.
                            _fechaAnterior = selectedCombinations.Where(p => p.Assessment.EvDate < DateTime.Now.Date)
                                .OrderByDescending(item => item.Assessment.EvDate)
                                .OrderByDescending(item => item.Assessment.EvDate)
                                .Select(item => item.Assessment.EvDate).FirstOrDefault();
                        }
                        else {
                            // Reference date is the date of the assessment being edited. If
                            // EditAssessment is null, the lifted comparison is always false, so no
                            // date qualifies and the default value is used.
                            _fechaAnterior = selectedCombinations.Where(p => p.Assessment.EvDate < MainViewModel.GetInstance().EditAssessment?.DateAssessment.EvDate)
                                .OrderByDescending(item => item.Assessment.EvDate)
                                .OrderByDescending(item => item.Assessment.EvDate)
                                .Select(item => item.Assessment.EvDate).FirstOrDefault();
                        }
                    }
                    else {
                        // This is the same calculation as the branch above, for the case where no
                        // selected combination is dated today.
                        _fechaAnterior = selectedCombinations.Where(p => p.Assessment.EvDate < MainViewModel.GetInstance().EditAssessment?.DateAssessment.EvDate)
                            .OrderByDescending(item => item.Assessment.EvDate)
                            .OrderByDescending(item => item.Assessment.EvDate)
                            .Select(item => item.Assessment.EvDate).FirstOrDefault();
                    }
               
                }



                List<AssCombinationSelectCombinationModel> resultSelectedCombination = new List<AssCombinationSelectCombinationModel>();
                foreach (var group in combinationsByAssessment)
                {
                    foreach (var item in group) {
                        // Only combinations whose assessment Id appears in the trial's
                        // listAssGetSer are offered; the others are dropped entirely.
                        if (main.TrialAssessments.listAssGetSer.Any(p => p.Id == item.Assessment.Id)) {
                            AssCombinationSelectCombinationModel selectedItemCombination = new AssCombinationSelectCombinationModel {
                                IsSelected = false, CombinationData = item,
                                DisplayCombinationData = item.Combination.DisplayData
                            };
                            // Combinations from an assessment dated today are always preselected,
                            // and the other rules are not checked for them.
                            if (item.Assessment.EvDate == DateTime.Now.Date) {
                                selectedItemCombination.IsSelected = true;
                            }
                            else {
                                // The comparison with today stops a date that is still at its
                                // starting value from matching. It preselects every combination
                                // whose assessment falls on the chosen previous date.
                                if (_fechaAnterior != DateTime.Now.Date && ((item.Assessment.EvDate) == _fechaAnterior)) {
                                    selectedItemCombination.IsSelected = true;
                                }
                                // Combinations that belong to the assessment currently being
                                // edited are also preselected, whatever their date.
                                if (MainViewModel.GetInstance().EditAssessment?.assesment.Id == item.Assessment.Id) {
                                    selectedItemCombination.IsSelected = true;
                                }
                            }
                            resultSelectedCombination.Add(selectedItemCombination);
                        }
                    }
                }
                // The order is by assessment Id, then by the combination's InternalOrder, so the
                // combinations of one assessment stay together.
                AssCombinationSelectorData.CombinationsSelectorList = resultSelectedCombination
                    .OrderBy(item => item.CombinationData.Assessment.Id)
                    .ThenBy(item => item.CombinationData.Combination.CombinationData.InternalOrder)
                    .ToList();
                AssCombinationSelectorData.PopupAssCombinationStep = PopupAssCombinationStepEnum.CombinationSelector;
            }
        }
        /// <summary>
        /// Takes the combinations the user left switched on and copies them into an observable
        /// list, which the ordering step can reorder. If none are selected, nothing changes.
        /// </summary>
        private void LoadPopupAssCombinationStepOrderCombinationSelector()
        {
            // Sorts only by InternalOrder, so combinations from different assessments that share
            // an InternalOrder are interleaved, and the assessment Id order from the previous step
            // is lost.
            var resultFiltro = AssCombinationSelectorData.CombinationsSelectorList
                .Where(c => c.IsSelected)
                .OrderBy(x => x.CombinationData.Combination.CombinationData.InternalOrder);
            if (resultFiltro.Any())//Validamos que al menos hayan seleccionado una combinación
            {
                // Each entry keeps a reference to the same CombinationData object as its selector
                // entry, together with its display text.
                ObservableCollection<AssCombinationOrderCombinationModel> orderCombinations = new ObservableCollection<AssCombinationOrderCombinationModel>();
                foreach (var item in resultFiltro)
                {
                    AssCombinationOrderCombinationModel orderItemCombination = new AssCombinationOrderCombinationModel
                    {
                        CombinationData = item.CombinationData,
                        DisplayCombinationData = item.DisplayCombinationData
                    };
                    orderCombinations.Add(orderItemCombination);

                }
                // Replaces the previous order list completely, so any earlier manual reordering is
                // discarded.
                AssCombinationSelectorData.CombinationsOrderList = orderCombinations;
                AssCombinationSelectorData.PopupAssCombinationStep = PopupAssCombinationStepEnum.OrderCombinationSelector;
            }
        }

        /// <summary>
        /// Rebuilds the popup grid from the given row models. It does nothing when the grid is
        /// null, and any exception is logged and reported instead of being passed to the caller.
        /// </summary>
        private void LoadGridPopusAssCombination(Grid gridEditPopup, List<AssCombinationGridModel> assCombinationItemsGrid)
        {
            try
            {
                if (gridEditPopup != null)
            {
                // Clearing definitions and children first means repeated calls rebuild the grid
                // instead of appending to it.
                gridEditPopup.ColumnDefinitions.Clear();
                gridEditPopup.RowDefinitions.Clear();
                gridEditPopup.Children.Clear();

                //Agregar columnas
                gridEditPopup.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Columns in order: auto-width switch, assessment label at one star, combination
                // label at five stars, and auto-width up and down buttons.
                gridEditPopup.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridEditPopup.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                gridEditPopup.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto});
                gridEditPopup.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto});
                                    //Agregar filas, componentes y elementos a cada celda
                                    var assCombinationItems = assCombinationItemsGrid.OrderBy(i => i.Position);
                // i is the row index, so the nth item by Position lands in row n. For example,
                // Positions 7, 2 and 5 fill rows 0, 1 and 2 as 2, 5, 7.
                int i = 0;
                foreach (var item in assCombinationItems)
                {
                    // Each row is a fixed 40 units high, whatever its content.
                    gridEditPopup.RowDefinitions.Add(new RowDefinition { Height = 40 });
                    gridEditPopup.Add(item.SwitchControl, 0, i);
                    gridEditPopup.Add(item.LabelAssessment, 1, i);
                    gridEditPopup.Add(item.LabelCombination, 2, i);
                    gridEditPopup.Add(item.ButtonOrderUp, 3, i);
                    gridEditPopup.Add(item.ButtonOrderDown, 4, i);
                                            i++;
                }
            }
            }
            catch (Exception ex)
            {
                // Errors are written to the console and sent to App Center's crash tracking as a
                // handled error.
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion

        #region orders

        /// <summary>
        /// Sorts listCombinations by display text and gives each distinct display text its own
        /// palette color, so combinations with equal text share a color.
        /// </summary>
        public void OrderForComb()
        {
            // IsWaiting2 frames the work and is set back to false after the loops.
            IsWaiting2 = true;
            // Indexed by j. Once j reaches the array length, it goes back to the first entry.
            string[] defaultColors = {
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFBC8F8F",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFBC8F8F",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFBC8F8F",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFFD700",
                "FF20B2AA",
                "FF80000",
                "FFF0FF0",
                "FF40E0D0",
                "FF5F5FDC",
                "FFFFFFF0",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFFD700",
                "FF20B2AA",
                "FF80000",
                "FFF0FF0",
                "FF40E0D0",
                "FF5F5FDC",
                "FFFFFFF0",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFFD700",
                "FF20B2AA",
                "FF80000",
                "FFF0FF0",
                "FF40E0D0",
                "FF5F5FDC",
                "FFFFFFF0",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFFD700",
                "FF20B2AA",
                "FF80000",
                "FFF0FF0",
                "FF40E0D0",
                "FF5F5FDC",
                "FFFFFFF0",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFFD700",
                "FF20B2AA",
                "FF80000",
                "FFF0FF0",
                "FF40E0D0",
                "FF5F5FDC",
                "FFFFFFF0",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5"
            };
            // OrderForAss assigns these same two values the other way round.
            ColorOrderComb = "#65AC1E";
            ColorOrderAss = "#616A6B";
            MainViewModel mainViewModel = MainViewModel.GetInstance();
            int numero = 0;
            // This assignment replaces the stored list with its sorted copy, so later users of
            // listCombinations see it in display-text order.
            listCombinations = listCombinations.OrderBy(x => x.DisplayData).ToList();
            int j = 0;
            // Starts at the first item's text, so the first run of equal texts keeps index 0.
            string displayComparer = "";
            if (listCombinations != null)
                if (listCombinations.Count > 0)
                    displayComparer = listCombinations[0].DisplayData;

            foreach (var item in listCombinations)
            {
                // After sorting, equal texts sit next to each other. j moves up once per new text:
                // texts A, A, B, C give indexes 0, 0, 1, 2.
                if (displayComparer != item.DisplayData)
                {
                    displayComparer = item.DisplayData;
                    j++;
                }
                // Wraps the index once it reaches the palette length, so the colors repeat in the
                // same sequence.
                if (defaultColors.Length <= j)
                    j = 0;
                var color = defaultColors[j];
                // For each combination, every trial assessment is checked, and work is done only
                // for the one whose Id equals the combination's idAss.
                if (mainViewModel.TrialAssessments.Assesments != null)
                {
                    if (mainViewModel.TrialAssessments.Assesments.Count > 0)
                    {
                        foreach (var ass in mainViewModel.TrialAssessments.Assesments)
                        {
                            if (ass.Id == item.idAss)
                            {
                                Label EvNumberLabel = new()
                                {
                                    Text = ass.EvNumber,
                                    Padding = 5,
                                    FontSize = 12,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    VerticalOptions = LayoutOptions.Fill,
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HeightRequest = 40,
                                };

                                // In this method the combination's label carries the color, while
                                // the assessment label has no background.
                                Label _display =  new()
                                {
                                    BackgroundColor = Color.FromArgb(color),
                                    Text = item.DisplayData,
                                    Padding = 5,
                                    FontSize = 12,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    VerticalOptions = LayoutOptions.Fill,
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HeightRequest = 40,
                                };

                                Switch switchThis= new()
                                {
                                    IsToggled = false,

                                };

                                EvNumberLabel.HeightRequest = 40;

                                // numero counts the pairs of combination and assessment that
                                // matched.
                                numero++;
                            }
                        }
                    }
                }
            }

            IsWaiting2 = false;
        }
        /// <summary>
        /// Opens the order-combinations popup through Mopups, with the animation flag set to true.
        /// </summary>
        public async Task OrderAssComb()
        {
            await MopupService.Instance.PushAsync(new PopupOrderCombinations(), true);
        }
        /// <summary>
        /// Colors by assessment instead of by combination. For each trial assessment, it creates
        /// labels for every combination whose idAss matches.
        /// </summary>
        public async Task OrderForAss()
        {
            string[] defaultColors = {
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFBC8F8F",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFBC8F8F",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFBC8F8F",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFFD700",
                "FF20B2AA",
                "FF80000",
                "FFF0FF0",
                "FF40E0D0",
                "FF5F5FDC",
                "FFFFFFF0",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFFD700",
                "FF20B2AA",
                "FF80000",
                "FFF0FF0",
                "FF40E0D0",
                "FF5F5FDC",
                "FFFFFFF0",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFFD700",
                "FF20B2AA",
                "FF80000",
                "FFF0FF0",
                "FF40E0D0",
                "FF5F5FDC",
                "FFFFFFF0",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFFD700",
                "FF20B2AA",
                "FF80000",
                "FFF0FF0",
                "FF40E0D0",
                "FF5F5FDC",
                "FFFFFFF0",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5",
                "D0CECE",
                "F8CBAD",
                "F2F2F2",
                "FFE699",
                "FFFD700",
                "FF20B2AA",
                "FF80000",
                "FFF0FF0",
                "FF40E0D0",
                "FF5F5FDC",
                "FFFFFFF0",
                "FFDAA520",
                "FFF0FFF0",
                "FFF5F5F5"
            };
            // These are the values OrderForComb uses, in reverse, so the two methods always leave
            // the pair set in opposite ways.
            ColorOrderComb = "#616A6B";
            ColorOrderAss = "#65AC1E";
            IsWaiting2 = true;

            int numero = 0;

            MainViewModel mainViewModel = MainViewModel.GetInstance();
            // The copy is only used to read the first assessment's EvNumber. The loops below walk
            // the original collection.
            var listAsses = mainViewModel.TrialAssessments.Assesments.ToList();
            int j = 0;
            // Holds the first assessment's EvNumber and is never updated inside the loop.
            string display = "";
            if (listAsses != null)
                if (listAsses.Count > 0)
                {
                    display = listAsses[0].EvNumber;
                }
            if (mainViewModel.TrialAssessments.Assesments != null)
            {
                if (mainViewModel.TrialAssessments.Assesments.Count > 0)
                {

                    foreach (var assItem in mainViewModel.TrialAssessments.Assesments)
                    {
                        // j goes up once for each assessment whose EvNumber differs from the first
                        // one's. For EvNumbers A, B, B, that gives indexes 0, 1, 2.
                        if (display != assItem.EvNumber)
                        {
                            j++;
                        }

                        // Wraps the index back to the palette start, as OrderForComb does.
                        if (defaultColors.Length <= j)
                            j = 0;
                        var color = defaultColors[j];
                        // Unlike OrderForComb, this loop reads listCombinations in its current
                        // order and does not re-sort it.
                        foreach (var ress in listCombinations)
                        {
                            // Here the assessment label takes the color, and the combination label
                            // has no background.
                            if (assItem.Id == ress.idAss)
                            {
                                Label EvNumberLabel = new()
                                {
                                    BackgroundColor = Color.FromArgb(color),
                                    Text = assItem.EvNumber,
                                    Padding = 5,
                                    FontSize = 12,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    VerticalOptions = LayoutOptions.Fill,
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HeightRequest = 40,
                                };




                                Label _display = new()
                                {
                                    Text = ress.DisplayData,
                                    Padding = 5,
                                    FontSize = 12,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    VerticalOptions = LayoutOptions.Fill,
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HeightRequest = 40,
                                };



                                Switch switchThis = new()
                                {
                                    IsToggled = false,
                                };
                                EvNumberLabel.HeightRequest = 40;
                                // Counts each matching pair, as in OrderForComb.
                                numero++;
                            }
                        }

                    }
                }
            }

            // The method contains no await, so it runs synchronously up to this point before the
            // returned task completes.
            IsWaiting2 = false;
        }

        #endregion
    }
}
