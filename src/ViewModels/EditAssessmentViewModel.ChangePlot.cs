/*
 * Loads the values of one plot and sample into the editable combination list, turns edited values
 * back into JSON arrays, and handles the sample size unit and samples-per-plot prompts of the
 * assessment editor. ChangePlot can rebuild DataCombination three times in a row. The first pass
 * adds values from the previous assessment, the second adds values already stored for this
 * assessment, and the last takes values from a matching entry in _samples. Each pass builds on the
 * list the one before it left, and the grid is refreshed at the end. The GetCombinations overloads
 * and GetCombinationsGrid build the same JSON text by hand, reading from DataCombination, a given
 * list, server evaluations or the grid's child controls. IsImage and IsUpload are shared state:
 * ChangePlot sets them, and IsUpload together with the evaluation date decides which entries can
 * be edited.
 */
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Interfaces;
using MiroLix.Models;
using MiroLix.Views;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shows the given plot and sample: numPlot is matched against Plot.Number and numSample is
        /// used as given. The field partRatesId selects the part rated whose values are read, so it
        /// must be set before the call. Any exception is written to the console and reported
        /// through Crashes, and the view model keeps whatever state it had reached.
        /// </summary>
        public async Task ChangePlot(long numPlot, long numSample)
        {
            try
            {
                listEntry = new List<MyEntry>();
                List<Models.CombinationsBD> listCombin = new List<CombinationsBD>();
                // Stored combination records for the whole assessment; only their image and upload
                // flags are used here.
                listCombin = await dataService.GetCombinationBD(Assesment.Id);
                // The flags are reset first, so a plot and sample with no stored record shows as
                // having no image and not uploaded.
                IsImage = false;
                IsUpload = false;
                if (listCombin != null)
                {
                    // There is no break, so if several records match plot, sample and part rated,
                    // the flags of the last one win.
                    foreach (var item in listCombin)
                    {
                        if (item.NumPlot == numPlot && item.NumSample == numSample && item.PartRateId == partRatesId)
                        {
                            IsImage = item.IsImage;
                            IsUpload = item.IsUpload;
                        }
                    }
                }
                // Plots are sorted by number, and the loop stops at the first plot whose number
                // equals numPlot. If none matches, DataCombination keeps its previous contents and
                // only the sample step below can change it.
                List<Models.Plot> plots = trial.Plots.OrderBy(p => p.Number).ToList();
                foreach (var item in plots)
                {
                    if (item.Number == numPlot)
                    {
                        NumPlotCom = item.Number;
                        plotId = item.Id;
                        NumSampCom = numSample;
                        TreatmentCom = item.TreatNumber;
                        numColumnNumber = item.ColumnNumber;
                        numBlock = item.Block;
                        // Previous assessment of the same trial relative to EvDate. It may be
                        // null, in which case no previous values are loaded.
                        Models.Assesment prevAssess = await dataService.GetPreviusAssessmentsBD(Assesment.TrialId, Assesment.EvDate);
                        // Values already saved for this assessment, part rated, plot and sample;
                        // only the first record of this list is read below.
                        List<CombinationsBD> listValueComb = await dataService.GetValuesCombination(Assesment.Id, partRatesId, NumPlotCom, NumSampCom);
                        List<CombinationsBD> listValueCombPrev = new List<CombinationsBD>();
                        // Previous values are loaded only when the app setting asks for them.
                        // Otherwise listValueCombPrev stays empty and both PrevValue passes are
                        // skipped.
                        if ((await _appSettingsService.GetAppSettings()).ShowEvaluationsOfPreviousAssessment && prevAssess != null)
                        {
                            listValueCombPrev = await dataService.GetValuesCombination(prevAssess.Id, partRatesId, NumPlotCom, NumSampCom);
                            // When nothing is stored for the part rated and the sample size unit
                            // is TPLOT in any letter case, the previous values are looked up by
                            // that unit instead.
                            if (listValueCombPrev != null && listValueCombPrev.Count == 0 && ssuPR.ToUpper() == "TPLOT")
                            {
                                listValueCombPrev = await dataService.GetValuesCombinationPR(prevAssess.Id, ssuPR, NumPlotCom, NumSampCom);
                            }
                        }
                        // First pass: copy each current entry and attach its value from the
                        // previous assessment, if one is found.
                        List<EditCombination> listDataComb = new List<EditCombination>();
                        foreach (var itemData in DataCombination)
                        {
                            EditCombination data = new()
                            {
                                Id = itemData.Id,
                                Crop = itemData.Crop,
                                Variety = itemData.Variety,
                                Organism = itemData.Organism,
                                RatingType = itemData.RatingType,
                                Class = itemData.Class == null ? "1" : itemData.Class,
                                Meethod = itemData.Meethod
                            };
                            data.Class = itemData.Class;
                            data.Rated = itemData.Rated;
                            data.PhotoType = itemData.PhotoType;
                            data.Size = itemData.Size;
                            // An entry is editable only while the sample is not uploaded and the
                            // assessment is dated today; an assessment from any other day is
                            // read-only.
                            data.IsEnab = !IsUpload;
                            if (Assesment.EvDate.Date != DateTime.Now.Date)
                            {
                                data.IsEnab = false;
                            }
                            data.Use = itemData.Use;
                            data.Name = itemData.Name;
                            if (listValueCombPrev != null && listValueCombPrev.Count > 0)
                            {
                                // Parsing uses a specific culture built from the name of the
                                // device's current culture.
                                JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
                                {
                                    Culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                                };
                                // Every ":.0" is rewritten to ":0", so a value written as .0
                                // parses as the JSON number 0. Only the first previous record is
                                // read.
                                List<CombinationValue> listcomViewModels = JsonConvert.DeserializeObject<CombinationValue[]>(listValueCombPrev[0].Combination.Replace(":.0", ":0"), jsonSerializerSettings).ToList();
                                foreach (var item_1 in listcomViewModels)
                                {
                                    // swExit marks that this stored value has found its match, so
                                    // later combinations with the same Id are skipped.
                                    bool swExit = false;
                                    foreach (var item_in in prevAssess.Crops)
                                    {
                                        foreach (var itemOr in item_in.Organisms)
                                        {
                                            foreach (var itemComb in itemOr.Combinations)
                                            {

                                                // A stored value is tied to the previous
                                                // assessment's combination with the same Id. From
                                                // there, the crop, organism and combination fields
                                                // are compared with the current entry.
                                                if (itemComb.Id == item_1.Id && !swExit)
                                                {
                                                    // Growth-stage rule of this pass: a match is
                                                    // accepted when either bound parses as an integer,
                                                    // when "from-to" equals the trimmed Size, or when
                                                    // both bounds are empty or null, which joins to "-".
                                                    // Example: GsFrom "12" is accepted whatever Size is,
                                                    // while GsFrom "A" with GsTo "B" needs Size "A-B".
                                                    if (int.TryParse(itemOr.GsFrom, out int result1) || int.TryParse(itemOr.GsTo, out int result2) || itemOr.GsFrom + "-" + itemOr.GsTo == data.Size.Trim() || itemOr.GsFrom + "-" + itemOr.GsTo == "-")
                                                    {
                                                        // Organism names must match, except that a TPLOT
                                                        // entry whose organism is the literal "NNNNN"
                                                        // matches any organism.
                                                        if (data.Organism == itemOr.OrganismType.Name || (data.PhotoType == "TPLOT" && data.Organism == "NNNNN"))
                                                        {
                                                            // Rating type, evaluation method, part rated code,
                                                            // photo type and part name must all equal the
                                                            // entry's.
                                                            if (data.RatingType == itemComb.RatingType.Code
                                                                && data.Meethod == itemComb.EvalMethodType.Name
                                                                && data.Rated == itemComb.PartRated.PartRatedCode.Code
                                                                && data.PhotoType == itemComb.PartRated.PhotoType.Code
                                                                && data.Name == itemComb.PartRated.Name)
                                                            {
                                                                // An entry with no variety matches any crop;
                                                                // otherwise the crop's variety must be the same.
                                                                if (data.Variety == "" || data.Variety == null ||
                                                                    data.Variety == item_in.Variety)
                                                                {
                                                                    // A missing value shows as a single dot. For any
                                                                    // other value, each dot in its text becomes a comma,
                                                                    // so "2.5" shows as "2,5".
                                                                    if (item_1.Missing == true)
                                                                    {
                                                                        data.PrevValue = ".";
                                                                    }
                                                                    else
                                                                    {
                                                                        data.PrevValue = item_1.Value.ToString().Replace('.', ',');
                                                                    }
                                                                    swExit = true;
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
                            // Entrytext is set to an empty string rather than left null for the
                            // steps that read it later.
                            if (data.Entrytext == null)
                            {
                                data.Entrytext = "";
                            }
                            listDataComb.Add(data);
                        }
                        // The rebuilt list replaces DataCombination, ordered by Id, and the
                        // following passes read from it.
                        DataCombination = listDataComb.OrderBy(c => c.Id).ToList();
                        // Second pass, run only when this plot and sample have stored values: each
                        // entry gets its saved value, and its previous value is worked out again.
                        if (listValueComb != null && listValueComb.Count > 0)
                        {
                            List<EditCombination> listDataComb1 = new List<EditCombination>();
                            foreach (var item_1 in DataCombination)
                            {
                                EditCombination data = new EditCombination();
                                data.Id = item_1.Id;
                                data.Crop = item_1.Crop;
                                data.Variety = item_1.Variety;
                                data.Organism = item_1.Organism;
                                data.RatingType = item_1.RatingType;
                                data.Meethod = item_1.Meethod;
                                data.Class = item_1.Class;
                                data.Rated = item_1.Rated;
                                data.PhotoType = item_1.PhotoType;
                                data.Use = item_1.Use;
                                data.Name = item_1.Name;
                                data.Size = item_1.Size;
                                data.InternalOrder = item_1.InternalOrder;
                                data.ServerOrder = item_1.ServerOrder;
                                data.IsEnab = !IsUpload;
                                if (Assesment.EvDate.Date != DateTime.Now.Date)
                                {
                                    data.IsEnab = false;
                                }
                                JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
                                {
                                    Culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                                };
                                // The stored JSON is parsed again for each entry, and only values
                                // whose Id equals the entry's Id are used.
                                List<CombinationValue> listcomViewModels = JsonConvert.DeserializeObject<CombinationValue[]>(listValueComb[0].Combination.Replace(":.0", ":0"), jsonSerializerSettings).ToList();
                                foreach (var item_2 in listcomViewModels)
                                {
                                    if (data.Id == item_2.Id)
                                    {
                                        data.IsEnab = !IsUpload;
                                        if (Assesment.EvDate.Date != DateTime.Now.Date)
                                        {
                                            data.IsEnab = false;
                                        }
                                        if (item_2.Missing == true)
                                        {
                                            data.Entrytext = ".";
                                        }
                                        else
                                        {
                                            data.Entrytext = item_2.Value.ToString().Replace('.', ',');
                                        }
                                        // A matching value also sets the image and upload flags to
                                        // those of the stored record. IsEnab was set before this,
                                        // so the new IsUpload only affects entries handled after
                                        // it.
                                        IsImage = listValueComb[0].IsImage;
                                        IsUpload = listValueComb[0].IsUpload;
                                    }
                                }
                                // PrevValue is recomputed here from the same previous record used
                                // in the first pass.
                                if (listValueCombPrev != null && listValueCombPrev.Count > 0)
                                {
                                    JsonSerializerSettings jsonSerializerSettings1 = new JsonSerializerSettings
                                    {
                                        Culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                                    };
                                    List<CombinationValue> listcomViewModels1 = JsonConvert.DeserializeObject<CombinationValue[]>(listValueCombPrev[0].Combination.Replace(":.0", ":0"), jsonSerializerSettings1).ToList();
                                    foreach (var item1_1 in listcomViewModels1)
                                    {
                                        bool swExit = false;
                                        foreach (var item_in in prevAssess.Crops)
                                        {
                                            foreach (var itemOr in item_in.Organisms)
                                            {
                                                foreach (var itemComb in itemOr.Combinations)
                                                {
                                                    if (itemComb.Id == item1_1.Id && !swExit)
                                                    {

                                                        // This pass uses a different growth-stage rule. Size
                                                        // must equal "from-to", both bounds must be "None",
                                                        // or both must be blank. A null bound counts as blank.
                                                        if (data.Size.Trim() == (itemOr.GsFrom + "-" + itemOr.GsTo).Trim() || (itemOr.GsFrom == "None" && itemOr.GsTo == "None") || (itemOr.GsFrom + itemOr.GsTo).Trim() == "")
                                                        {
                                                            // Unlike the first pass, the organism name must
                                                            // match exactly, with no TPLOT exception.
                                                            if (data.Organism == itemOr.OrganismType.Name
                                                                && data.RatingType == itemComb.RatingType.Code
                                                                && data.Meethod == itemComb.EvalMethodType.Name
                                                                && data.Rated == itemComb.PartRated.PartRatedCode.Code
                                                                && data.PhotoType == itemComb.PartRated.PhotoType.Code
                                                                && data.Name == itemComb.PartRated.Name)
                                                            {
                                                                if (data.Variety == "" || data.Variety == null ||
                                                                    data.Variety == item_in.Variety)
                                                                {
                                                                    if (item1_1.Missing == true)
                                                                    {
                                                                        data.PrevValue = ".";
                                                                    }
                                                                    else
                                                                    {
                                                                        data.PrevValue = item1_1.Value.ToString().Replace('.', ',');
                                                                    }
                                                                    swExit = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                if (data.Entrytext == null)
                                {
                                    data.Entrytext = "";
                                }
                                listDataComb1.Add(data);
                            }
                            // isPopupEditCombination is set to true whenever stored or sample
                            // values have replaced the list.
                            isPopupEditCombination = true;
                            DataCombination = listDataComb1.OrderBy(c => c.Id).ToList();
                        }
                        break;
                    }
                }
                // A local sample with the same plot, sample number and part rated overrides what
                // the stored records gave; the first such sample is used.
                var sample = _samples.Find(x => (x.PlotNumber == numPlot && x.SampleNumber == numSample && x.PartRatedId == partRatesId));
                if (sample != null)
                {
                    // IsUpload is the inverse of the sample's forUpload flag, so a sample still
                    // waiting for upload stays editable.
                    IsUpload = !sample.forUpload;
                    // An image counts only when ImageLocal is set, is not empty, and is not the
                    // placeholder noimages.png in any letter case.
                    if (sample.ImageLocal != null &&
                        sample.ImageLocal.ToLower() != "noimages.png" &&
                        sample.ImageLocal != "" &&
                        partRatesId == sample.PartRatedId)
                    {
                        IsImage = true;
                    }
                    else
                    {
                        IsImage = false;
                    }
                    // Third pass: every entry keeps its previous value and order fields, and takes
                    // its current value from the sample's own JSON.
                    List<EditCombination> listDataComb1 = new List<EditCombination>();
                    foreach (var item_1 in DataCombination)
                    {
                        EditCombination data = new EditCombination();
                        data.Id = item_1.Id;
                        data.Crop = item_1.Crop;
                        data.Variety = item_1.Variety;
                        data.Organism = item_1.Organism;
                        data.RatingType = item_1.RatingType;
                        data.Meethod = item_1.Meethod;
                        data.Class = item_1.Class;
                        data.Rated = item_1.Rated;
                        data.PhotoType = item_1.PhotoType;
                        data.Size = item_1.Size;
                        data.Use = item_1.Use;
                        data.Name = item_1.Name;
                        data.PrevValue = item_1.PrevValue;
                        data.InternalOrder = item_1.InternalOrder;
                        data.ServerOrder = item_1.ServerOrder;
                        JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
                        {
                            Culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                        };
                        // The sample's JSON is parsed without the ":.0" rewrite used for stored
                        // records.
                        List<CombinationValue> listcomViewModels = JsonConvert.DeserializeObject<CombinationValue[]>(sample.Combinations, jsonSerializerSettings).ToList();
                        foreach (var item_2 in listcomViewModels)
                        {
                            if (data.Id == item_2.Id)
                            {
                                if (item_2.Missing == true)
                                {
                                    data.Entrytext = ".";
                                }
                                else
                                {
                                    // Here the value's text is used exactly as ToString gives it,
                                    // with no dot-to-comma replacement.
                                    data.Entrytext = item_2.Value.ToString();
                                }
                            }
                        }

                        // IsEnab is set after the values are read, using the IsUpload taken from
                        // the sample.
                        data.IsEnab = !IsUpload;
                        if (Assesment.EvDate.Date != DateTime.Now.Date)
                        {
                            data.IsEnab = false;
                        }
                        if (data.Entrytext == null)
                        {
                            data.Entrytext = "";
                        }
                        listDataComb1.Add(data);
                    }
                    isPopupEditCombination = true;
                    DataCombination = listDataComb1.OrderBy(c => c.Id).ToList();
                }
                // The grid is refreshed on every path that gets this far, including when no plot
                // matched.
                UpdateEditCombinationGridValues();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Builds the JSON array from the grid's child controls, read four at a time. The child at
        /// i is a Label whose text is matched against DisplayDataCrop, and the child at i + 3 is
        /// the Entry that holds the value. Returns "[]" when the grid is null or no matching entry
        /// has text.
        /// </summary>
        string GetCombinationsGrid()
        {
            string combin = "[";
            if (_gridDataCombination != null)
            {
                // Each row must contribute exactly four children in this order, or the casts below
                // fail.
                for (int i = 0; i < _gridDataCombination.Children.ToList().Count; i = i + 4)
                {
                    var lbl = (Label)_gridDataCombination.Children[i];
                    foreach (var item in DataCombination)
                    {
                        // Every DataCombination entry with the same display text adds its own
                        // item, so a repeated label gives one item per matching entry.
                        if (item.DisplayDataCrop == lbl.Text)
                        {
                            var entry = (Entry)_gridDataCombination.Children[i + 3];
                            if (entry.Text != null && entry.Text.Length > 0)
                            {
                                // Commas become dots so the value can be written as a JSON number.
                                string txtComb = entry.Text.Replace(',', '.');
                                // A lone dot, the missing marker, becomes value 0 with missing set
                                // to true.
                                if (txtComb == ".")
                                {
                                    // The text holds only "[" until the first item is added, so
                                    // the separating comma is added only from the second item on.
                                    if (combin.Length > 2)
                                    {
                                        combin += ",";
                                    }
                                    combin += "{\"id\":" + item.Id.ToString() + ", \"value\":0,\"missing\":true}";
                                }
                                else
                                {
                                    // A trailing dot is dropped, so "5." becomes "5".
                                    if (txtComb.Substring(entry.Text.Length - 1, 1) == ".")
                                    {
                                        txtComb = txtComb.Substring(0, txtComb.Length - 1);
                                    }
                                    if (combin.Length > 2)
                                    {
                                        combin += ",";
                                    }
                                    int indexPoint = txtComb.IndexOf('.');
                                    if (indexPoint > 0)
                                    {
                                        // This expression equals txtComb.Length - indexPoint, one
                                        // more than the number of digits after the dot. Above 3
                                        // means more than two decimals, which are cut off, not
                                        // rounded: "1.2345" has length 6 and its dot at 1, so 5 >
                                        // 3 and it becomes "1.23".
                                        if (((indexPoint - txtComb.Length) / -1) > 3)
                                        {
                                            txtComb = txtComb.Substring(0, indexPoint + 3);
                                        }
                                    }
                                    // A single trailing zero decimal is dropped, so "4.0" becomes
                                    // "4", while "4.50" is kept.
                                    if (indexPoint > 0 && txtComb.Length > 2)
                                    {
                                        if (txtComb.Substring(txtComb.Length - 2, 2) == ".0")
                                        {
                                            var resp = txtComb;
                                            txtComb = resp.Substring(0, resp.Length - 2);
                                        }
                                    }
                                    // The number text is inserted unquoted as the JSON value.
                                    combin += "{\"id\":" + item.Id.ToString() + ", \"value\":" + txtComb + "}";

                                }
                            }
                        }
                    }
                }
            }
            combin += "]";
            return combin;
        }

        /// <summary>
        /// Builds the same JSON array from server evaluations, using combination_id as the item id
        /// and reading value through ToString. An item whose Missing is true adds a missing item in
        /// addition to any item built from its value. More than two decimals are rounded here
        /// instead of cut.
        /// </summary>
        async Task<string> GetCombinations(List<EvaluationServer> eval)
        {
            string combin = "[";
            foreach (var item in eval)
            {
                // A null or empty value adds nothing in this part.
                if (item.value != null)
                {
                    if (item.value.ToString().Length > 0)
                    {
                        string txtComb = item.value.ToString().Replace(',', '.');
                        if (txtComb == ".")
                        {
                            if (combin.Length > 2)
                            {
                                combin += ",";
                            }
                            combin += "{\"id\":" + item.combination_id.ToString() + ", \"value\":0,\"missing\":true}";
                        }
                        else
                        {

                            txtComb = txtComb.ToString().Replace(',', '.');
                            // Same trailing-dot rule as the grid version, so "7." becomes "7".
                            if (txtComb.Substring(item.value.ToString().Length - 1, 1) == ".")
                            {
                                txtComb = txtComb.Substring(0, txtComb.Length - 1);
                            }
                            if (combin.Length > 2)
                            {
                                combin += ",";
                            }
                            int indexPoint = txtComb.IndexOf('.');
                            if (indexPoint > 0)
                            {
                                // More than two decimals: the value is parsed invariantly, rounded
                                // to two places with Math.Round (to even by default) and cut at
                                // two decimals, and any comma from the current culture is turned
                                // back into a dot. For example, "1.236" gives "1.24".
                                if (((indexPoint - txtComb.Length) / -1) > 3)
                                {
                                    txtComb = Math.Round(decimal.Parse(txtComb, CultureInfo.InvariantCulture), 2).ToString().Substring(0, indexPoint + 3);
                                    txtComb = txtComb.ToString().Replace(',', '.');
                                }
                            }
                            if (indexPoint > 0 && txtComb.Length > 2)
                            {
                                if (txtComb.Substring(txtComb.Length - 2, 2) == ".0")
                                {
                                    txtComb = txtComb.Substring(0, txtComb.Length - 2);
                                }
                            }

                            combin += "{\"id\":" + item.combination_id.ToString() + ", \"value\":" + txtComb + "}";


                        }
                    }
                }
                // Missing is checked separately from value, so it applies even when value is null.
                if (item.Missing != null)
                {
                    if ((bool)item.Missing)
                    {
                        if (combin.Length > 2)
                        {
                            combin += ",";
                        }
                        combin += "{\"id\":" + item.combination_id.ToString() + ", \"value\":0,\"missing\":true}";
                    }
                }



            }
            combin += "]";
            return combin;
        }

        /// <summary>
        /// Builds the JSON array from the Entrytext values of DataCombination with the same dot and
        /// decimal rules as the grid version. Entries with null or empty text are left out.
        /// </summary>
        string GetCombinations()
        {
            string combin = "[";

            foreach (var item in DataCombination)
            {
                if (item.Entrytext != null && item.Entrytext.Length > 0)
                {
                    string txtComb = item.Entrytext.Replace(',', '.');
                    if (txtComb == ".")
                    {
                        if (combin.Length > 2)
                        {
                            combin += ",";
                        }
                        combin += "{\"id\":" + item.Id.ToString() + ", \"value\":0,\"missing\":true}";
                    }
                    else
                    {
                        // The last character is checked before any leading zero is added, so "3."
                        // becomes "3".
                        if (txtComb.Substring(item.Entrytext.Length - 1, 1) == ".")
                        {
                            txtComb = txtComb.Substring(0, txtComb.Length - 1);
                        }
                        if (combin.Length > 2)
                        {
                            combin += ",";
                        }
                        // A leading dot gets a zero, so ".5" becomes "0.5", a valid JSON number.
                        if (txtComb.StartsWith("."))
                        {
                            txtComb = "0" + txtComb;
                        }
                        // Because the zero is added first, ".567" becomes "0.567" and then "0.56".
                        int indexPoint = txtComb.IndexOf(".");
                        if (indexPoint > 0)
                        {
                            if (((indexPoint - txtComb.Length) / -1) > 3)
                            {
                                txtComb = txtComb.Substring(0, indexPoint + 3);
                            }
                        }
                        if (indexPoint > 0 && txtComb.Length > 2)
                        {
                            if (txtComb.Substring(txtComb.Length - 2, 2) == ".0")
                            {
                                txtComb = txtComb.Substring(0, txtComb.Length - 2);
                            }
                        }
                        combin += "{\"id\":" + item.Id.ToString() + ", \"value\":" + txtComb + "}";


                    }
                }
            }
            combin += "]";
            return combin;
        }
        /// <summary>
        /// Same as GetCombinations() but reads the given list instead of DataCombination; the
        /// result depends on no awaited work.
        /// </summary>
        async Task<string> GetCombinations(List<EditCombination> listDataComb)
        {
            string combin = "[";
            foreach (var item in listDataComb)
            {
                if (item.Entrytext != null && item.Entrytext.Length > 0)
                {
                    string txtComb = item.Entrytext.Replace(',', '.');
                    if (txtComb == ".")
                    {
                        if (combin.Length > 2)
                        {
                            combin += ",";
                        }
                        combin += "{\"id\":" + item.Id.ToString() + ", \"value\":0,\"missing\":true}";
                    }
                    else
                    {
                        if (txtComb.Substring(item.Entrytext.Length - 1, 1) == ".")
                        {
                            txtComb = txtComb.Substring(0, txtComb.Length - 1);
                        }
                        if (combin.Length > 2)
                        {
                            combin += ",";
                        }
                        if (txtComb.StartsWith("."))
                        {
                            txtComb = "0" + txtComb;
                        }
                        int indexPoint = txtComb.IndexOf(".");
                        if (indexPoint > 0)
                        {
                            if (((indexPoint - txtComb.Length) / -1) > 3)
                            {
                                txtComb = txtComb.Substring(0, indexPoint + 3);
                            }
                        }
                        if (indexPoint > 0 && txtComb.Length > 2)
                        {
                            if (txtComb.Substring(txtComb.Length - 2, 2) == ".0")
                            {
                                txtComb = txtComb.Substring(0, txtComb.Length - 2);
                            }
                        }
                        combin += "{\"id\":" + item.Id.ToString() + ", \"value\":" + txtComb + "}";


                    }
                }
            }
            combin += "]";
            return combin;
        }

        /// <summary>
        /// Each read of this property creates a new Command that runs GoSampleSizeCommand.
        /// </summary>
        public ICommand SampleSizeCommand => new Command(async () => await GoSampleSizeCommand());

        /// <summary>
        /// Opens the list popup with the sample size units, each shown as "Name - Description".
        /// Nothing happens when the button is off or when loading the photo types returns null.
        /// </summary>
        public async Task GoSampleSizeCommand()
        {
            if (EnableSampleSizeUnit == buttonOFF)
            {
                return;
            }

            List<string> listSampleSize = new List<string>();
            List<PhotoTypes> photoTypes = await LoadPhotoTypesFromAPI();
            if (photoTypes == null)
            {
                return;
            }
            foreach (var item in photoTypes)
            {
                listSampleSize.Add(item.Name + " - " + item.Description);
            }
            // ListElements and AllListElment both receive the new list, and the title is set and
            // Search cleared, before the popup opens.
            ListElements = listSampleSize;
            AllListElment = ListElements;
            TitleSelect = "Select Sample Size Unit:";
            Search = string.Empty;
            // When ServiceHelper returns null, no popup is pushed.
            PopupListOrganisms popupListOrganisms = ServiceHelper.GetService<PopupListOrganisms>();
            if (popupListOrganisms != null)
            {
                await Mopups.Services.MopupService.Instance.PushAsync(popupListOrganisms, true);
            }
        }
        /// <summary>
        /// Asks for a new samples-per-plot count for one part rated and applies it. Only the user
        /// stored as LastUserName in Preferences can change the count. For anyone else, and on
        /// cancel or an out-of-range value, the organism data are just reloaded with no part-rate
        /// change. Any exception, including a FormatException from int.Parse on text that is not an
        /// integer, is logged and reported through Crashes.
        /// </summary>
        public async Task goSamplePlot(GropsSamplePlot samplePlot)
        {
            try
            {
                if (samplePlot == null)
                {
                    return;
                }
                string userN = Preferences.Get("LastUserName", "");
                if (Assesment.User == userN)
                {
                    long oldPartRate = samplePlot.SamplesPlot;
                    // The prompt allows at most three characters and starts with the current
                    // count.
                    var result = await Application.Current.MainPage.DisplayPromptAsync("Samples/plot", "What's the number samples/plot?", "ACCEPT", "CANCEL", null, 3, Keyboard.Numeric, $"{samplePlot.SamplesPlot}");
                    // DisplayPromptAsync returns null when the user cancels.
                    if (result != null)
                    {
                        // The accepted range is 1 to 250 inclusive.
                        if (int.Parse(result) >= 1 && int.Parse(result) <= 250)
                        {
                            // An unchanged value does nothing, not even a reload.
                            if (oldPartRate != int.Parse(result))
                            {
                                // Whether the UrlAPI address from the application resources can be
                                // reached decides between offline and online handling.
                                string apis = Application.Current.Resources["UrlAPI"].ToString();
                                if (!await apiService.CheckConnectionAsync(apis))
                                {
                                    // Offline: the user is told, the new count is saved locally
                                    // through SavePartRatePen, and the view reloads with the last
                                    // argument set to true.
                                    await Application.Current.MainPage.CustomDisplayAlert("App is working offline", "Indications cannot be changed", "Accept");
                                    PartRatePen data = new()
                                    {
                                        IdAssessment = samplePlot.IdAssessment,
                                        IdPartRated = samplePlot.IdPartRated,
                                        Resul = int.Parse(result)
                                    };
                                    var isUser = await dataService.SavePartRatePen(Assesment.Id, samplePlot.IdPartRated, int.Parse(result));
                                    var evNumber = Assesment.EvNumber;
                                    // userSw is true only for the assessment's own user and an
                                    // evaluation dated today or later.
                                    var userSw = Assesment.User == userN;
                                    if (Assesment.EvDate.Date < DateTime.Now.Date)
                                    {
                                        userSw = false;
                                    }
                                    // When the local save returns true, the reload gets the part
                                    // rated and the new count; otherwise it gets zeros.
                                    if (isUser)
                                    {
                                        await AddDataOrganims(false, userSw, evNumber, samplePlot.IdPartRated, int.Parse(result), true);
                                    }
                                    else
                                    {
                                        await AddDataOrganims(false, userSw, evNumber, 0, 0, true);
                                    }
                                }
                                else
                                {
                                    // Online: SavePartRatesPen is awaited before GoSavePartRate
                                    // sends the new count.
                                    await SavePartRatesPen(Assesment.Id);
                                    var isApi = await GoSavePartRate(samplePlot.IdAssessment, samplePlot.IdPartRated, int.Parse(result));
                                    // On success the reload gets the part rated and the new count;
                                    // on failure it reloads with zeros.
                                    if (isApi)
                                    {
                                        var userSw = Assesment.User == userN;
                                        if (Assesment.EvDate.Date < DateTime.Now.Date)
                                        {
                                            userSw = false;
                                        }
                                        var evNumber = Assesment.EvNumber;
                                        await AddDataOrganims(false, userSw, evNumber, samplePlot.IdPartRated, int.Parse(result), false);
                                    }
                                    else
                                    {
                                        var evNumber = Assesment.EvNumber;
                                        var userSw = Assesment.User == userN;
                                        if (Assesment.EvDate.Date < DateTime.Now.Date)
                                        {
                                            userSw = false;
                                        }
                                        await AddDataOrganims(false, userSw, evNumber, 0, 0, false);
                                    }

                                    // In the online branch only, the matching groups on
                                    // DateAssessment take the new count, even when GoSavePartRate
                                    // returned false.
                                    foreach (var gr in DateAssessment.GroupsSamplesPLot)
                                    {
                                        if (gr.IdPartRated == samplePlot.IdPartRated)
                                        {
                                            gr.SamplesPlot = int.Parse(result);
                                        }
                                    }
                                }



                                // In both branches, every combination of the assessment whose part
                                // rated matches gets the new count as Subsamples_number, after the
                                // reload has already run.
                                foreach (var item in Assesment.Crops)
                                {
                                    foreach (var item1 in item.Organisms)
                                    {
                                        foreach (var item2 in item1.Combinations)
                                        {
                                            if (item2.PartRated.Id == samplePlot.IdPartRated)
                                            {
                                                item2.Subsamples_number = int.Parse(result);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Out of range: an alert is shown and the view reloads without a
                            // part-rate change.
                            await Application.Current.MainPage.CustomDisplayAlert("Wrong value", "The value should be from 1 to 250", "ACCEPT");
                            var evNumber = Assesment.EvNumber;
                            var userSw = Assesment.User == userN;
                            if (Assesment.EvDate.Date < DateTime.Now.Date)
                            {
                                userSw = false;
                            }
                            await AddDataOrganims(false, userSw, evNumber, 0, 0, false);
                        }
                    }
                    else
                    {
                        var evNumber = Assesment.EvNumber;
                        var userSw = Assesment.User == userN;
                        if (Assesment.EvDate.Date < DateTime.Now.Date)
                        {
                            userSw = false;
                        }
                        await AddDataOrganims(false, userSw, evNumber, 0, 0, false);
                    }
                }
                else
                {
                    var evNumber = Assesment.EvNumber;
                    var userSw = Assesment.User == userN;
                    if (Assesment.EvDate.Date < DateTime.Now.Date)
                    {
                        userSw = false;
                    }
                    await AddDataOrganims(false, userSw, evNumber, 0, 0, false);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

    }
}
