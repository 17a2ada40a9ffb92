/*
 * Handles the assessment editor's commands: drag-and-drop reordering of combinations, a two-step
 * combination filter popup, and a family of selector commands that fill a shared pick list and
 * open a popup over it. Each selector command follows the same order. It returns early when its
 * enable flag equals buttonOFF, builds a list of strings from cached Preferences JSON, the API or
 * the current assessment, and stores it in ListElements (usually also in AllListElment). It then
 * sets TitleSelect and sometimes SearchVisible, and only then pushes the popup, so the popup opens
 * on values that are already in place. The filter popup tracks its page in
 * FilterEditCombinationStep and is closed through the cancel command, which clears the
 * isPopupFiltersEditCombination flag. Most handlers catch every exception and log it to the
 * console, and some also report it to AppCenter Crashes, so failures never reach the caller.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Models;
using MiroLix.Models.EditCombinations.Filter;
using MiroLix.Models.Enum;
using MiroLix.Views;
using MiroLix.Views.EditCombinations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mopups.Services;
using Newtonsoft.Json;
using Application = Microsoft.Maui.Controls.Application;

namespace MiroLix.ViewModels;

public partial class EditAssessmentViewModel : INotifyPropertyChanged
{
    #region COMMANDS

    /// <summary>
    /// Lights up the drop target while an item is dragged. Only the hovered model gets
    /// IsBeingDraggedOver set to true, and only when it is not the item being dragged. Every other
    /// item is reset to false. For example, with [A,B,C] and A being dragged, hovering B flags only
    /// B, and hovering A flags nothing.
    /// </summary>
    [RelayCommand]
    private void EditCombinationItemDraggedOverCommandExecute(FilterCombinationOrderCombinationModel model)
    {
        try
        {
            // FirstOrDefault gives null when no item is flagged as dragged, so the hovered model
            // is then flagged with no exclusion.
            var selectedItem = EditCombinationsData.FilterData.CombinationsOrderList.FirstOrDefault(i => i.IsBeingDragged);

            foreach (var item in EditCombinationsData.FilterData.CombinationsOrderList)
            {
                item.IsBeingDraggedOver = item == model && item != selectedItem ? true : false;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }

    /// <summary>
    /// Clears the hover highlight from every item in the order list, whichever item the pointer
    /// left.
    /// </summary>
    [RelayCommand]
    private void EditCombinationItemDragLeaveCommandExecute(FilterCombinationOrderCombinationModel model)
    {
        try
        {
            foreach (var item in EditCombinationsData.FilterData.CombinationsOrderList)
            {
                item.IsBeingDraggedOver = false;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }

    /// <summary>
    /// Moves the dragged item to the drop target's position and then clears all drag state. First
    /// throws when no item has IsBeingDragged, so that case goes to the catch block. Dropping an
    /// item on itself returns early and leaves its flags as they are.
    /// </summary>
    [RelayCommand]
    private void EditCombinationItemDroppedCommandExecute(FilterCombinationOrderCombinationModel model)
    {
        try
        {
            var selectedItem = EditCombinationsData.FilterData.CombinationsOrderList.First(i => i.IsBeingDragged);

            if (selectedItem is null || selectedItem == model)
            {
                return;
            }

            // The dragged item is removed before the target's index is read, so the index refers
            // to the shortened list. Dragging D onto B in [A,B,C,D] gives [A,B,C], index 1, then
            // [A,D,B,C]. Dragging A onto C gives [B,C,D], index 1, then [B,A,C,D]. The moved item
            // always lands just before the target.
            EditCombinationsData.FilterData.CombinationsOrderList.Remove(selectedItem);

            var index = EditCombinationsData.FilterData.CombinationsOrderList.IndexOf(model);

            EditCombinationsData.FilterData.CombinationsOrderList.Insert(index, selectedItem);

            // Both flags are reset on every item so that no highlight or dragged state remains
            // after the move.
            foreach (var item in EditCombinationsData.FilterData.CombinationsOrderList)
            {
                item.IsBeingDraggedOver = false;
                item.IsBeingDragged = false;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }

    /// <summary>
    /// Closes the combination filter popup. The flag is cleared before awaiting the pop, so it is
    /// already false while the popup is still being removed.
    /// </summary>
    [RelayCommand]
    public async void EditCombinationFilterCancelCommandExecute()
    {
        try
        {
            isPopupFiltersEditCombination = false;

            await TryPopAsyncMopupService();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }


    /// <summary>
    /// Advances the two-step filter wizard. From the part-rated step it loads the order step. From
    /// the order step it saves the final order. Any other step value does nothing.
    /// </summary>
    [RelayCommand]
    private void EditCombinationFilterNextStepCommandExecute()
    {
        try
        {
            switch (EditCombinationsData.FilterData.FilterEditCombinationStep)
            {
                case FilterEditCombinationStepEnum.PartRatedSelector:

                    LoadFilterEditCombinationStep(FilterEditCombinationStepEnum.OrderCombinationSelector);

                    break;
                case FilterEditCombinationStepEnum.OrderCombinationSelector:

                    ApplyFinalFilterData();

                    break;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }

    /// <summary>
    /// Searches every crop, then every organism in it, for a combination with the given Id. Only
    /// the first match gets the new InternalOrder. This keeps the in-memory assessment in line with
    /// the order written to storage without reloading it.
    /// </summary>
    public bool UpdateInternalOrder(Assesment assessment, long combinationId, long newInternalOrder)
    {
        foreach (var crop in assessment.Crops)
        {
            foreach (var organism in crop.Organisms)
            {
                var combination = organism.Combinations.FirstOrDefault(c => c.Id == combinationId);
                if (combination != null)
                {
                    combination.InternalOrder = newInternalOrder;
                    return true; // Salir del método porque encontramos y actualizamos la combinación.
                }
            }
        }
        return false; // Retorna falso si no se encontró la combinación.
    }


    /// <summary>
    /// Saves the order the user built and then refreshes the editor. Combinations in
    /// CombinationsOrderList get positions 1, 2, 3 and so on in list order. Filter items that are
    /// absent from that list follow on with the next positions. For example, three ordered items
    /// take 1 to 3, and two unlisted ones take 4 and 5. Each position is written through
    /// dataService and mirrored into the assessment. The method then reloads the edit data for the
    /// current plot and sample, updates the grid and closes the popup.
    /// </summary>
    private async void ApplyFinalFilterData()
    {
        try
        {
            // The projection is deferred: ToList and the foreach below each enumerate
            // CombinationsOrderList again when they run.
            var selectedItems = EditCombinationsData.FilterData.CombinationsOrderList.Select(c => c.CombinationData);

            EditCombinationsData.FilterData.FinalSelectedItemsAndOrder = selectedItems.ToList();

            var position = 1;
            foreach (var combOr in selectedItems)
            {
                await dataService.InserOrReplaceOrderCombination(combOr.Combination.Id, assesment.Id, position);

                UpdateInternalOrder(assesment, combOr.Combination.Id, position);

                position++;
            }

            // Unlisted items are found by comparing CombinationId with the order list entries,
            // while persistence below keys on Combination.Id.
            var notOrderedItems = EditCombinationsData.FilterData.FilterCombinationItems
            .Where(a1 => !EditCombinationsData.FilterData.CombinationsOrderList
            .Any(a2 => a1.CombinationId == a2.CombinationData.CombinationId)).ToArray();

            foreach (var combOr in notOrderedItems)
            {
                await dataService.InserOrReplaceOrderCombination(combOr.Combination.Id, assesment.Id, position);

                UpdateInternalOrder(assesment, combOr.Combination.Id, position);

                position++;
            }

            // The reload runs only after every position has been saved and applied, so it reads
            // the new order.
            await LoadEditCombinationsData();
          await  LoadEditCombinationDataFromPlotAndSample(EditCombinationsData,EditCombinationsData.CurrentCombinations.CurrentNumPlotCom, EditCombinationsData.CurrentCombinations.CurrentNumSampCom );
            UpdateEditCombinationGridValues();

            // Closing goes through the cancel command so the popup flag is cleared along with the
            // pop.
            EditCombinationFilterCancelCommandExecute();

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }


    /// <summary>
    /// Sends the filter wizard back to its first step, the part-rated selector, without closing the
    /// popup.
    /// </summary>
    private void EditCombinationBackStepCommandExecute()
    {
        try
        {
            EditCombinationsData.FilterData.FilterEditCombinationStep = FilterEditCombinationStepEnum.PartRatedSelector;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }

    /// <summary>
    /// Opens the combination filter popup. The step is reset first, so the popup always starts on
    /// the part-rated selector. The popup flag is set only after the push has completed.
    /// </summary>
    [RelayCommand]
    private async void ShowFiltersEditCombinationCommandExecute()
    {
        try
        {
            EditCombinationsData.FilterData.FilterEditCombinationStep = FilterEditCombinationStepEnum.PartRatedSelector;

            await MopupService.Instance.PushAsync(new EditCombinationFilterView());

            isPopupFiltersEditCombination = true;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }

    /// <summary>
    /// Fills the pick list with organism type names. When the API URL cannot be reached, it reads
    /// the cached list for the current indication from Preferences. It keeps only types whose Name
    /// is contained in NameOrganismo and copies each into an OrganismTypeValue. When online, it
    /// takes the list from LoadOrganismTypeFromAPI. In both cases it shows the Complete_name of
    /// each type.
    /// </summary>
    public async Task OrganismTypeCommand()
    {
        try
        {
            if (EnabledOrgType == buttonOFF)
            {
                return;
            }

            var listOrganismType = new List<string>();

            List<OrganismTypeValue> lOrganismType = new List<OrganismTypeValue>();

            // The connection check targets the base URL held in the application resources under
            // "UrlAPI".
            var urlConnection = Application.Current.Resources["UrlAPI"].ToString();

            var isConnected = await apiService.CheckConnectionAsync(urlConnection);

            // Offline, the Preferences key depends on NameIndication. An indication other than the
            // three handled leaves resOrgType as the freshly constructed instance.
            if (!isConnected)
            {
                var resOrgType = new ResponsePredefinedOrganismType();
                if (NameIndication == "INSECTICIDES")
                {


                    resOrgType = JsonConvert.DeserializeObject<ResponsePredefinedOrganismType>(Preferences.Get("InsecticidesOrganismType", ""));

                }
                else if (NameIndication == "HERBICIDES")
                {


                    resOrgType = JsonConvert.DeserializeObject<ResponsePredefinedOrganismType>(Preferences.Get("HervicidesOrganismType", ""));
                }
                else if (NameIndication == "FUNGICIDES")
                {


                    resOrgType = JsonConvert.DeserializeObject<ResponsePredefinedOrganismType>(Preferences.Get("FungicidesOrganismType", ""));
                }


                // Deserialization can give null, and this check guards against that before the
                // cached organisms are read.
                if (resOrgType != null)
                {
                    foreach (var item in resOrgType.Organisms)
                    {
                        if (NameOrganismo.Contains(item.Name))
                        {
                            OrganismTypeValue orgTypes = new OrganismTypeValue
                            {
                                Complete_name = item.CompleteName,
                                Gs_from_code = item.GsFromCode,
                                Gs_to_code = item.GsToCode,
                                Id = item.Id,
                                Name = item.Name
                            };
                            lOrganismType.Add(orgTypes);

                        }
                    }
                }

            }
            else
            {
                lOrganismType = await LoadOrganismTypeFromAPI();
            }

            // A null result from the API ends the command without opening the popup.
            if (lOrganismType == null)
            {
                return;
            }

            foreach (var item in lOrganismType)
            {
                listOrganismType.Add(item.Complete_name);
            }

            // AllListElment is given the same list instance as ListElements, so both refer to one
            // list.
            ListElements = listOrganismType;

            AllListElment = ListElements;

            TitleSelect = $"Select Organism Type:";

            await MopupService.Instance.PushAsync(new PopupListSelect());

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    /// <summary>
    /// The getter returns a new Command each time it is read, and the binding receives whichever
    /// instance it reads.
    /// </summary>
    public ICommand NameRatingTypeCommand => new Command(async () => { await RatingTypeCommand(); });

    /// <summary>
    /// Fills the pick list from the API's rating types, with each entry formatted as "Code -
    /// Description". A null result or a disabled button leaves the list and popup untouched.
    /// </summary>
    public async Task RatingTypeCommand()
    {
        try
        {
            if (EnabledType == buttonOFF)
            {
                return;
            }

            var listRType = new List<string>();

            var typeValues = await LoadRatingTypesFromAPI();

            if (typeValues == null)
            {
                return;
            }

            foreach (var item in typeValues)
            {
                listRType.Add($"{item.Code} - {item.Description}");
            }

            ListElements = listRType;

            AllListElment = ListElements;

            TitleSelect = $"Select Rating Type:";

            await MopupService.Instance.PushAsync(new PopupListSelect());
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    public ICommand NameCropCommand => new Command(async () => { await CropCommand(); });

    public ICommand NameVarietyCommand => new Command(async () => { await VarietyCommand(); });

    public ICommand NameIndicationCommand => new Command(async () => { await IndicationCommand(); });

    public ICommand NameIndicationPredefinedCommand => new Command(async () => { await IndicationPredefinedCommand(); });



    /// <summary>
    /// Notifies only when a different list reference is assigned. Adding to or removing from the
    /// current list raises no PropertyChanged.
    /// </summary>
    public List<string> ListElements
    {
        get => _listElements;
        set
        {
            if (_listElements != value)
            {
                _listElements = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ListElements)));
            }
        }
    }

    /// <summary>
    /// Unlike ListElements, this setter raises PropertyChanged on every assignment, even when the
    /// value is unchanged.
    /// </summary>
    public string TitleSelect
    {
        get => _titleSelect;
        set
        {
            if (_titleSelect != value) _titleSelect = value;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleSelect)));
        }
    }

    /// <summary>
    /// Raises PropertyChanged on every set, as TitleSelect does. The crop, variety and indication
    /// commands use it to show or hide the popup's search field.
    /// </summary>
    public bool SearchVisible
    {
        get => _searchVisible;
        set
        {
            if (_searchVisible != value) _searchVisible = value;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SearchVisible)));
        }
    }

    /// <summary>
    /// Lists the distinct crop type names of the current assessment in order of first appearance,
    /// with search hidden. The IndexOf check skips repeats, so crops [Maize, Wheat, Maize] give
    /// [Maize, Wheat].
    /// </summary>
    public async Task CropCommand()
    {
        try
        {
            if (EnabledCrop == buttonOFF)
            {
                return;
            }

            var list = new List<string>();

            foreach (var item in Assesment.Crops)
            {
                if (list.IndexOf(item.CropType.Name) < 0)
                {
                    list.Add(item.CropType.Name);
                }
            }

            ListElements = list;

            AllListElment = ListElements;

            TitleSelect = $"Select Crop:";

            SearchVisible = false;

            await MopupService.Instance.PushAsync(new PopupListSelect());
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    /// <summary>
    /// Lists the distinct varieties of the assessment's crops in order of first appearance, with
    /// search shown. It has no enable-flag check, so it always opens the popup.
    /// </summary>
    public async Task VarietyCommand()
    {
        try
        {

            var list = new List<string>();

            foreach (var item in Assesment.Crops)
            {
                if (list.IndexOf(item.Variety) < 0)
                {
                    list.Add(item.Variety);
                }
            }

            ListElements = list;

            AllListElment = ListElements;

            TitleSelect = $"Select Variety:";

            SearchVisible = true;

            await MopupService.Instance.PushAsync(new PopupListSelect());
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    /// <summary>
    /// Fills the pick list with indication names loaded from the API, with search hidden. A null
    /// result returns before the popup opens.
    /// </summary>
    public async Task IndicationCommand()
    {
        try
        {
            if (EnabledInd == buttonOFF)
            {
                return;
            }

            var listIndications = new List<string>();

            var indications = await LoadOrganismIndicationFromAPI();

            if (indications == null)
            {
                return;
            }

            foreach (var item in indications)
            {
                listIndications.Add(item.Name);
            }

            ListElements = listIndications;

            AllListElment = ListElements;

            TitleSelect = $"Select Indication:";

            SearchVisible = false;

            await MopupService.Instance.PushAsync(new PopupListSelect());
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    /// <summary>
    /// Offers the three fixed indications. They match the NameIndication values that the
    /// cached-data branches elsewhere in this class compare against. AllListElment is not updated
    /// here.
    /// </summary>
    public async Task IndicationPredefinedCommand()
    {
        try
        {
            if (EnabledInd == buttonOFF)
            {
                return;
            }
            // The new list is assigned and notified while still empty. The three Add calls that
            // follow change it in place without a further notification.
            ListElements = new List<string>();

            ListElements.Add("INSECTICIDES");
            ListElements.Add("HERBICIDES");
            ListElements.Add("FUNGICIDES");

            TitleSelect = "Select  Indication: ";

            SearchVisible = false;

            await MopupService.Instance.PushAsync(new PopupListSelect());
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    /// <summary>
    /// Lists predefined evaluation names from the Preferences cache chosen by NameIndication. An
    /// unknown indication or an empty cache gives an empty list, and entries with a null item or a
    /// null Name are skipped. If anything throws, it logs and reports the error, asks the trials
    /// view model to download the predefined evaluations again, and then tells the user to retry
    /// later.
    /// </summary>
    public async Task GoEvalNameCommand()
    {
        try
        {

            List<PredefinedEvaluations> resPE = new List<PredefinedEvaluations>();

            if (NameIndication == "INSECTICIDES")
            {
                var ResNE = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(Preferences.Get("Insecticides", ""));

                if (ResNE?.PredefinedEvaluations != null)
                {
                    resPE = ResNE.PredefinedEvaluations;
                }


            }
            else if (NameIndication == "HERBICIDES")
            {
                var ResNE = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(Preferences.Get("Hervicides", ""));

                if (ResNE?.PredefinedEvaluations != null)
                {
                    resPE = ResNE.PredefinedEvaluations;
                }
            }
            else if (NameIndication == "FUNGICIDES")
            {
                var ResNE = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(Preferences.Get("Fungicides", ""));

                if (ResNE?.PredefinedEvaluations != null)
                {
                    resPE = ResNE.PredefinedEvaluations;
                }
            }

            var names = new List<string>();

            foreach (var item in resPE)
            {
                if (item != null && item.Name != null)
                {


                    names.Add(item.Name);
                }
            }

            // Each assignment of a new list reference raises PropertyChanged, so ListElements
            // notifies once for the empty list and once for names.
            ListElements = new List<string>();

            ListElements = names;

            AllListElment = new List<string>();

            AllListElment = ListElements;

            TitleSelect = $"Select Eval. Name:";

            await MopupService.Instance.PushAsync(new PopupListSelect());
        }
        catch (Exception ex)
        {
            var error = ex;

            Console.WriteLine(error.ToString());
            Console.Write(error.StackTrace);

            Microsoft.AppCenter.Crashes.Crashes.TrackError(error);

            // The download is requested before the alert is awaited.
            MainViewModel.GetInstance().Trials.GetPredefinedEvaluations();


            await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Error getting in Predefined evaluations", $"We will proceed to download the Predefined evaluations again." +
               $"Please try again later", "Accept");

        }
    }

    /// <summary>
    /// Opens the predefined organism selection by delegating to OrganismCommand.
    /// </summary>
    public async Task GoNameOrganismCommandPred()
    {
        await OrganismCommand();
    }

    public ICommand NameCalcCommand => new Command(async () => { await CalcCommand(); });

    /// <summary>
    /// Fills the pick list with calculation methods from the API, with each entry formatted as
    /// "Name - Description".
    /// </summary>
    public async Task CalcCommand()
    {
        try
        {
            if (EnabledCalc == buttonOFF)
            {
                return;
            }

            var listCalc = new List<string>();

            var calcs = await LoadCalcMethodFromAPI();

            if (calcs == null)
            {
                return;
            }

            foreach (var item in calcs)
            {
                listCalc.Add($"{item.Name} - {item.Description}");
            }

            ListElements = listCalc;

            AllListElment = ListElements;

            TitleSelect = $"Select Calc method:";

            await MopupService.Instance.PushAsync(new PopupListSelect());
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    public ICommand NamePartCommand => new Command(async () => { await PartCommand(); });

#pragma warning restore CS8618, CS8603

    /// <summary>
    /// Fills the part-rated list from the API's codes and opens the organism popup. Both lists are
    /// replaced with empty ones before the enable check, so a disabled button still clears whatever
    /// was shown before. Search is reset so the popup opens unfiltered.
    /// </summary>
    public async Task PartCommand()
    {
        try
        {
            ListElements = new List<string>();

            AllListElment = new List<string>();

            if (EnabledPart == buttonOFF)
            {
                return;
            }

            var listPartRates = new List<string>();

            var partRates = await LoadPartRatesCodesFromAPI();

            if (partRates == null)
            {
                return;
            }

            foreach (var item in partRates)
            {
                listPartRates.Add(item.Code);
            }

            ListElements = listPartRates;

            AllListElment = ListElements;

            TitleSelect = $"Select Part Rated:";

            Search = string.Empty;

            // The popup is resolved from the service container, and nothing is pushed when it
            // cannot be resolved.
            var popup = ServiceHelper.GetService<PopupListOrganisms>();
            if (popup is not null)
            {
                await MopupService.Instance.PushAsync(popup);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    public ICommand CancelButCommand => new Command(async () => { await ButCancelCommand(); });

    /// <summary>
    /// Shared cancel for the selection popups. It clears three popup flags and calls DeleteRecuses
    /// on the topmost popup when it is a PopupListSelect or a PopupListOrganisms. It clears Search
    /// and then pops the popup.
    /// </summary>
    public async Task ButCancelCommand()
    {
        isPopupAddOrganism = false;
        isPopopUploadDelete = false;
        isPopupPrefEva = false;

        (MopupService.Instance.PopupStack.LastOrDefault() as PopupListSelect)?.DeleteRecuses();
        (MopupService.Instance.PopupStack.LastOrDefault() as PopupListOrganisms)?.DeleteRecuses();

        Search = string.Empty;

        await TryPopAsyncMopupService();
    }

    public ICommand ButtonAddEvalCommand => new Command(async () => { await ButAddPreEvaluation(); });

    public ICommand UnitButCommand => new Command(async () => { await ButCommand(); });

    /// <summary>
    /// Adds an organism only when the button is enabled and both size fields are filled in. An
    /// empty sample size or subsample size shows a "required" alert and stops before AddOrganism.
    /// </summary>
    public async Task ButCommand()
    {
        try
        {
            if (EnabledBut == buttonON)
            {
                if (ValueSampleSize == "")
                {
                    await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Samples Size", "This field is required", "Accept");
                    return;
                }

                if (ValueSubSampleSize == "")
                {
                    await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Subsamples number", "This field is required", "Accept");
                    return;
                }

                await AddOrganism();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    /// <summary>
    /// Adds the predefined evaluation whose Name equals EvalName. It reads the same
    /// indication-keyed cache as GoEvalNameCommand and calls AddEvalutanions once for each
    /// predefined combination, with an index that counts from 0. Three combinations give calls with
    /// 0, 1 and 2. Only the first matching name is used. The popup flag is cleared before the
    /// enable check, so it is cleared even when nothing is added.
    /// </summary>
    public async Task ButAddPreEvaluation()
    {
        try
        {
            isPopupPrefEva = false;

            if (EnabledBut == buttonON)
            {
                List<PredefinedEvaluations> resPE = new List<PredefinedEvaluations>();

                if (NameIndication == "INSECTICIDES")
                {
                    var ResNE = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(Preferences.Get("Insecticides", ""));



                    resPE = ResNE.PredefinedEvaluations;


                }
                else if (NameIndication == "HERBICIDES")
                {
                    var ResNE = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(Preferences.Get("Hervicides", ""));



                    resPE = ResNE.PredefinedEvaluations;
                }
                else if (NameIndication == "FUNGICIDES")
                {
                    var ResNE = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(Preferences.Get("Fungicides", ""));



                    resPE = ResNE.PredefinedEvaluations;
                }

                // With no matching name the loop ends, and the method returns without adding
                // anything.
                foreach (var pEvalName in resPE)
                {
                    if (pEvalName.Name == EvalName)
                    {
                        var ind = 0;
                        foreach (var item in pEvalName.Predefined_Combintaions)
                        {
                            await AddEvalutanions(pEvalName, ind);
                            ind++;
                        }

                        return;
                    }
                }



                return;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }

    }



    /// <summary>
    /// As with the other command properties here, every read creates a new Command that wraps
    /// CommandChangeSuuPr.
    /// </summary>
    public ICommand ChangeSuuPr => new Command(async () => { await CommandChangeSuuPr(); });



    /// <summary>
    /// Every read creates a new Command that runs CommandGoCamera.
    /// </summary>
    public ICommand GoCamera => new Command(async () => { await CommandGoCamera(); });
    #endregion
}
