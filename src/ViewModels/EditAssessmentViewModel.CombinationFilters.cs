/*
 * Prepares the data behind the combination-editing screen of an assessment.
 * LoadEditCombinationsData gathers the assessment's combinations, part-rated entries, stored rows
 * and plots into one EditCombinationsDataModel. InitFiltersEditCombination turns every combination
 * into a filter item and runs the part-rated and ordering steps. SetCombinationDataToFirstElement
 * picks the plot and sample where data entry resumes. The filter steps share state through
 * EditCombinationsData.FilterData: the part-rated step fills PartRatedSelectorList, and the
 * ordering step then reads it to build CombinationsOrderList, so the part-rated step has to run
 * first.
 */
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;
using MiroLix.Common.Services;

using Mopups.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using MiroLix.Models;
using MiroLix.Models.AppSettings;
using MiroLix.Models.EditCombinations;
using MiroLix.Views;
using CommunityToolkit.Maui;
using MiroLix.Models.EditCombinations.Filter;
using MiroLix.Models.Enum;
using MiroLix.Interfaces;

namespace MiroLix.ViewModels
{
  
    public partial class EditAssessmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Builds one filter item per combination of every organism of every crop, then derives the
        /// default part-rated selection and order from them. The step loaders read and write
        /// EditCombinationsData.FilterData rather than the parameter, so this only works as a whole
        /// when the parameter is the model that property returns.
        /// </summary>
        private void InitFiltersEditCombination(EditCombinationsDataModel editCombinationsData)
        {
            // A fresh FilterCombinationsModel on each call, so any earlier selection and order are
            // discarded.
            editCombinationsData.FilterData = new FilterCombinationsModel();
           
            List<FilterCombinationItemInitialDataModel> filterCombinationItems = new List<FilterCombinationItemInitialDataModel>();

            // verVariedades becomes true only when at least two different non-empty varieties
            // occur among this.Assesment's crops. For example, varieties "", "A", "A" leave it
            // false, while "A", "B" set it true. When it stays false, every item gets an empty
            // Variety.
            bool verVariedades = false;
            string variedad = "";
            foreach (var ct in this.Assesment.Crops)
            {
                if (ct.Variety != "")
                {
                    if (variedad == "")
                    {
                        variedad = ct.Variety;
                    }
                    else if (variedad != ct.Variety)
                    {
                        verVariedades = true;
                    }
                }
            }
            // Items are produced in crop, organism, combination order, and that is the order the
            // part-rated step meets them when grouping.
            foreach (var ct in editCombinationsData.Assesment.Crops)
            {
                foreach (var org in ct.Organisms)
                {
                    foreach (var comb in org.Combinations)
                    {
                        FilterCombinationItemInitialDataModel filterCombinationItem = new FilterCombinationItemInitialDataModel();

                        // Organisms whose type name contains the marker text are labelled with the
                        // crop type name. Others use the organism type name, followed by "
                        // GsFrom-GsTo" only when at least one bound is non-empty and neither is
                        // "None". For example, "10" and "20" give "Name 10-20".
                        if (org.OrganismType.Name.Contains("NNNNN"))
                        {
                            filterCombinationItem.Crop = ct.CropType.Name;
                            filterCombinationItem.Size = "";
                        }
                        else
                        {
                            filterCombinationItem.Crop = org.OrganismType.Name;
                            if (!String.IsNullOrEmpty(org.GsFrom) || !String.IsNullOrEmpty(org.GsTo))
                            {
                                if (org.GsFrom != "None" && org.GsTo != "None")
                                {
                                    filterCombinationItem.Crop += " " + org.GsFrom + "-" + org.GsTo;
                                }
                            }
                        }
                        
                        filterCombinationItem.CombinationId = comb.Id;
                        filterCombinationItem.Combination = comb;
                        filterCombinationItem.Organism = org;
                        filterCombinationItem.CropData = ct;

                        // PhotoType, PhotoTypeCode and SsuCode all take the photo type code, and
                        // Rated repeats PartRatedCode. SsuCode is the first key the part-rated
                        // step groups on.
                        filterCombinationItem.PartRatedCode = comb.PartRated.PartRatedCode.Code;
                        filterCombinationItem.PhotoType = comb.PartRated.PhotoType.Code;
                        filterCombinationItem.PhotoTypeCode = comb.PartRated.PhotoType.Code;

                        filterCombinationItem.PartRated = comb.PartRated;
                        filterCombinationItem.PartRatedName = comb.PartRated.Name;
                        filterCombinationItem.RatingType = comb.RatingType.Code;
                        filterCombinationItem.Meethod = comb.EvalMethodType.Name;
                        filterCombinationItem.Rated = comb.PartRated.PartRatedCode.Code;
                        filterCombinationItem.SsuCode = comb.PartRated.PhotoType.Code;

                        // This assignment runs for every item, so it decides the final Size. Size
                        // is the same range as in the label with a leading space, e.g. " 10-20".
                        // Any other case, including either bound being "None", gives an empty
                        // string.
                        if ((org.GsFrom != null && org.GsFrom != "") || (org.GsTo != null && org.GsTo != ""))
                        {
                            if (org.GsFrom != "None" && org.GsTo != "None")
                            {
                                filterCombinationItem.Size = " " + org.GsFrom + "-" + org.GsTo;
                            }
                            else
                            {
                                filterCombinationItem.Size = "";
                            }
                        }
                        else
                        {
                            filterCombinationItem.Size = "";
                        }
                        filterCombinationItem.SampleSize = comb.Sample_size;

                        filterCombinationItem.IdOrganism = org.Id;
                        filterCombinationItem.Indication = org.OrganismType.Indication;
                        // A null combination class defaults to "1".
                        filterCombinationItem.Class = (comb.Class != null) ? comb.Class : "1";

                        if (verVariedades) {
                            filterCombinationItem.Variety = ct.Variety;
                        }
                        else {
                            filterCombinationItem.Variety = "";
                        }
                        filterCombinationItems.Add(filterCombinationItem);
                    }
                }
            }
            editCombinationsData.FilterData.FilterCombinationItems = filterCombinationItems;
            
            // Order matters here: the ordering step reads PartRatedSelectorList, which the
            // part-rated step has just rebuilt with every entry selected.
            LoadFilterEditCombinationStep(FilterEditCombinationStepEnum.PartRatedSelector);
            LoadFilterEditCombinationStep(FilterEditCombinationStepEnum.OrderCombinationSelector);

            // Because every part-rated entry starts selected, the final list starts as every item
            // sorted by its combination's InternalOrder. With no items, the ordering step leaves
            // CombinationsOrderList as the new FilterCombinationsModel holds it.
            IEnumerable<FilterCombinationItemInitialDataModel> selectedItems = EditCombinationsData.FilterData.CombinationsOrderList.Select(c => c.CombinationData);

            EditCombinationsData.FilterData.FinalSelectedItemsAndOrder = selectedItems.ToList();
        }

        /// <summary>
        /// Dispatches to the loader of the given step; any other step value does nothing.
        /// </summary>
        private void LoadFilterEditCombinationStep(FilterEditCombinationStepEnum filterEditCombinationStep)
        {
            switch (filterEditCombinationStep)
            {
                case FilterEditCombinationStepEnum.PartRatedSelector:
                    {
                        LoadFilterEditCombinationStepPartRatedSelector();
                        break;
                    }
                case FilterEditCombinationStepEnum.OrderCombinationSelector:
                    {
                        LoadFilterEditCombinationStepOrderCombinationSelector();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds one selector entry per pair of SsuCode and PartRatedName, in order of first
        /// appearance. For example, items (A, Leaf), (A, Leaf), (A, Fruit), (B, Leaf) give three
        /// entries, the first holding two items.
        /// </summary>
        private void LoadFilterEditCombinationStepPartRatedSelector()
        {
            List<FilterCombinationSelectPartRatedModel> filterEditCombinationPartRatedList = new List<FilterCombinationSelectPartRatedModel>();

            var ssuGroups = EditCombinationsData.FilterData.FilterCombinationItems.GroupBy(c => c.SsuCode);

            foreach (var ssuGroup in ssuGroups)
            {
                var partRatedGroup = ssuGroup.GroupBy(c => c.PartRatedName); // Agrupar por PartRatedName

                foreach (var names in partRatedGroup)
                {
                    List<FilterCombinationItemInitialDataModel> groupElements = names.ToList();
                    // GroupBy never yields an empty group, so elementRef is never null here. It
                    // supplies the code, name and SSU code shown for the whole group.
                    FilterCombinationItemInitialDataModel elementRef = groupElements.FirstOrDefault();

                    FilterCombinationSelectPartRatedModel filterCombinationToAdd = new FilterCombinationSelectPartRatedModel()
                    {
                        IsSelected = true,
                        GroupElements = groupElements,
                        ElementRef = elementRef,

                        PartRatedCode = elementRef.PartRatedCode,
                        PartRatedName = elementRef.PartRatedName,
                        SsuCode = elementRef.SsuCode
                    };
                    filterEditCombinationPartRatedList.Add(filterCombinationToAdd);
                }
            }

            // Replaces any previous selector list and marks the filter as being on this step.
            EditCombinationsData.FilterData.PartRatedSelectorList = filterEditCombinationPartRatedList;

            EditCombinationsData.FilterData.FilterEditCombinationStep = FilterEditCombinationStepEnum.PartRatedSelector;
        }

        /// <summary>
        /// Does its work only when at least one part-rated entry is selected. Otherwise
        /// CombinationsOrderList and the current step both keep their previous values.
        /// </summary>
        private void LoadFilterEditCombinationStepOrderCombinationSelector()
        {
            IEnumerable<FilterCombinationSelectPartRatedModel> partRatedSelected = EditCombinationsData.FilterData.PartRatedSelectorList.Where(c => c.IsSelected);

            if (partRatedSelected.Any())
            {
                ObservableCollection<FilterCombinationOrderCombinationModel> orderCombinationList = new ObservableCollection<FilterCombinationOrderCombinationModel>();

                // Flattens the items of the selected groups and sorts them by InternalOrder.
                // OrderBy is stable, so items with equal InternalOrder keep their group order.
                var selectedItemsOrdered = partRatedSelected
                    .SelectMany(selectedCombination => selectedCombination.GroupElements)
                    .OrderBy(item => item.Combination.InternalOrder);

                foreach (FilterCombinationItemInitialDataModel filterCombinationItem in selectedItemsOrdered)
                {
                    FilterCombinationOrderCombinationModel filterCombinationToAdd = new FilterCombinationOrderCombinationModel()
                    {
                        CombinationData = filterCombinationItem,
                        DisplayCombinationData = filterCombinationItem.DisplayDataCrop
                    };
                    orderCombinationList.Add(filterCombinationToAdd);
                }

                EditCombinationsData.FilterData.CombinationsOrderList = orderCombinationList;
                EditCombinationsData.FilterData.FilterEditCombinationStep = FilterEditCombinationStepEnum.OrderCombinationSelector;
            }

        }
        
        /// <summary>
        /// Chooses the plot and sample at which entry resumes, then loads that position. Plots must
        /// not be empty, because First throws on an empty list.
        /// </summary>
        private async Task SetCombinationDataToFirstElement(EditCombinationsDataModel editCombinationsData)
        {
            Plot firstPlot = editCombinationsData.Plots.First();

            AppSettingsDataModel appSettings = await _appSettingsService.GetAppSettings();

            // When entry follows treatment numbers, the sorted list replaces
            // editCombinationsData.Plots. Later loops and callers therefore see plots in treatment
            // order, then plot number order.
            if (appSettings.OrderDataEntry == OrderDataEntryEnum.GrowingTreatmentNumber)
            {
                editCombinationsData.Plots = editCombinationsData.Plots
                    .OrderBy(p => p.TreatNumber)   
                    .ThenBy(p => p.Number)  
                    .ToList();

                firstPlot = editCombinationsData.Plots.First();
            }
            long numeroParcela = firstPlot.Number;
            long numeroSample = 1;
            var bd = await dataService.GetCombinationBD(Assesment.Id);
            // Rows are sorted by plot and sample, or by treatment, plot and sample under the
            // treatment setting. Either way, the scans below meet each plot's samples in
            // increasing order.
            bd = bd.OrderBy(x => (x.NumPlot, x.NumSample)).ToList();

            if (appSettings.OrderDataEntry == OrderDataEntryEnum.GrowingTreatmentNumber)
            {
                bd = bd.OrderBy(x => (x.NumTreatment, x.NumPlot, x.NumSample)).ToList();
            }

            if (bd != null)
            {
                // Only rows whose part-rated id belongs to a sample group count toward the first
                // plot's progress.
                var gps = editCombinationsData.GroupsSamplesPlot.Select(pr => pr.IdPartRated);
                foreach (CombinationsBD dato in bd)
                {
                    if (gps.Contains(dato.PartRateId))
                    {

                        // Walks the first plot's recorded samples: while the running number is
                        // below NumMaxSamples, the next sample becomes the row's sample plus one.
                        // For example, with NumMaxSamples 3, rows with samples 1 and 2 give 2,
                        // then 3. A further row with sample 3 is skipped because 3 is not below 3.
                        if (dato.NumPlot == numeroParcela)
                        {
                            if (numeroSample < editCombinationsData.NumMaxSamples)
                            {
                                numeroParcela = dato.NumPlot;
                                numeroSample = dato.NumSample + 1;
                            }
                        }

                    }
                }

                // With automatic control, plots are visited in list order. The first plot with no
                // _samples entry whose forUpload is false becomes the target at sample 1. Before
                // that check, each of the plot's rows with a sample below NumMaxSamples moves the
                // target to that plot and its next sample. If no plot stops the loop, the last
                // such row decides.
                isAuto = appSettings.AutomaticControlSamplesPerPlot;

                if (isAuto == true)
                {
                    foreach (Plot plot in editCombinationsData.Plots)
                    {
                        foreach (CombinationsBD dato in bd)
                        {

                            if (dato.NumSample < editCombinationsData.NumMaxSamples && dato.NumPlot == plot.Number)
                            {
                                numeroParcela = dato.NumPlot;
                                numeroSample = dato.NumSample + 1;
                            }
                        }

                        // For example, if plot 101 has a _samples entry with forUpload false and
                        // plot 102 has none, the loop stops at plot 102, sample 1.
                        if (_samples.Find(x => x.PlotNumber == plot.Number && x.forUpload == false) == null)
                        {
                            numeroParcela = plot.Number;
                            numeroSample = 1;
                            break;
                        }
                    }

                    // Once ShowMessageComplete returns true, _mensajeCompletedPlots is set, and
                    // this method won't ask again or show the alert while the flag stays set.
                    if (!_mensajeCompletedPlots)
                    {
                        bool completePlot = await ShowMessageComplete();

                        if (completePlot)
                        {
                            _mensajeCompletedPlots = true;

                            await Application.Current.MainPage.DisplayAlert("Complete samples", "All the plots and their samples are completed", "Accept");

                        }

                    }
                }
            }

            // Runs in every case, including when there are no stored rows, using the plot and
            // sample chosen above.
            await LoadEditCombinationDataFromPlotAndSample(editCombinationsData, numeroParcela, numeroSample);
        }

        /// <summary>
        /// Collects everything the edit screen needs into a new model. Any exception is printed,
        /// reported through App Center's Crashes.TrackError and swallowed. The caller then gets a
        /// partly filled model whose later fields keep their defaults.
        /// </summary>
        private async Task<EditCombinationsDataModel> LoadEditCombinationsData()
        {
            EditCombinationsDataModel _editCombinationsDataModel = new EditCombinationsDataModel();

            try
            {
                // Loading assesment
                _editCombinationsDataModel.Assesment = Assesment;
                // Combinations are flattened crop by crop, with organisms ordered by Id and
                // combinations ordered by InternalOrder within each organism.
                List<MiroLix.Models.Combination> combinations = new List<MiroLix.Models.Combination>();
                foreach (var crop in _editCombinationsDataModel.Assesment.Crops)
                {
                    foreach (var organism in crop.Organisms.OrderBy(o => o.Id).ToList())
                    {
                        foreach (var combination in organism.Combinations.OrderBy(r => r.InternalOrder).ToList())
                        {
                            combinations.Add(combination);
                        }
                    }
                }

                _editCombinationsDataModel.Combinations = combinations;

                // Loading PartRated
                var grupos11 = from p in _editCombinationsDataModel.Combinations.Select(p => p.PartRated)
                               group p by p.PartRatedCode.Code into g
                               select g;

                // Keeps one PartRated per distinct PartRatedCode.Code, the first met in the
                // flattened order; others sharing that code are left out.
                List<PartRated> dato1 = new List<PartRated>();

                foreach (var add in grupos11)
                {
                    PartRated loquesea = add.FirstOrDefault();

                    dato1.Add(loquesea);

                }

                _editCombinationsDataModel.PartRateds = dato1;
                // SetCombinationDataToFirstElement uses these groups' IdPartRated values to decide
                // which stored rows count for the first plot.
                _editCombinationsDataModel.GroupsSamplesPlot = dateAssessment.GroupsSamplesPLot;
                //Load Data from local BD
                var bd = await dataService.GetCombinationBD(_editCombinationsDataModel.Assesment.Id);
                // Stored rows are kept sorted by plot number, then sample number.
                bd = bd.OrderBy(x => (x.NumPlot, x.NumSample)).ToList();
                _editCombinationsDataModel.CurrentDbCombinationsData = bd;

                //Loading NUmber of Max samples
                _editCombinationsDataModel.NumMaxSamples = _editCombinationsDataModel.Combinations.Max(c => c.Subsamples_number);

                //Loading Max plotBlock 
                var plots = trial.Plots.OrderBy(p => p.Number).ToList();
                _editCombinationsDataModel.Plots = plots;
                // The block and column maxima are computed over the plots already sorted by
                // Number.
                _editCombinationsDataModel.PlotsMaxBlock = plots.Max(x => x.Block);
                _editCombinationsDataModel.PlotsMaxColumnNumber = plots.Max(x => x.ColumnNumber);
                // CurrentCombinations starts empty and is only created when every earlier step
                // succeeded.
                _editCombinationsDataModel.CurrentCombinations = new CurrentCombinationDataModel();
            }
            catch (Exception ex)
            {
                 Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
            return _editCombinationsDataModel;
        }
    }
}
