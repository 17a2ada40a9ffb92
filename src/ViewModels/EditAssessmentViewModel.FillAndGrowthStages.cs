/*
 * Builds the list of rating combinations shown for editing one plot and sample of an assessment,
 * and handles the actions that fill a combination in bulk, edit GS ranges and add evaluations.
 * LoadEditCombinationDataFromPlotAndSample rebuilds CurrentCombinations on the passed model in
 * layers. It first creates items from the assessment's crops and organisms, then adds
 * previous-assessment values, then values stored in the database, then values from local samples;
 * each later layer overrides Entrytext and the image and upload flags set before it. The items are
 * then reordered and filtered by the selected filter entries. GoSelectCombination asks through
 * action sheets how to fill one combination, writes the values through dataService and refreshes
 * the carousel on success. The GS and add-evaluation methods act only for the matching
 * LastUserName preference or icon state, and set view-model properties before opening a popup or
 * calling the add routines.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Interfaces;
using MiroLix.Models;
using MiroLix.Models.EditCombinations;
using MiroLix.Models.EditCombinations.Filter;
using MiroLix.Utils;
using MiroLix.Views;

using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Converters;
using Microsoft.Maui.Storage;

using Mopups.PreBuilt;
using Mopups.Services;

using Newtonsoft.Json;


namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds editCombinationsDataModel.CurrentCombinations for one plot number and sample
        /// number. Nothing is returned and the results land on the model; any exception is logged
        /// and reported, so the model can be left partly filled.
        /// </summary>
        private async Task LoadEditCombinationDataFromPlotAndSample(EditCombinationsDataModel editCombinationsDataModel, long plotNum, long sampleNum)
        {
            try
            {
                // Creates one upload-info entry per part-rated group, starting with IsImage and
                // IsUpload false. Later steps update these entries in place, or append entries for
                // part-rated names not yet listed.
                var partRatedImageIsUploadInfoItems = new List<CombinationIsUploadInfoModel>();
                foreach (var item in editCombinationsDataModel.GroupsSamplesPlot)
                {
                    var partRatedImageIsUploadInfo = new CombinationIsUploadInfoModel
                    {
                        PartRatedName = item.PartRates,
                        IsImage = false,
                        IsUpload = false
                    };
                    partRatedImageIsUploadInfoItems.Add(partRatedImageIsUploadInfo);
                }

                // Replacing CurrentCombinations clears every field of the previous selection
                // except PartRatedImageIsUploadInfoItemsToShow, which is carried over until it is
                // recomputed at the end of the method.
                editCombinationsDataModel.CurrentCombinations = new CurrentCombinationDataModel
                {
                    PartRatedImageIsUploadInfoItems = partRatedImageIsUploadInfoItems,
                    PartRatedImageIsUploadInfoItemsToShow = editCombinationsDataModel.CurrentCombinations.PartRatedImageIsUploadInfoItemsToShow
                };

                // The plot is matched by Number. When no plot matches, neither the current plot
                // fields nor CurrentNumSampCom are set on the new object, and the later sample
                // filter and lookups use whatever defaults it has.
                var currentPlot = editCombinationsDataModel.Plots.FirstOrDefault(p => p.Number == plotNum);

                if (currentPlot != null)
                {
                    editCombinationsDataModel.CurrentCombinations.CurrentPlot = currentPlot;
                    editCombinationsDataModel.CurrentCombinations.CurrentNumPlotCom = currentPlot.Number;
                    editCombinationsDataModel.CurrentCombinations.CurrentPlotId = currentPlot.Id;
                    editCombinationsDataModel.CurrentCombinations.CurrentTreatmentCom = currentPlot.TreatNumber;
                    editCombinationsDataModel.CurrentCombinations.CurrentNumSampCom = sampleNum;
                }
                var listValueCombDB_OrdAux = await dataService.GetCombinationBD((long)editCombinationsDataModel.Assesment.Id);

                // All stored rows of the assessment are sorted on the (NumPlot, NumSample) tuple,
                // plot first and sample second; for example (2,1), (1,3), (1,1) becomes (1,1),
                // (1,3), (2,1).
                var listValueCombDB_Ord = listValueCombDB_OrdAux.OrderBy(x => (x.NumPlot, x.NumSample)).ToList();
                editCombinationsDataModel.CurrentDbCombinationsData = listValueCombDB_Ord;

                // variesVarieties becomes true only when at least two non-empty crop varieties
                // differ, and empty varieties are skipped. For example "A", "", "A" leaves it
                // false, while "A", "B" sets it true. It decides below whether items carry a
                // variety.
                bool variesVarieties = false;
                string prevVariety = "";
                foreach (var crop in editCombinationsDataModel.Assesment.Crops)
                {
                    if (crop.Variety != "")
                    {
                        if (prevVariety == "")
                        {
                            prevVariety = crop.Variety;
                        }
                        else
                        {
                            if (prevVariety != crop.Variety)
                            {
                                variesVarieties = true;
                            }
                        }
                    }
                }

                // Builds one item per combination of every organism of every crop whose part-rated
                // name appears in GroupsSamplesPlot. Combinations with other part-rated names are
                // left out.
                var combDataNewList = new List<CombinationItemModel>();
                foreach (var item in editCombinationsDataModel.Assesment.Crops)
                {
                    foreach (var org in item.Organisms)
                    {
                        var combArray = org.Combinations;
                        foreach (var comb in combArray)
                        {
                            var partRate = editCombinationsDataModel.GroupsSamplesPlot.FirstOrDefault(i => i.PartRates == comb.PartRated.Name);
                            if (partRate != null)
                            {
                                // With isAuto set, a combination is kept only if the current
                                // sample number is within that part-rated group's SamplesPlot; for
                                // example, sample 3 with SamplesPlot 2 is skipped. With isAuto
                                // false, every matching combination is kept.
                                if (editCombinationsDataModel.CurrentCombinations.CurrentNumSampCom <= partRate.SamplesPlot || !isAuto)
                                {
                                    var combItem = new CombinationItemModel();
                                    combItem.Combination = comb;
                                    combItem.Organism = org;
                                    combItem.CropData = item;
                                    combItem.Id = comb.Id;
                                    // For organism type names containing "NNNNN", the crop type
                                    // name is shown. Otherwise the organism type name is shown,
                                    // with " from-to" appended only when at least one bound is
                                    // non-empty and neither is "None".
                                    if (org.OrganismType.Name.Contains("NNNNN"))
                                    {
                                        combItem.Crop = item.CropType.Name;
                                        combItem.Size = "";
                                    }
                                    else
                                    {
                                        combItem.Crop = org.OrganismType.Name;
                                        if (!string.IsNullOrEmpty(org.GsFrom) || !string.IsNullOrEmpty(org.GsTo))
                                        {
                                            if (org.GsFrom != "None" && org.GsTo != "None")
                                            {
                                                combItem.Crop += " " + org.GsFrom + "-" + org.GsTo;
                                            }
                                        }
                                    }

                                    // Variety is only filled in when the crops have differing
                                    // varieties. The empty value also acts as a wildcard when
                                    // matching previous values below.
                                    if (variesVarieties)
                                    {
                                        combItem.Variety = item.Variety;
                                    }
                                    else
                                    {
                                        combItem.Variety = "";
                                    }
                                    combItem.OrganismName = org.OrganismType.Name;
                                    // Size is recomputed here for every item, overriding the empty
                                    // value set in the "NNNNN" branch. For example, GsFrom "12"
                                    // and GsTo "30" give " 12-30" with a leading space, which the
                                    // previous-value matching trims.
                                    combItem.Size = !string.IsNullOrEmpty(org.GsFrom) || !string.IsNullOrEmpty(org.GsTo) ? " " + org.GsFrom + "-" + org.GsTo : "";

                                    combItem.RatingType = comb.RatingType.Code;
                                    combItem.EvalMethod = comb.EvalMethodType.Name;
                                    // A null Class defaults to "1".
                                    combItem.Class = comb.Class ?? "1";
                                    combItem.PartRatedCode = comb.PartRated.PartRatedCode.Code;
                                    combItem.PhotoTypeCode = comb.PartRated.PhotoType.Code;
                                    combItem.PartRated = comb.PartRated;
                                    combItem.PartRatedId = comb.PartRated.Id;
                                    combItem.PartRatedName = comb.PartRated.Name;
                                    combItem.Meethod = comb.EvalMethodType.Name;
                                    combItem.IsEnab = true;
                                    // Items are editable only on the assessment's own evaluation
                                    // day. The comparison uses dates only, so any time on another
                                    // day disables them.
                                    if (editCombinationsDataModel.Assesment.EvDate.Date != DateTime.Now.Date)
                                    {
                                        combItem.IsEnab = false;
                                    }
                                    combItem.Use = "";
                                    // Only the first character of Use is kept, so "Primary"
                                    // becomes "P"; a null Use shows "?".
                                    if (comb.Use != null)
                                    {
                                        combItem.Use = comb.Use.Substring(0, 1);
                                    }
                                    else
                                    {
                                        combItem.Use = "?";
                                    }
                                    combDataNewList.Add(combItem);
                                }
                            }
                        }
                    }
                }
                editCombinationsDataModel.CurrentCombinations.AllCombinationItems = combDataNewList;

                // The previous assessment of the same trial relative to EvDate is always looked
                // up. It is used only when the setting is on and the lookup is not null.
                var prevAssess = await dataService.GetPreviusAssessmentsBD(
                    editCombinationsDataModel.Assesment.TrialId,
                    editCombinationsDataModel.Assesment.EvDate);

                // Previous values are gathered per part-rated group for the current plot and
                // sample. When the setting is off or no previous assessment exists, the list stays
                // empty and no PrevValue is touched.
                List<CombinationsBD>? listValueCombPrev = new List<CombinationsBD>();
                var appSetting = await _appSettingsService.GetAppSettings();
                if (appSetting.ShowEvaluationsOfPreviousAssessment && prevAssess != null)
                {
                    foreach (var partRated in editCombinationsDataModel.GroupsSamplesPlot)
                    {
                        var listValueCombPrevAux = await dataService.GetValuesCombinationPR(
                            prevAssess.Id,
                            partRated.PartRates,
                            editCombinationsDataModel.CurrentCombinations.CurrentNumPlotCom,
                            editCombinationsDataModel.CurrentCombinations.CurrentNumSampCom
                            );

                        listValueCombPrev.AddRange(listValueCombPrevAux);
                    }
                }

                foreach (var item in editCombinationsDataModel.CurrentCombinations.AllCombinationItems)
                {
                    foreach (var valueComb in listValueCombPrev)
                    {
                        // Stored values are JSON arrays of CombinationValue parsed with the
                        // current culture. Any ":.0" is first rewritten to ":0", so text like
                        // "Value":.0 becomes the JSON number 0.
                        var settingsPrev = new JsonSerializerSettings
                        {
                            Culture = System.Globalization.CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                        };
                        var valuePrevArray = JsonConvert.DeserializeObject<CombinationValue[]>(valueComb.Combination.Replace(":.0", ":0"), settingsPrev);

                        foreach (var valuePrev in valuePrevArray)
                        {
                            // asigned limits each previous value to the first previous combination
                            // that matches this item. This loop is only reached when
                            // listValueCombPrev has entries, which requires prevAssess to be
                            // non-null. A later previous value matching the same item still
                            // overwrites PrevValue.
                            var asigned = false;
                            foreach (var prevCrop in prevAssess.Crops)
                            {
                                foreach (var prevOrg in prevCrop.Organisms)
                                {
                                    foreach (var prevComb in prevOrg.Combinations)
                                    {
                                        if (prevComb.Id == valuePrev.Id && !asigned)
                                        {
                                            // The GS check passes if either bound of the previous
                                            // organism parses as an integer, or its "from-to"
                                            // equals the item's trimmed Size, or both bounds are
                                            // empty. For example, GsFrom "12.5" and GsTo "20.5"
                                            // parse as neither, so they pass only if the item's
                                            // Size trims to "12.5-20.5".
                                            if (int.TryParse(prevOrg.GsFrom, out int prevGsFrom) ||
                                                int.TryParse(prevOrg.GsTo, out int prevGsTo) ||
                                                ($"{prevOrg.GsFrom}-{prevOrg.GsTo}" == $"{item.Size.Trim()}") ||
                                                ($"{prevOrg.GsFrom}-{prevOrg.GsTo}" == "-"))
                                            {
                                                // The organism must match by type name. The
                                                // exception is items with photo type "TPLOT" and
                                                // organism name "NNNNN", which match any previous
                                                // organism.
                                                if (item.OrganismName == prevOrg.OrganismType.Name ||
                                                    (item.PhotoTypeCode == "TPLOT" && item.OrganismName == "NNNNN"))
                                                {
                                                    // Items are matched on five rating attributes rather
                                                    // than Id, because the previous value's Id is
                                                    // compared only with the previous assessment's
                                                    // combinations.
                                                    if (item.RatingType == prevComb.RatingType.Code &&
                                                        item.Meethod == prevComb.EvalMethodType.Name &&
                                                        item.PartRatedCode == prevComb.PartRated.PartRatedCode.Code &&
                                                        item.PhotoTypeCode == prevComb.PartRated.PhotoType.Code &&
                                                        item.PartRatedName == prevComb.PartRated.Name)
                                                    {
                                                        // An empty or null item variety accepts any previous
                                                        // crop variety; otherwise the varieties must be
                                                        // equal.
                                                        if (item.Variety == "" || item.Variety == null || item.Variety == prevCrop.Variety)
                                                        {
                                                            // A value flagged Missing shows as ".". Otherwise
                                                            // the number is formatted with the current culture
                                                            // and any '.' becomes ',', so 12.5 shows as "12,5".
                                                            if (valuePrev.Missing != null && (bool)valuePrev.Missing)
                                                            {
                                                                item.PrevValue = ".";
                                                            }
                                                            else
                                                            {
                                                                item.PrevValue = valuePrev.Value.ToString().Replace('.', ',');
                                                            }
                                                            asigned = true;
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Items with no value yet get an empty Entrytext rather than null.
                    if (item.Entrytext == null)
                    {
                        item.Entrytext = "";
                    }
                }

                // Fetches the values stored for the current assessment, plot and sample, one query
                // per part-rated group by its Id.
                List<CombinationsBD>? listValueComb = new List<CombinationsBD>();

                foreach (var partRated in editCombinationsDataModel.GroupsSamplesPlot)
                {
                    var listValueCombAux = await dataService.GetValuesCombination(
                        editCombinationsDataModel.Assesment.Id,
                        partRated.IdPartRated,
                        editCombinationsDataModel.CurrentCombinations.CurrentNumPlotCom,
                        editCombinationsDataModel.CurrentCombinations.CurrentNumSampCom);

                    listValueComb.AddRange(listValueCombAux);
                }

                // Stored values are only applied if at least one row was found; each item then
                // scans every row.
                if (listValueComb != null && listValueComb.Count > 0)
                {
                    foreach (var item in editCombinationsDataModel.CurrentCombinations.AllCombinationItems)
                    {
                        if (editCombinationsDataModel.Assesment.EvDate.Date != DateTime.Now.Date)
                        {
                            item.IsEnab = false;
                        }
                        foreach (CombinationsBD valueComb in listValueComb)
                        {
                            // Image and upload flags are copied from every row with the item's
                            // part-rated name, so with several rows the last one wins. The
                            // matching upload-info entry is updated, or added if its name is not
                            // yet listed.
                            if (valueComb.PartRated == item.PartRatedName)
                            {
                                item.IsImage = valueComb.IsImage;
                                item.IsUpload = valueComb.IsUpload;
                                var isUploadInfoExists = editCombinationsDataModel.CurrentCombinations.PartRatedImageIsUploadInfoItems
                                    .FirstOrDefault(i => i.PartRatedName == valueComb.PartRated);
                                if (isUploadInfoExists != null)
                                {
                                    isUploadInfoExists.IsImage = valueComb.IsImage;
                                    isUploadInfoExists.IsUpload = valueComb.IsUpload;
                                }
                                else
                                {
                                    var partRatedImageIsUploadInfo = new CombinationIsUploadInfoModel
                                    {
                                        PartRatedName = valueComb.PartRated,
                                        IsImage = valueComb.IsImage,
                                        IsUpload = valueComb.IsUpload
                                    };
                                    editCombinationsDataModel.CurrentCombinations.PartRatedImageIsUploadInfoItems.Add(partRatedImageIsUploadInfo);
                                }
                            }
                            var settings = new JsonSerializerSettings
                            {
                                Culture = System.Globalization.CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                            };
                            var valueCombArray = JsonConvert.DeserializeObject<CombinationValue[]>(valueComb.Combination.Replace(":.0", ":0"), settings);
                            foreach (var valueCmb in valueCombArray)
                            {
                                // A value is applied only when both the combination Id and the
                                // part-rated name match. A Missing value shows as "."; otherwise
                                // the comma-formatted number is shown.
                                if (item.Id == valueCmb.Id &&
                                    item.PartRatedName == valueComb.PartRated)
                                {
                                    if (valueCmb.Missing == null || !(bool)valueCmb.Missing)
                                    {
                                        item.Entrytext = valueCmb.Value.ToString().Replace('.', ',');
                                    }
                                    else
                                    {
                                        item.Entrytext = ".";
                                    }
                                }
                            }
                        }
                        if (item.Entrytext == null)
                        {
                            item.Entrytext = "";
                        }
                    }
                }

                // For each part-rated group, the first entry in _samples for the current plot,
                // sample and part-rated Id is taken; groups without one add nothing.
                var groupsSampleAux = new List<Sample>();
                foreach (var partRated in editCombinationsDataModel.GroupsSamplesPlot)
                {
                    var sampleAux = _samples.Find(x => x.PlotNumber == editCombinationsDataModel.CurrentCombinations.CurrentNumPlotCom &&
                    x.SampleNumber == editCombinationsDataModel.CurrentCombinations.CurrentNumSampCom &&
                    x.PartRatedId == partRated.IdPartRated);
                    if (sampleAux != null)
                    {
                        groupsSampleAux.Add(sampleAux);
                    }
                }

                // Local samples are applied last, so their values and flags override those from
                // the database.
                foreach (var currentSample in groupsSampleAux)
                {

                    var settings = new JsonSerializerSettings
                    {
                        Culture = System.Globalization.CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                    };
                    var combSampleArray = JsonConvert.DeserializeObject<CombinationValue[]>(currentSample.Combinations, settings);
                    foreach (var item in editCombinationsDataModel.CurrentCombinations.AllCombinationItems)
                    {
                        if (currentSample.PartRated == item.PartRatedName)
                        {
                            // A sample still marked forUpload makes IsUpload false, and IsEnab is
                            // then set to !IsUpload. Pending samples therefore stay editable and
                            // uploaded ones become read-only, unless the date rule disables them
                            // anyway.
                            item.IsUpload = !currentSample.forUpload;
                            // An image counts as present only when ImageLocal is non-empty and is
                            // not "noimages.png" in any letter case.
                            if (currentSample.ImageLocal != null && currentSample.ImageLocal.ToLower() != "noimages.png" && currentSample.ImageLocal != "")
                            {
                                item.IsImage = true;
                            }
                            else { item.IsImage = false; }

                            // The upload-info entry for this part-rated name takes the item's
                            // flags, or is added if missing.
                            var isUploadInfoExists = editCombinationsDataModel.CurrentCombinations.PartRatedImageIsUploadInfoItems
                                        .FirstOrDefault(i => i.PartRatedName == currentSample.PartRated);

                            if (isUploadInfoExists != null)
                            {
                                isUploadInfoExists.IsImage = item.IsImage;
                                isUploadInfoExists.IsUpload = item.IsUpload;
                            }
                            else
                            {
                                var partRatedIsUploadInfo = new CombinationIsUploadInfoModel
                                {
                                    PartRatedName = currentSample.PartRated,
                                    IsImage = item.IsImage,
                                    IsUpload = item.IsUpload
                                };
                                editCombinationsDataModel.CurrentCombinations.PartRatedImageIsUploadInfoItems.Add(partRatedIsUploadInfo);
                            }

                            foreach (var combSample in combSampleArray)
                            {
                                if (item.Id == combSample.Id)
                                {
                                    if (combSample.Missing == null || !(bool)combSample.Missing)
                                    {
                                        // Sample values use ToString as is, without the '.'-to-','
                                        // replacement applied to previous and stored values above.
                                        item.Entrytext = combSample.Value.ToString();
                                    }
                                    else
                                    {
                                        item.Entrytext = ".";
                                    }
                                }
                            }
                            item.IsEnab = !item.IsUpload;
                            if (editCombinationsDataModel.Assesment.EvDate.Date != DateTime.Now.Date)
                            {
                                item.IsEnab = false;
                            }
                            if (item.Entrytext == null)
                            {
                                item.Entrytext = "";
                            }
                        }
                    }
                }

                // The visible list follows FinalSelectedItemsAndOrder from the view model's
                // EditCombinationsData filter, not from the passed model. Items appear in filter
                // order, and items not in the filter are left out.
                var comValuesCurrentOrder = new List<CombinationItemModel>();


                foreach (var filterItem in EditCombinationsData.FilterData.FinalSelectedItemsAndOrder)
                {
                    // An item matches a filter entry by part-rated name, part-rated code and
                    // combination Id; filter entries with no match are skipped.
                    var itemData = editCombinationsDataModel.CurrentCombinations.AllCombinationItems
                        .FirstOrDefault(i => i.PartRatedName == filterItem.PartRatedName
                                          && i.PartRatedCode == filterItem.PartRatedCode
                                          && i.Combination.Id == filterItem.Combination.Id);

                    if (itemData != null)
                    {
                        comValuesCurrentOrder.Add(itemData);
                    }
                }
                editCombinationsDataModel.CurrentCombinations.CombinationItems = comValuesCurrentOrder;

                // Only upload-info entries whose part-rated name occurs among the visible items
                // are shown; Distinct removes repeated names.
                var ssuSelectedFilters = comValuesCurrentOrder
                    .Select(r => r.PartRatedName)
                    .Distinct();

                var resultFilterDataPartRated = editCombinationsDataModel.CurrentCombinations.PartRatedImageIsUploadInfoItems
                    .Where(p => ssuSelectedFilters.Contains(p.PartRatedName));

                editCombinationsDataModel.CurrentCombinations.PartRatedImageIsUploadInfoItemsToShow = resultFilterDataPartRated.ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Asks how to fill one combination of an assessment and writes the values through
        /// dataService. IsWaiting is true only while the existing-value check and the write run.
        /// </summary>
        public async Task GoSelectCombination(
            string displayData,
            long assId,
            long prId,
            string prName,
            string prCode,
            long combId,
            long subsamplesNumber,
            string ratingType)
        {
            try
            {
                string question = $"Please, select how to complete the selected Combination ";
                string? result = null;

                var appSetting = await _appSettingsService.GetAppSettings();
                // The copy-from-previous option is offered only when previous assessment values
                // are enabled in the app settings.
                if (appSetting.ShowEvaluationsOfPreviousAssessment)
                {
                    result = await PageExtensions.CustomDisplayActionSheet(
                                     Application.Current.MainPage,
                                     question,
                                     "Cancel",
                                     null,
                                     "Copy all values with previous Assessment values",
                                     "Fill in all values with 0",
                                     "Fill in all values with 100",
                                     "Fill in all values with \"missing\"");
                }

                // When the first sheet was not shown or gave back null, a sheet is shown without
                // the copy option.
                if (result == null)
                {
                    result = await PageExtensions.CustomDisplayActionSheet(
                                     Application.Current.MainPage,
                                     question,
                                     "Cancel",
                                     null,
                                     "Fill in all values with 0",
                                     "Fill in all values with 100",
                                     "Fill in all values with \"missing\"");
                }


                IsWaiting = true;

                // overwrite stays true unless the combination already has values and the user
                // chooses to keep them.
                bool overwrite = true;

                if (result != "Cancel")
                {
                    // When the combination already has stored values, a second sheet asks whether
                    // to overwrite them or fill only empty ones; Cancel there aborts.
                    var exit = await dataService.ExitCombinationBD(assId, combId);
                    if (exit == true)
                    {
                        var result2 = await PageExtensions.CustomDisplayActionSheet(Application.Current.MainPage,
                                                "The selected Combination already has values:",
                                                "Cancel",
                                                null, "Overwrite any existing values",
                                                "Keep existing values and fill in only empty values");
                        if (result2 != "Cancel")
                        {
                            if (result2 == "Keep existing values and fill in only empty values")
                            {
                                overwrite = false;
                            }
                        }
                        else
                        {
                            IsWaiting = false;
                            return;
                        }
                    }
                }
                else
                {
                    // Cancel on the first choice ends without writing. IsWaiting is reset before
                    // each early return.
                    IsWaiting = false;
                    return;
                }

                var copyPrev = false;
                // Each fill option maps to a dataService call, with the fill value passed as the
                // text "0", "100" or "missing". Any other result writes nothing and leaves
                // copyPrev false, which leads to the error alert.
                switch (result)
                {

                    case "Copy all values with previous Assessment values":
                        // The previous assessment is looked up by trial and the current EvDate.
                        // Its values are copied into this combination with the chosen overwrite
                        // mode.
                        var prevAssess = await dataService.GetPreviusAssessmentsBD(
                            Assesment.TrialId,
                            Assesment.EvDate);

                        copyPrev = await dataService.InsertPrevCombintaions(
                            prevAssess,
                            assId,
                            assId,
                            prId,
                            prName,
                            prCode,
                            combId,
                            subsamplesNumber,
                            overwrite,
                            ratingType);
                        break;

                    case "Fill in all values with 0":
                        copyPrev = await dataService.InsertAllCombintaions(
                            "0",
                            assId,
                            prId,
                            prName,
                            combId,
                            subsamplesNumber,
                            overwrite);
                        break;

                    case "Fill in all values with 100":
                        copyPrev = await dataService.InsertAllCombintaions(
                            "100",
                            assId,
                            prId,
                            prName,
                            combId,
                            subsamplesNumber,
                            overwrite);
                        break;
                    case "Fill in all values with \"missing\"":

                        copyPrev = await dataService.InsertAllCombintaions(
                            "missing",
                            assId,
                            prId,
                            prName,
                            combId,
                            subsamplesNumber,
                            overwrite);
                        break;

                    default:
                        break;
                }

                IsWaiting = false;

                // On success the carousel is rebuilt with AddDataCarosuel before the confirmation
                // alert, which uses the chosen option as its title.
                if (copyPrev)
                {
                    AddDataCarosuel();
                    await Application.Current.MainPage.DisplayAlert(
                           result,
                           "The selected Combination has been completed successfully",
                           "Accept");
                }
                else
                {

                    await Application.Current.MainPage.DisplayAlert("Error: " + result, "Not all combinations could be updated correctly", "Accept");
                }
            }
            catch (Exception ex)
            {
                // IsWaiting is reset first so the waiting state does not stay on after a failure.
                IsWaiting = false;
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error completing combination", "Please try again", "Accept");
            }
        }

        /// <summary>
        /// Opens the GS editing popup for one organism, but only when the assessment's User equals
        /// the LastUserName preference (default empty); otherwise it does nothing.
        /// </summary>
        public async Task GoChangeGsOrganism(Organism organism, string cropName, string variety)
        {
            var lastUserName = Preferences.Get("LastUserName", "");
            if (Assesment.User == lastUserName)
            {
                // Organisms whose type Indication is not 2 get an alert and no popup.
                if (organism.OrganismType.Indication != 2)
                {
                    await Application.Current.MainPage.DisplayAlert(
                        "Edit Organism GS",
                        "This Assessment has no editable Pest Gs fields",
                        "Accept");
                    return;
                }
                this.isPopupChangeGS = true;
                TitleChangeGs = "Edit Organism GSs: ";
                SubTitleChangeGs = cropName;

                // The subtitle reads crop / variety / organism, leaving out the variety part when
                // it is empty.
                if (variety != "")
                {
                    SubTitleChangeGs += " / " + variety;
                }

                SubTitleChangeGs += " / " + organism.OrganismType.Name;

                // A trailing ".0" is dropped when the text is longer than two characters, so
                // "12.0" becomes "12"; ".0" on its own is kept.
                if (organism.GsFrom.Length > 2 && organism.GsFrom.Substring(organism.GsFrom.Length - 2, 2) == ".0")
                {
                    EntryGSFrom = organism.GsFrom.Substring(0, organism.GsFrom.Length - 2);
                }
                else
                {
                    EntryGSFrom = organism.GsFrom;
                }

                if (organism.GsTo.Length > 2 && organism.GsTo.Substring(organism.GsTo.Length - 2, 2) == ".0")
                {
                    EntryGSTo = organism.GsTo.Substring(0, organism.GsTo.Length - 2);
                }
                else
                {
                    EntryGSTo = organism.GsTo;
                }

                // The organism Id and the entry fields are set before the popup is pushed.
                this.IdChangeOrganims = organism.Id;
                await MopupService.Instance.PushAsync(new PopupChangeGS(), true);
            }
        }
        /// <summary>
        /// Crop counterpart of GoChangeGsOrganism, with the same user check. "__" in either GS
        /// bound is shown as an empty entry. The popup push is started without being awaited, since
        /// the method returns void.
        /// </summary>
        public void goChangeGsCrop(GropsAssessment groupAssess, long idChangeCrop)
        {
            var lastUserName = Preferences.Get("LastUserName", "");
            if (Assesment.User == lastUserName)
            {

                this.isPopupChangeGS = true;
                TitleChangeGs = "Edit Crop GSs: ";
                SubTitleChangeGs = groupAssess.name;
                string entryGSFrom = "";
                if (groupAssess.GsFrom != "__")
                {
                    entryGSFrom = groupAssess.GsFrom;
                }
                EntryGSFrom = entryGSFrom;
                string entryGSTo = "";
                if (groupAssess.GsTo != "__")
                {
                    entryGSTo = groupAssess.GsTo;
                }
                EntryGSTo = entryGSTo;

                this.IdChangeCrop = idChangeCrop;
                MopupService.Instance.PushAsync(new PopupChangeGS(), true);
            }
        }

        /// <summary>
        /// Lets the user add an evaluation to a crop and variety; it does nothing unless
        /// _iconAddOrgPre is "ic_add_circle_outline".
        /// </summary>
        public async Task goAddOrgRat(string cropsName, string varietyName)
        {

            if (_iconAddOrgPre != "ic_add_circle_outline")
            {
                return;
            }

            string[] optionsEvaluation = new string[2];
            optionsEvaluation[0] = "Add a predefined Evaluation";
            string url = Application.Current.Resources["UrlAPI"].ToString();
            // Adding a specific organism is offered only when the UrlAPI address from the app
            // resources is reachable; otherwise the second option is null.
            if (await apiService.CheckConnectionAsync(url))
            {
                optionsEvaluation[1] = "Add a specific Organism";
            }
            else
            {
                optionsEvaluation[1] = null;
            }

            string result = await PageExtensions.CustomDisplayActionSheet(Application.Current.MainPage, "Select option:", "Cancel", null, optionsEvaluation.ToArray());

            // A null or Cancel answer leaves everything unchanged.
            if (result == null || result == "Cancel")
            {
                return;
            }
            else
            {
                // The sample size, subsample size and GS fields are cleared before either add path
                // runs.
                this.ValueSampleSize = "";
                this.ValueSubSampleSize = "";
                this.ValueGsFrom = "";
                this.ValueGsto = "";
                // isPopupPrefEva records which path was taken, false for a specific organism and
                // true for a predefined evaluation, and is set after the add call.
                if (result == "Add a specific Organism")
                {
                    AddNonPredefinedEvaluantion(cropsName, varietyName);
                    this.isPopupPrefEva = false;
                }
                if (result == "Add a predefined Evaluation")
                {
                    AddPredefinedEvaluantion(cropsName, varietyName);
                    this.isPopupPrefEva = true;
                }
            }
        }
    }
}
