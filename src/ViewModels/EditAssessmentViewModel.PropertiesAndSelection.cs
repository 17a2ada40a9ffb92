/*
 * Partial view model section that holds the bindable state of an assessment edit screen and
 * applies the item a user picks in a selection popup. GoPutNewSelect first closes the top popup.
 * It then branches on TitleSelect, the shared field that names which list was shown, to record the
 * chosen item's id and label. The form's selectors form a cascade: crop, indication, organism,
 * organism type, rating type, calc method, sample size unit, part rated, then the save button.
 * Each branch marks the next selector with buttonSel, switches later ones to buttonOFF and resets
 * their labels to placeholder text, so choices must be made top-down. Lookups use the API loaders,
 * or JSON cached in Preferences when offline or for predefined evaluations. Exceptions are logged
 * and sent to AppCenter, never rethrown.
 */
using MiroLix.Common;
using MiroLix.Models;
using MiroLix.Services;
using MiroLix.Views;
using CommunityToolkit.Maui.Views;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls.Shapes;
using Mopups.Services;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Input;

namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Commands exposed for binding. These are plain auto-properties that raise no
        /// PropertyChanged, so a command assigned after the view has bound is not picked up by the
        /// binding.
        /// </summary>
        public ICommand comHearMap { get; set; }

        public ICommand comListAss { get; set; }

        public ICommand comUpload { get; set; }

        public ICommand comCombination { get; set; }

        public ICommand goCamera { get; set; }

        public ICommand commChangeSampleGeneral { get; set; }

        public ICommand commSetting { get; set; }

        public ICommand commSamplesDetails { get; set; }

        public ICommand selectPlotCarrusel { get; set; }

        public ICommand selectSampleCarrusel { get; set; }

        public ICommand selectPRCarrosuel { get; set; }
        /// <summary>
        /// Like the commands above, these raise no change notification and must be assigned before
        /// binding to take effect.
        /// </summary>
        public ICommand butCancelUpload { get; set; }
        public ICommand commDeleteImages { get; set; }
        public ICommand commDeleteGenearlView { get; set; }
        public ICommand commUpdateImages { get; set; }
        public ICommand commUpdateGeneralViewsAssessment { get; set; }

        /// <summary>
        /// Backing field assesment is read by GoPutNewSelect to look up crops and varieties by
        /// index.
        /// </summary>
        public Assesment Assesment
        {
            get { return assesment; }
            set
            {
                if (assesment != value)
                {
                    assesment = value;
                }
                // Raised on every set, even when the same reference is assigned again. Reassigning
                // the current object therefore makes bindings re-read its nested members, such as
                // the crop list.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Assesment)));
            }
        }

        /// <summary>
        /// Like most properties below, this raises PropertyChanged only when the new value differs.
        /// Strings compare by value, so assigning an equal string is silent.
        /// </summary>
        public string TxtChangeSamGen
        {
            get { return _txtChangeSamGen; }
            set
            {
                if (_txtChangeSamGen != value)
                {
                    _txtChangeSamGen = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TxtChangeSamGen)));
                }
            }
        }
        public string IconUpload
        {
            get { return _iconUpload; }
            set
            {
                if (_iconUpload != value)
                {
                    _iconUpload = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconUpload)));
                }
            }
        }

        public string IconCombination
        {
            get { return _iconCombination; }
            set
            {
                if (_iconCombination != value)
                {
                    _iconCombination = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconCombination)));
                }
            }
        }

        public string IconCamara
        {
            get { return _iconCamara; }
            set
            {
                if (_iconCamara != value)
                {
                    _iconCamara = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconCamara)));
                }
            }
        }
        public string TxtTitle
        {
            get { return _txtTitle; }
            set
            {
                if (_txtTitle != value)
                {
                    _txtTitle = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TxtTitle)));
                }
            }
        }
        /// <summary>
        /// Same change-only notification pattern as the text properties above.
        /// </summary>
        public string PenUpload
        {
            get { return _penUpload; }
            set
            {
                if (_penUpload != value)
                {
                    _penUpload = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PenUpload)));
                }
            }
        }
        /// <summary>
        /// Change-only notification, so setting true twice in a row raises one event.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                if (_isRunning != value)
                {
                    _isRunning = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRunning)));
                }
            }
        }

        public bool IndicatorMessageEdit
        {
            get { return _indicatorMessageEdit; }
            set
            {
                if (_indicatorMessageEdit != value)
                {
                    _indicatorMessageEdit = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IndicatorMessageEdit)));
                }
            }
        }
        /// <summary>
        /// The public name is IsEnable, but the backing field is _isEnabled. Bindings must use the
        /// property name.
        /// </summary>
        public bool IsEnable
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnable)));
                }
            }
        }
        public string TextUpdateGeneral
        {
            get { return _textUpdateGeneral; }
            set
            {
                if (_textUpdateGeneral != value)
                {
                    _textUpdateGeneral = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextUpdateGeneral)));
                }
            }
        }
        public string TitleUpload
        {
            get { return _titleUpload; }
            set
            {
                if (_titleUpload != value)
                {
                    _titleUpload = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleUpload)));
                }
            }
        }
        /// <summary>
        /// The three IsVisibleMenssage flags are independent. Nothing here keeps them mutually
        /// exclusive, so callers decide which ones show.
        /// </summary>
        public bool IsVisibleMenssage1
        {
            get { return _isVisibleMenssage1; }
            set
            {
                if (_isVisibleMenssage1 != value)
                {
                    _isVisibleMenssage1 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleMenssage1)));
                }
            }
        }

        public bool IsVisibleMenssage2
        {
            get { return _isVisibleMenssage2; }
            set
            {
                if (_isVisibleMenssage2 != value)
                {
                    _isVisibleMenssage2 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleMenssage2)));
                }
            }
        }

        public bool IsVisibleMenssage3
        {
            get { return _isVisibleMenssage3; }
            set
            {
                if (_isVisibleMenssage3 != value)
                {
                    _isVisibleMenssage3 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleMenssage3)));
                }
            }
        }

        /// <summary>
        /// IsYesEdit and IsOkEdit are separate flags with the same change-only notification.
        /// </summary>
        public bool IsYesEdit
        {
            get { return _isYesEdit; }
            set
            {
                if (_isYesEdit != value)
                {
                    _isYesEdit = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsYesEdit)));
                }
            }
        }
        public bool IsOkEdit
        {
            get { return _isOkEdit; }
            set
            {
                if (_isOkEdit != value)
                {
                    _isOkEdit = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOkEdit)));
                }
            }
        }
        public bool VisibleChecImg
        {
            get { return _visibleChecImg; }
            set
            {
                if (_visibleChecImg != value)
                {
                    _visibleChecImg = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleChecImg)));
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, both carousel sizes notify on every set, using literal
        /// property names instead of nameof. Renaming either property requires updating the string
        /// too.
        /// </summary>
        public double ImageCarouselHeight
        {
            get { return _imageCarouselHeight; }
            set
            {
                _imageCarouselHeight = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImageCarouselHeight"));
            }
        }

        public double ImageCarouselWidth
        {
            get { return _imageCarouselWidth; }
            set
            {
                _imageCarouselWidth = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImageCarouselWidth"));
            }
        }

        /// <summary>
        /// Change-only notification, the same as the other boolean flags.
        /// </summary>
        public bool RepeatMessage
        {
            get { return _repeatMessage; }
            set
            {
                if (_repeatMessage != value)
                {
                    _repeatMessage = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RepeatMessage)));
                }
            }
        }
        /// <summary>
        /// The trial and assessment ids are longs. Notification happens only when the id actually
        /// changes.
        /// </summary>
        public long IdTrial
        {
            get { return _idTrial; }
            set
            {
                if (_idTrial != value)
                {
                    _idTrial = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IdTrial)));
                }
            }
        }
        public long IdAssessment
        {
            get { return _idAssessment; }
            set
            {
                if (_idAssessment != value)
                {
                    _idAssessment = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IdAssessment)));
                }
            }
        }
        /// <summary>
        /// Text shown in a popup, with change-only notification.
        /// </summary>
        public string EvNumberPopup
        {
            get { return _evNumberPopup; }
            set
            {
                if (_evNumberPopup != value)
                {
                    _evNumberPopup = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EvNumberPopup)));
                }
            }
        }
        public string CodePopup
        {
            get { return _codePopup; }
            set
            {
                if (_codePopup != value)
                {
                    _codePopup = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CodePopup)));
                }
            }
        }

        /// <summary>
        /// NameType, Class, EnabledType, EnabledClass, EnabledOrgType and EnabledEvalName store
        /// only a changed value but raise PropertyChanged on every set. GoPutNewSelect assigns them
        /// in each branch, so their bindings refresh each time even when the value is unchanged.
        /// </summary>
        public string NameType
        {
            get { return _nameType; }
            set
            {
                if (_nameType != value)
                {
                    _nameType = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameType)));
            }
        }

        public string Class
        {
            get { return _class; }
            set
            {
                if (_class != value)
                {
                    _class = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Class)));
            }
        }
        /// <summary>
        /// Receives buttonOFF, buttonSel or buttonON from GoPutNewSelect to mark the rating type
        /// selector's state.
        /// </summary>
        public string EnabledType
        {
            get { return _enabledType; }
            set
            {
                if (_enabledType != value)
                {
                    _enabledType = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledType)));

            }
        }

        /// <summary>
        /// A plain boolean, unlike the other Enabled properties that take the button state strings.
        /// The cascade turns it on only once a calc method has been chosen.
        /// </summary>
        public bool EnabledClass
        {
            get { return _enabledClass; }
            set
            {
                if (_enabledClass != value)
                {
                    _enabledClass = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledClass)));
            }
        }


        /// <summary>
        /// Guards the class count entered on the form.
        /// </summary>
        public int ValueClass
        {
            get { return _valueClass; }
            set
            {
                if (_valueClass != value)
                {
                    // Only checked when the value differs from the stored one. A rejected value
                    // leaves _valueClass unchanged and returns before the PropertyChanged call, so
                    // no event fires.
                    if (value < 1)
                    {
                        // The alert call is not awaited, so the setter returns at once while the
                        // alert is shown.
                        Application.Current.MainPage.DisplayAlert("Invalid Class value", "The Class value must be greater than 1", "Accept");
                        return;
                    }
                    _valueClass = value;
                }
                // Reached for accepted values and for re-assigning the current value. A valid or
                // unchanged set therefore always notifies.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueClass)));
            }
        }
        /// <summary>
        /// Marks the organism type selector's state. The Organism branch of GoPutNewSelect sets it
        /// to buttonOFF first, then to buttonSel only when the chosen organism is found.
        /// </summary>
        public string EnabledOrgType
        {
            get { return _enabledOrgType; }
            set
            {
                if (_enabledOrgType != value)
                {
                    _enabledOrgType = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledOrgType)));

            }
        }
        /// <summary>
        /// Marks the predefined evaluation name selector. It becomes buttonSel after the spaced
        /// "Select  Indication: " branch runs.
        /// </summary>
        public string EnabledEvalName
        {
            get { return _enabledEvalName; }
            set
            {
                if (_enabledEvalName != value)
                {
                    _enabledEvalName = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledEvalName)));

            }
        }

        #region METODOS
        /// <summary>
        /// Applies itemSel, the display text of the chosen row, to the field named by TitleSelect.
        /// Most branches find the source record by rebuilding the same display text, for example
        /// Code + " - " + Description. A mismatch in that format leaves the id unchanged while the
        /// label still updates. Branches return early, so at most one TitleSelect case runs. An
        /// unmatched title closes the popup and changes nothing else.
        /// </summary>
        public async Task GoPutNewSelect(string itemSel)
        {
            try
            {
                // A selection is applied only while a popup is open. With an empty popup stack the
                // call is ignored.
                if (MopupService.Instance.PopupStack.Count < 1)
                {
                    return;
                }
                (MopupService.Instance.PopupStack.LastOrDefault() as PopupListSelect)?.DeleteRecuses();
                (MopupService.Instance.PopupStack.LastOrDefault() as PopupListOrganisms)?.DeleteRecuses();
                // Before popping, the top popup's DeleteRecuses runs if it is one of the two list
                // popup types. Then the search text is cleared so the next list opens unfiltered.
                Search = string.Empty;
                // The popup is closed before any lookup, so API calls and alerts below run with
                // the list already dismissed.
                await TryPopAsyncMopupService();
                SearchVisible = true;
                // Crop is the root of the cascade. Choosing it clears every value and label below
                // it.
                if (TitleSelect == "Select Crop:")
                {
                    // The first crop whose CropType.Name equals itemSel supplies IdCrop and
                    // Variety, and the loop stops there. If no crop matches, IdCrop and Variety
                    // keep their earlier values.
                    for (int i = 0; i < Assesment.Crops.Count(); i++)
                    {
                        if (Assesment.Crops[i].CropType.Name == itemSel)
                        {
                            IdCrop = Assesment.Crops[i].Id;
                            Variety = Assesment.Crops[i].Variety;
                            // The variety row is shown only when the chosen crop has a non-empty
                            // variety.
                            if (Variety == null || Variety == "")
                            {
                                IsVisibleVariety = false;
                            }
                            else
                            {
                                IsVisibleVariety = true;
                            }
                            break;
                        }

                    }
                    // Sample size and growth-stage inputs are blanked because they belong to the
                    // previous crop's combination.
                    ValueSampleSize = "";
                    ValueSubSampleSize = "";
                    ValueGsFrom = "";
                    ValueGsto = "";
                    NameIndication = "Select Indication:";
                    NameOrganismo = "Select Organism:";
                    NameOrganismoType = "Select Organism Type:";
                    NameType = "Select Rating Type:";
                    NameCalc = "Select CALC Method:";
                    Class = "Select Class:";
                    NamePart = "Select Part Rated";
                    SampleSizeUnit = "Select Sample Size Unit:";
                    SearchVisible = true;
                    NameCrop = itemSel;
                    // Only the indication selector is marked as next. Every later selector is set
                    // to buttonOFF, and EnabledClass is set false.
                    EnabledInd = buttonSel;
                    VisibleOrganismType = false;
                    VisibleGsAddOrganism = false;
                    EnabledOrg = buttonOFF;
                    EnabledType = buttonOFF;
                    EnabledClass = false;
                    EnabledCalc = buttonOFF;
                    EnabledPart = buttonOFF;
                    EnableSampleSizeUnit = buttonOFF;
                    EnabledBut = buttonOFF;

                    // Changing the crop also collapses the add-organism panel and its sub-panels
                    // opened by a predefined evaluation.
                    if (VisibleAddOrganism)
                    {
                        VisibleAddOrganism = false;
                        VisibleOrganismType = false;
                        VisibleGsAddOrganism = false;
                        VisibleAddValueSample = false;

                    }
                    return;
                }
                // This branch has no return. After the loop, execution continues through the later
                // title checks, none of which match this title.
                if (TitleSelect == "Select Variety:")
                {
                    // The loop does not break. If several crops share the variety, the Id of the
                    // last one is kept.
                    for (int i = 0; i < Assesment.Crops.Count(); i++)
                    {
                        if (Assesment.Crops[i].Variety == itemSel)
                        {
                            Variety = itemSel;
                            IdCrop = Assesment.Crops[i].Id;
                        }

                    }
                }
                // An organism list source is chosen by connectivity: cached Preferences JSON when
                // offline, LoadOrganismFromAPI when online.
                if (TitleSelect == "Select Organism:")
                {
                    List<string> lOrganims = new();
                    // The API base address comes from the application resource UrlAPI, and its
                    // reachability picks the source.
                    var url = Application.Current.Resources["UrlAPI"].ToString();
                    bool kan = await apiService.CheckConnectionAsync(url);
                    List<OrganismValue> organismValues = new();
                    if (kan == false)
                    {
                        // Only the insecticides key is tested as the sign that predefined data was
                        // downloaded. The herbicide and fungicide branches then read their own
                        // keys.
                        if (Preferences.ContainsKey("InsecticidesOrganismCode"))
                        {
                            // The cache key depends on NameIndication, so an indication must
                            // already be selected. For any other indication text, organismValues
                            // stays empty and no organism is matched.
                            if (NameIndication == "INSECTICIDES")
                            {
                                var jsonOrganism = Preferences.Get("InsecticidesOrganismCode", "");

                                OrganismResponse? resdeserialize = JsonConvert.DeserializeObject<OrganismResponse>(jsonOrganism);
                                if (resdeserialize != null)
                                {
                                    organismValues = resdeserialize.Organism_Codes;
                                }
                            }
                            else if (NameIndication == "HERBICIDES")
                            {
                                var jsonOrganism = Preferences.Get("HevicidesOrganismCode", "");
                                OrganismResponse? resdeserialize = JsonConvert.DeserializeObject<OrganismResponse>(jsonOrganism);
                                if (resdeserialize != null)
                                {
                                    organismValues = resdeserialize.Organism_Codes;
                                }
                            }
                            else if (NameIndication == "FUNGICIDES")
                            {
                                var jsonOrganism = Preferences.Get("FungicidesOrganismCode", "");
                                OrganismResponse? resdeserialize = JsonConvert.DeserializeObject<OrganismResponse>(jsonOrganism);
                                if (resdeserialize != null)
                                {
                                    organismValues = resdeserialize.Organism_Codes;
                                }
                            }
                        }
                        else
                        {
                            // Without cached data and with no connection, the method stops here
                            // after the alert. The selection is not applied, although the popup is
                            // already closed.
                            await Application.Current.MainPage.CustomDisplayAlert("There is no Predefined Evaluations", "You do not have the Prefined evaluation downloaded. You must download them when you have connection", "Accept");
                            return;
                        }

                    }
                    else
                    {
                        organismValues = await LoadOrganismFromAPI();
                    }
                    // EnabledOrgType is reset first and becomes buttonSel only on a match. This
                    // lets later code see whether the organism was found in the current list.
                    EnabledOrgType = buttonOFF;
                    ValueSampleSize = "";
                    ValueSubSampleSize = "";
                    ValueGsFrom = "";
                    ValueGsto = "";
                    foreach (var item in organismValues)
                    {
                        // Rows are matched on code plus scientific name. For example, code X1 and
                        // name Aphis give the row text "X1 - Aphis". _nameOrgaSel keeps just the
                        // code.
                        if (item.code + " - " + item.Scientific_name == itemSel)
                        {
                            _nameOrgaSel = item.code;
                            IdOrganismoCode = item.Id;
                            EnabledOrgType = buttonSel;
                        }
                    }
                    // In the predefined evaluation flow, the organism selector is marked done. The
                    // save button then depends on whether the sample value panel is shown and
                    // whether ValueSampleSize has text.
                    if (isPopupPrefEva)
                    {
                        EnabledOrg = buttonON;
                        if (!VisibleAddValueSample)
                        {
                            EnabledBut = buttonON;
                        }
                        else
                        {
                            if (ValueSampleSize != null && ValueSampleSize != "")
                            {
                                EnabledBut = buttonON;
                            }
                            else
                            {
                                EnabledBut = buttonOFF;
                            }

                        }
                    }
                    // When the add-organism panel is open, only the organism fields are updated
                    // and the method returns. The rest of the cascade is left as the predefined
                    // evaluation set it.
                    if (VisibleAddOrganism)
                    {
                        // The lambda is queued to the main thread and may run after this method
                        // has returned. It reads EnabledOrgType at that later time.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            NameOrganismo = itemSel;
                            // Insecticide organisms also need an organism type. Unless the type
                            // selector already shows buttonON, it is reopened with its placeholder
                            // and saving stays off. Other indications can be saved right away.
                            if (NameIndication == "INSECTICIDES")
                            {
                                if (EnabledOrgType != buttonON)
                                {
                                    NameOrganismoType = "Select Organism Type:";
                                    EnabledOrgType = buttonSel;
                                    EnabledBut = buttonOFF;

                                }
                                else
                                {
                                    EnabledBut = buttonON;
                                }
                            }
                            else
                            {
                                EnabledBut = buttonON;
                            }
                            EnabledOrg = buttonON;
                        });
                        return;
                    }
                    // Normal cascade step: labels from organism type down to sample size unit are
                    // reset, and rating type is marked as next.
                    NameOrganismoType = "Select Organism Type:";
                    NameType = "Select Rating Type:";
                    NameCalc = "Select CALC Method:";
                    Class = "Select Class:";
                    NamePart = "Select Part Rated";
                    SampleSizeUnit = "Select Sample Size Unit:";
                    NameOrganismo = itemSel;
                    EnabledCrop = buttonON;
                    EnabledInd = buttonON;
                    EnabledType = buttonON;
                    EnabledOrg = buttonON;
                    // EnabledType is first set to buttonON and then immediately to buttonSel. Only
                    // the second value remains.
                    EnabledType = buttonSel;
                    EnabledClass = false;
                    EnabledCalc = buttonOFF;
                    EnabledPart = buttonOFF;
                    EnableSampleSizeUnit = buttonOFF;
                    EnabledBut = buttonOFF;
                    return;
                }
                // The indications come from LoadOrganismIndicationFromAPI on every pick, with no
                // offline fallback. A null list aborts after the popup has closed.
                if (TitleSelect == "Select Indication:")
                {
                    List<Indications> indications = await LoadOrganismIndicationFromAPI();
                    if (indications == null)
                    {
                        return;
                    }
                    ValueSampleSize = "";
                    ValueSubSampleSize = "";
                    ValueGsFrom = "";
                    ValueGsto = "";
                    foreach (var item in indications)
                    {
                        if (item.Name == itemSel)
                        {
                            // IdIndication stores the indication's Code, not its Id. The Eval.
                            // Name branch instead sets IdIndication to 1, 2 or 3.
                            IdIndication = item.Code;
                        }
                    }
                    // Everything below the indication is reset, and the organism selector is
                    // marked as next.
                    NameOrganismo = "Select Organism";
                    NameOrganismoType = "Select Organism Type:";
                    NameType = "Select Rating Type:";
                    NameCalc = "Select CALC Method:";
                    Class = "Select Class:";
                    NamePart = "Select Part Rated";
                    SampleSizeUnit = "Select Sample Size Unit:";
                    NameIndication = itemSel;
                    EnabledCrop = buttonON;
                    EnabledInd = buttonON;
                    EnabledOrg = buttonSel;
                    // Compared in upper case, so "Insecticides" also matches. Insecticides show
                    // the organism type selector; other indications show the VisibleGsAddOrganism
                    // panel instead.
                    if (itemSel.ToUpper() == "INSECTICIDES")
                    {
                        VisibleOrganismType = true;
                        NameOrganismoType = "Select organism type";
                        VisibleGsAddOrganism = false;
                        EnabledOrgType = buttonSel;
                    }
                    else
                    {
                        VisibleOrganismType = false;
                        VisibleGsAddOrganism = true;
                        EnabledOrgType = buttonOFF;
                    }
                    EnabledClass = false;
                    EnabledType = buttonOFF;
                    EnabledCalc = buttonOFF;
                    EnabledPart = buttonOFF;
                    EnableSampleSizeUnit = buttonOFF;
                    EnabledBut = buttonOFF;
                    // As in the crop branch, a new indication closes any add-organism panel from a
                    // predefined evaluation.
                    if (VisibleAddOrganism)
                    {
                        VisibleAddOrganism = false;
                        VisibleOrganismType = false;
                        VisibleGsAddOrganism = false;
                        VisibleAddValueSample = false;

                    }
                    return;
                }

                // Handles the organism type choice, which the insecticide path requires after
                // choosing an organism.
                if (TitleSelect == "Select Organism Type:")
                {
                    List<string> lOrganims = new();
                    List<OrganismTypeValue> lOrganismType = new();
                    var url = Application.Current.Resources["UrlAPI"].ToString();
                    bool kan = await apiService.CheckConnectionAsync(url);

                    if (kan == false)
                    {
                        // Offline, cached predefined organism types are copied into
                        // OrganismTypeValue records. The properties map one to one, for example
                        // CompleteName to Complete_name. For an indication other than the three
                        // known ones, the empty response object is used.
                        ResponsePredefinedOrganismType? responseOrganismType = new();
                        if (NameIndication == "INSECTICIDES")
                        {
                            var evalInsecticides = Preferences.Get("InsecticidesOrganismType", "");
                            responseOrganismType = JsonConvert.DeserializeObject<ResponsePredefinedOrganismType>(evalInsecticides);
                        }
                        else if (NameIndication == "HERBICIDES")
                        {
                            var evalInsecticides = Preferences.Get("HervicidesOrganismType", "");
                            responseOrganismType = JsonConvert.DeserializeObject<ResponsePredefinedOrganismType>(evalInsecticides);
                        }
                        else if (NameIndication == "FUNGICIDES")
                        {
                            var evalInsecticides = Preferences.Get("FungicidesOrganismType", "");
                            responseOrganismType = JsonConvert.DeserializeObject<ResponsePredefinedOrganismType>(evalInsecticides);
                        }
                        // A null result from deserialization leaves lOrganismType empty. The
                        // selection then updates the label but not IdOganismType.
                        if (responseOrganismType != null)
                        {

                            foreach (var item in responseOrganismType.Organisms)
                            {
                                OrganismTypeValue value1 = new()
                                {
                                    Complete_name = item.CompleteName,
                                    Gs_from_code = item.GsFromCode,
                                    Gs_to_code = item.GsToCode,
                                    Id = item.Id,
                                    Name = item.Name,

                                };
                                lOrganismType.Add(value1);
                            }
                        }


                    }
                    else
                    {
                        // Online, LoadOrganismTypeFromAPI supplies the list. A null result stops
                        // the method at the check below.
                        lOrganismType = await LoadOrganismTypeFromAPI();
                    }
                    if (lOrganismType == null)
                    {
                        return;
                    }

                    foreach (var item in lOrganismType)
                    {

                        // Matched on Complete_name alone. The whole record is kept in
                        // OrganismTypeValueSel, along with its growth-stage codes.
                        if (item.Complete_name == itemSel)
                        {
                            IdOganismType = item.Id;
                            OrganismTypeValueSel = item;
                        }
                    }
                    NameOrganismoType = itemSel;
                    // _nameOrgaSel is shared with the Organism branch. It holds the organism code
                    // after an organism pick and this type's name after a type pick, whichever
                    // happened last.
                    _nameOrgaSel = itemSel;

                    // In the add-organism panel, choosing a type completes the required organism
                    // data, so saving is enabled.
                    if (VisibleAddOrganism)
                    {
                        EnabledBut = buttonON;

                    }
                    EnabledOrgType = buttonON;
                    return;

                }

                // The rating type list always comes from the API. A null list stops the method
                // after the popup has closed.
                if (TitleSelect == "Select Rating Type:")
                {
                    List<string> lRatTy = new();

                    // Rows are matched on "Code - Description"; _typeSel keeps the code and
                    // IdRatingType keeps the id.
                    List<RatingTypeValue> ratingTypeValues = await LoadRatingTypesFromAPI();
                    if (ratingTypeValues == null)
                    {
                        return;
                    }
                    foreach (var item in ratingTypeValues)
                    {
                        if (item.Code + " - " + item.Description == itemSel)
                        {
                            _typeSel = item.Code;
                            IdRatingType = item.Id;
                        }
                    }
                    NameCalc = "Select CALC Method:";
                    Class = "Select Class:";
                    NamePart = "Select Part Rated";
                    SampleSizeUnit = "Select Sample Size Unit:";
                    NameType = itemSel;
                    EnabledCrop = buttonON;
                    EnabledInd = buttonON;
                    EnabledType = buttonON;
                    EnabledOrg = buttonON;
                    EnabledOrgType = buttonON;
                    EnabledType = buttonON;
                    EnabledClass = false;
                    // Calc method is marked as next. Part rated and sample size unit stay off
                    // until it is chosen.
                    EnabledCalc = buttonSel;
                    EnabledPart = buttonOFF;
                    EnableSampleSizeUnit = buttonOFF;
                    EnabledBut = buttonOFF;
                    return;
                }
                // This title must match the text used when the calc list was opened exactly,
                // including case.
                if (TitleSelect == "Select Calc method:")
                {
                    List<EvaluationMethodTypes> evaluationMethodTypes = await LoadCalcMethodFromAPI();
                    if (evaluationMethodTypes == null)
                    {
                        return;
                    }
                    foreach (var item in evaluationMethodTypes)
                    {
                        // Matched on "Name - Description". For example, name M1 with description
                        // Mean gives "M1 - Mean". _CalSel keeps only the name.
                        if (item.Name + " - " + item.Description == itemSel)
                        {
                            _CalSel = item.Name;
                            IdEvalMethod = item.Id;
                        }
                    }
                    SampleSizeUnit = "Select Sample Size Unit:";
                    Class = "Select Class:";
                    NameCalc = itemSel;
                    EnabledCrop = buttonON;
                    EnabledInd = buttonON;
                    EnabledType = buttonON;
                    EnabledOrg = buttonON;
                    EnabledOrgType = buttonON;
                    EnabledType = buttonON;
                    EnabledCalc = buttonON;
                    // The class entry opens here, at the same step that marks sample size unit as
                    // next.
                    EnabledClass = true;
                    EnableSampleSizeUnit = buttonSel;
                    EnabledPart = buttonOFF;
                    EnabledBut = buttonOFF;
                    return;
                }
                // Sample size units are read from the photo types list. A null list aborts the
                // selection.
                if (TitleSelect == "Select Sample Size Unit:")
                {
                    List<PhotoTypes> lPhotoTypes = await LoadPhotoTypesFromAPI();

                    if (lPhotoTypes == null)
                    {
                        return;
                    }
                    foreach (var item in lPhotoTypes)
                    {
                        // Matched on "Name - Description"; ssuSelect keeps the name and
                        // IdPhotoTypes keeps the id.
                        if (item.Name + " - " + item.Description == itemSel)
                        {
                            ssuSelect = item.Name;
                            IdPhotoTypes = item.Id;
                        }
                    }
                    SampleSizeUnit = itemSel;
                    EnabledCrop = buttonON;
                    EnabledInd = buttonON;
                    EnabledType = buttonON;
                    EnabledOrg = buttonON;
                    EnabledOrgType = buttonON;
                    EnabledType = buttonON;
                    EnabledClass = true;
                    EnabledCalc = buttonON;
                    // Part rated becomes the last open selector. The save button stays off until
                    // it is chosen.
                    EnabledPart = buttonSel;
                    EnableSampleSizeUnit = buttonON;
                    EnabledBut = buttonOFF;
                    return;
                }
                // The last step of the cascade. Only the part label, its id and the save button
                // change; earlier choices are kept.
                if (TitleSelect == "Select Part Rated:")
                {
                    List<PartRatedCodes> partRatedCodes = await LoadPartRatesCodesFromAPI();
                    if (partRatedCodes == null)
                    {
                        return;
                    }
                    foreach (var item in partRatedCodes)
                    {
                        // Part rated codes are matched on Code alone, not on a combined display
                        // string.
                        if (item.Code == itemSel)
                        {
                            IdPartRateCodes = item.Id;
                        }
                    }
                    NamePart = itemSel;
                    EnabledPart = buttonON;
                    // A completed cascade enables saving here.
                    EnabledBut = buttonON;
                    return;
                }
                // This title includes a double space and a trailing space, so it is a separate
                // case from "Select Indication:" above. It starts the predefined evaluation flow
                // by opening the evaluation name selector instead of the organism one.
                if (TitleSelect == "Select  Indication: ")
                {
                    EvalName = "Select Eval. Name";
                    NameIndication = itemSel;
                    EnabledCrop = buttonON;
                    EnabledInd = buttonON;
                    EnabledBut = buttonOFF;
                    EnabledEvalName = buttonSel;
                    if (VisibleAddOrganism)
                    {
                        VisibleAddOrganism = false;
                        VisibleOrganismType = false;
                        VisibleGsAddOrganism = false;
                        VisibleAddValueSample = false;

                    }
                    return;
                }
                // Applies a predefined evaluation chosen by name. Its data comes only from
                // Preferences, with no API call.
                if (TitleSelect == "Select Eval. Name:")
                {
                    ValueSampleSize = "";
                    ValueSubSampleSize = "";
                    ValueGsFrom = "";
                    ValueGsto = "";
                    if (VisibleAddOrganism)
                    {
                        VisibleAddOrganism = false;
                        VisibleOrganismType = false;
                        VisibleGsAddOrganism = false;
                        VisibleAddValueSample = false;

                    }

                    // IdIndication is reset and then set to 1, 2 or 3 for insecticides, herbicides
                    // or fungicides. Any other indication leaves it at 0 with an empty evaluation
                    // list.
                    IdIndication = 0;
                    List<PredefinedEvaluations> predefinedEvaluationsValues = new();
                    List<PredefinedOrganismType> predefinedOrganismType = new();
                    if (NameIndication == "INSECTICIDES")
                    {
                        var evalInsecticides = Preferences.Get("Insecticides", "");
                        var resEvalInsecticides = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(evalInsecticides);
                        // The result is used without a null check. An unreadable cache throws
                        // here, and the catch below logs it.
                        predefinedEvaluationsValues = resEvalInsecticides.PredefinedEvaluations;
                        var jsonOrganism = Preferences.Get("InsecticidesOrganismType", "");
                        ResponsePredefinedOrganismType? resdeserialize = JsonConvert.DeserializeObject<ResponsePredefinedOrganismType>(jsonOrganism);
                        // Only the insecticide case also loads cached organism types, into
                        // predefinedOrganismType.
                        predefinedOrganismType = resdeserialize.Organisms;
                        IdIndication = 1;
                    }
                    else if (NameIndication == "HERBICIDES")
                    {
                        var evalInsecticides = Preferences.Get("Hervicides", "");
                        var resEvalInsecticides = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(evalInsecticides);
                        predefinedEvaluationsValues = resEvalInsecticides.PredefinedEvaluations;
                        IdIndication = 2;
                    }
                    else if (NameIndication == "FUNGICIDES")
                    {
                        var evalInsecticides = Preferences.Get("Fungicides", "");
                        var resEvalInsecticides = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(evalInsecticides);
                        predefinedEvaluationsValues = resEvalInsecticides.PredefinedEvaluations;
                        IdIndication = 3;
                    }
                    // The evaluation name and the fields above it are shown as chosen before the
                    // combinations are examined.
                    EvalName = itemSel;
                    EnabledCrop = buttonON;
                    EnabledInd = buttonON;
                    EnabledEvalName = buttonON;

                    // Every evaluation whose Name equals itemSel is processed. If names repeat,
                    // the last match sets the final flags.
                    foreach (var item in predefinedEvaluationsValues)
                    {
                        if (item.Name == itemSel)
                        {
                            DescriptionEvalution = item.Description;
                            bool visTrue = false;
                            // visTrue is overwritten on every pass, so after the loop it is true
                            // only when no combination lacks an organism type. The save button is
                            // enabled only then. Any combination without one opens the
                            // add-organism panel.
                            foreach (var item2 in item.Predefined_Combintaions)
                            {
                                if (item2.Organism_type == null)
                                {
                                    VisibleAddOrganism = true;
                                    NameOrganismo = "Select Organism:";
                                    NameOrganismoType = "Select Organism Type:";
                                    EnabledOrg = buttonSel;
                                    SearchVisible = true;
                                    if (NameIndication == "INSECTICIDES")
                                    {
                                        VisibleOrganismType = true;
                                        EnabledOrgType = buttonSel;
                                        visTrue = false;
                                    }
                                    else
                                    {
                                        VisibleGsAddOrganism = true;
                                        visTrue = false;
                                    }
                                }
                                else
                                {
                                    // This also runs for combinations that have an organism type.
                                    // It can clear VisibleGsAddOrganism set by an earlier
                                    // combination without one.
                                    VisibleGsAddOrganism = false;
                                }
                                // The sample value panel is hidden for every combination.
                                VisibleAddValueSample = false;
                                if (item2.Organism_type != null)
                                {
                                    // Example: combinations [null type, typed]. The first opens
                                    // the add-organism panel and sets visTrue false. The second
                                    // sets visTrue to !VisibleAddOrganism, which is false, so
                                    // saving stays off.
                                    visTrue = !VisibleAddOrganism;
                                }
                                else
                                {
                                    visTrue = false;
                                }
                            }
                            // EnabledBut is set only inside a matching evaluation. If no
                            // evaluation has this name, the save button keeps its previous state.
                            if (visTrue)
                            {
                                EnabledBut = buttonON;
                            }
                            else
                            {
                                EnabledBut = buttonOFF;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // All failures, including network and JSON errors, end here. They are written to
                // the console and reported through Crashes.TrackError, and the method then returns
                // normally. Some bound properties may already have changed before the failing
                // step.
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Clears the edit-combination and upload-delete popup flags before closing the top popup,
        /// so later code sees neither popup as active.
        /// </summary>
        public async Task GoButCancelCommand()
        {
            try
            {
                isPopupEditCombination = false;
                isPopopUploadDelete = false;
                await TryPopAsyncMopupService();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Only closes the top popup. The add-organism fields and flags keep whatever
        /// GoPutNewSelect last set.
        /// </summary>
        public async Task CancelPopupAddOrganism()
        {
            try
            {

                await TryPopAsyncMopupService();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        #endregion
    }

}
