/*
 * A partial view model for editing an assessment that exposes bindable state to the page. Most
 * properties raise PropertyChanged through the single event declared at the end, although many
 * public fields sit beside them and notify nothing. Typing into Search filters AllListElment into
 * ListElements under m_Locker, and SearchCommand runs a similar filter on the main thread. Command
 * properties hand off to async methods or resolve the settings page from ServiceHelper.
 * SetEditCombinationViewData stores the page's view and grid for later use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Rest;
using MiroLix.Models;
using MiroLix.Models.EditCombinations;
using MiroLix.Models.EditCombinations.Filter;
using MiroLix.ViewModels.Settings;
using MiroLix.Views.EditCombinations;
using MiroLix.Views.Settings;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;


namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel : INotifyPropertyChanged

    {
        /// <summary>
        /// Hex color strings for the button states. As public const values they are copied into any
        /// code that reads them when that code is compiled.
        /// </summary>
        public const string buttonON = "#65AC1E";
        public const string buttonOFF = "#F2F2F2";
        public const string buttonSel = "#6E6E6E";
        private readonly Interfaces.ICustomPlatformService _platformService;
        private View _pageView;

        private List<EditCombination> _dataCombination;

        private ApiService apiService;
        public DataService dataService;
        private EditAssessmentClass dateAssessment;

        /// <summary>
        /// These public fields, and the ones that follow, raise no PropertyChanged, so a binding to
        /// one of them does not refresh when its value changes.
        /// </summary>
        public OrganismTypeValue OrganismTypeValueSel { get; set; }
        public bool isPopopUploadDelete;
        public bool isPopupInfo;
        public bool isPopupEditCombination;
        public bool isPopupFiltersEditCombination;
        public bool isPopupAddOrganism;
        public bool isPopupChangeGS;
        public bool isPopupPrefEva;
        public bool boolCancelUpload;
        private bool _mensajeCompletedPlots;

        /// <summary>
        /// Selected ids held as plain private fields; changing one notifies nothing by itself.
        /// </summary>
        private long IdCrop;
        private long IdIndication;
        private long IdOrganismoCode;
        private long IdOganismType;
        private long IdRatingType;
        private long IdPhotoTypes;
        private long IdPartRateCodes;
        private long IdEvalMethod;
        private long IdChangeCrop;
        private long IdChangeOrganims;
        public string typeUploadIV;
        public long idTrialIV;
        public long idAssessmentIV;
        public bool IsSamplesUpload;
        public bool BoolUploadSample;
        public bool BoolUploadGeneral;
        public bool ChangeCombination;
        public bool PendingUpladComb;
        private bool gettingPrevValues;
        public int IndListAss;
        public string typeUploadGB;
        public long idTrialUploadGB;

        /// <summary>
        /// The backing field is public, so writing it directly skips the notification that the
        /// EditCombinationsData setter raises.
        /// </summary>
        public EditCombinationsDataModel? _editCombinationsData;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same instance is
        /// assigned again.
        /// </summary>
        public EditCombinationsDataModel? EditCombinationsData
        {
            get => _editCombinationsData;
            set
            {
                _editCombinationsData = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EditCombinationsData)));
            }
        }




        private bool _isEnabledAssessmentAnalisys;
        /// <summary>
        /// Unlike EditCombinationsData, this setter notifies only when the value really changes.
        /// </summary>
        public bool IsEnabledAssessmentAnalisys
        {
            get { return _isEnabledAssessmentAnalisys; }
            set { if (_isEnabledAssessmentAnalisys != value) { _isEnabledAssessmentAnalisys = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabledAssessmentAnalisys))); } }
        }

        /// <summary>
        /// Setting this also recolours the carousel: true sets ColorCarrusel to "#fff" and false
        /// sets it to "#d6d6d6". ColorCarrusel has its own notifying setter, so a change from false
        /// to true raises ColorCarrusel first and then IsSampleImages. Assigning the current value
        /// raises neither.
        /// </summary>
        public bool IsSampleImages
        {
            get { return isSampleImages; }
            set { if (isSampleImages != value) { isSampleImages = value; if (isSampleImages) { ColorCarrusel = "#fff"; } else { ColorCarrusel = "#d6d6d6"; } PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSampleImages))); } }
        }

        public string ColorCarrusel
        {
            get { return _colorCarrusel; }
            set { if (_colorCarrusel != value) { _colorCarrusel = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ColorCarrusel))); } }
        }

        private bool isGeneralImage;
        public bool IsGeneralImage
        {
            get { return isGeneralImage; }
            set { if (isGeneralImage != value) { isGeneralImage = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsGeneralImage))); } }
        }

        private bool isVisibleCarrusel;
        public bool IsVisibleCarrusel
        {
            get { return isVisibleCarrusel; }
            set { if (isVisibleCarrusel != value) { isVisibleCarrusel = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleCarrusel))); } }
        }

        /// <summary>
        /// Public backing field; assigning isWaiting directly bypasses the change event that
        /// IsWaiting raises.
        /// </summary>
        public bool isWaiting;
        public bool IsWaiting
        {
            get { return isWaiting; }
            set { if (isWaiting != value) { isWaiting = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWaiting))); } }
        }

        public EditAssessmentClass DateAssessment
        {
            get { return dateAssessment; }
            set { if (dateAssessment != value) { dateAssessment = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DateAssessment))); } }
        }

        /// <summary>
        /// The event fires even when the same list reference is assigned. Reassigning a list after
        /// changing its contents therefore makes bindings read it again.
        /// </summary>
        public List<EditCombination> DataCombination
        {
            get { return _dataCombination; }
            set
            {
                if (_dataCombination != value)
                {
                    _dataCombination = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DataCombination)));
            }
        }
        /// <summary>
        /// Like the other setters in this group, it always notifies, whether or not ssuPR changed.
        /// </summary>
        public string SuuPR
        {
            get { return ssuPR; }
            set
            {
                if (ssuPR != value)
                {
                    ssuPR = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SuuPR)));
            }
        }

        public long NumPlotCom
        {
            get { return numPlotCom; }
            set
            {
                if (numPlotCom != value)
                {
                    numPlotCom = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumPlotCom)));
            }
        }
        public long TreatmentCom
        {
            get { return treatmentCom; }
            set
            {
                if (treatmentCom != value)
                {
                    treatmentCom = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TreatmentCom)));
            }
        }
        public long NumSampCom
        {
            get { return numSampCom; }
            set
            {
                if (numSampCom != value)
                {
                    numSampCom = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumSampCom)));
            }
        }

        /// <summary>
        /// Plain private state with no change notification. numMaxSample and partRatesId are public
        /// fields, so other code can also write them.
        /// </summary>
        private long plotId;
        private long maxBlock;
        private long maxColumnNumber;
        private long treatmentCom;
        public long numMaxSample;
        public long partRatesId;

        public bool isImage;
        /// <summary>
        /// Assigning the current value still raises PropertyChanged for IsImage.
        /// </summary>
        public bool IsImage
        {
            get { return isImage; }
            set
            {
                if (isImage != value)
                {
                    isImage = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsImage)));
            }
        }

        public bool isUpload;
        /// <summary>
        /// Every assignment sets IsMove to the inverse value, so IsUpload = true leaves IsMove
        /// false. Each set raises IsMove's event first and then IsUpload's, even when nothing
        /// changed.
        /// </summary>
        public bool IsUpload
        {
            get { return isUpload; }
            set
            {
                if (isUpload != value)
                {
                    isUpload = value;
                }
                IsMove = !isUpload;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUpload)));
            }
        }

        private bool isMove;
        /// <summary>
        /// Writable on its own, but the next IsUpload assignment overwrites it with !isUpload.
        /// </summary>
        public bool IsMove
        {
            get { return isMove; }
            set
            {
                if (isMove != value)
                {
                    isMove = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMove)));
            }
        }

        public string _titleChangeGs;
        /// <summary>
        /// The title and subtitle properties below also raise PropertyChanged on every set, whether
        /// or not the text differs.
        /// </summary>
        public string TitleChangeGs
        {
            get { return _titleChangeGs; }
            set
            {
                if (_titleChangeGs != value)
                {
                    _titleChangeGs = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleChangeGs)));
            }
        }
        public string _subTitleChangeGs;
        public string SubTitleChangeGs
        {
            get { return _subTitleChangeGs; }
            set
            {
                if (_subTitleChangeGs != value)
                {
                    _subTitleChangeGs = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SubTitleChangeGs)));
            }
        }

        public string _entryGSFrom;
        /// <summary>
        /// The GS range entries are held as strings. Nothing here parses or compares From against
        /// To.
        /// </summary>
        public string EntryGSFrom
        {
            get { return _entryGSFrom; }
            set
            {
                if (_entryGSFrom != value)
                {
                    _entryGSFrom = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EntryGSFrom)));
            }
        }
        public string _entryGSTo;
        public string EntryGSTo
        {
            get { return _entryGSTo; }
            set
            {
                if (_entryGSTo != value)
                {
                    _entryGSTo = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EntryGSTo)));
            }
        }
        public bool isAuto;


        /// <summary>
        /// Each of these expression-bodied properties builds a new Command on every read, so each
        /// binding read gets a separate instance. The async lambdas are taken as Action, so Execute
        /// returns as soon as the awaited method first yields.
        /// </summary>
        public ICommand ChangeSizeCarCommand => new Command(async () => { await GoChangeSizeCar(); });

        public ICommand SelectChangePlot => new Command(async () => { await GoChangePlot(); });

        public ICommand SelectMovePlot => new Command(async () => { await GoMovePlot(); });

        public ICommand ButCommandCancelEditComb => new Command(async () => { await GoButCancelCommand(); });





        private string _search;
        /// <summary>
        /// Only a new value has any effect. It is stored, filtered at once through ApplySearch on
        /// the calling thread, and then announced.
        /// </summary>
        public string? Search
        {
            get
            {
                return _search;
            }

            set
            {
                if (_search != value)
                {
                    _search = value;
                    ApplySearch(_search);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Search)));
                }
            }
        }

        public ICommand PerformSearch => new Command<string>((query) =>
        {
        });

        /// <summary>
        /// Filters under m_Locker, so concurrent calls cannot interleave their writes to
        /// ListElements. Both sides are upper-cased to make the substring match case-insensitive.
        /// Exceptions are logged through Crashes.TrackError and swallowed, leaving ListElements
        /// unchanged.
        /// </summary>
        public void ApplySearch(string text)
        {
            lock (m_Locker)
            {
                try
                {

                // A null or empty source resets ListElements to a new empty list. SearchCommand
                // differs here: it leaves ListElements untouched in that case.
                if (AllListElment != null && AllListElment.Count > 0)
                    {
                        var _tempList = new List<string>();
                        // With source ["Abc", null, "xyz"], the text "ab" becomes "AB" and yields
                        // ["Abc"]. Null or empty text yields a copy of all three entries, the null
                        // included.
                        if (!string.IsNullOrEmpty(text))
                        {
                            string textSearch = text.ToUpper();


                            // Null entries are skipped before ToUpper, which would otherwise throw
                            // on them.
                            var _filterList = AllListElment.Where(e => e != null && e.ToUpper().Contains(textSearch)).ToList();

                            ListElements = _filterList.ToList();
                        }
                        else
                            {
                                ListElements = AllListElment.ToList();
                            }
                    }
                    else
                    {
                        ListElements = new List<string>();
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }


        /// <summary>
        /// Cached with ??=, so every read returns the same instance. The filtering is posted with
        /// BeginInvokeOnMainThread and runs later, so the try/catch covers only the posting call
        /// and not the filter itself.
        /// </summary>
        public ICommand SearchCommand => _searchCommand ??= new Command<string>((text) =>
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // No lock is taken here, unlike ApplySearch. With a null or empty source,
                    // ListElements keeps its previous contents.
                    if (AllListElment != null && AllListElment.Count > 0)
                    {
                        List<string> _tempList = new List<string>();
                        foreach (var elem in AllListElment)
                        {
                            // Null text keeps every element, nulls included. Empty text behaves
                            // differently: every non-null string contains "", so with ["a", null]
                            // it yields ["a"], while null text yields ["a", null].
                            if (text != null)
                            {

                                if (elem != null && elem.ToUpper().Contains(text.ToUpper()))
                                {
                                    _tempList.Add(elem);
                                }
                            }
                            else { _tempList.Add(elem); }
                        }

                        ListElements = _tempList;
                    }
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        });

        /// <summary>
        /// The command is created once and reused. Its handler runs synchronously on the thread
        /// that executes it.
        /// </summary>
        public System.Windows.Input.ICommand SettingsCommand => _settingsCommand ??= new Command(() => SettingsCommandExecute());
        private Command _settingsCommand;


        private void SettingsCommandExecute()
        {
            try
            {
                // Both the page and its view model are resolved from ServiceHelper. If either one
                // comes back null, nothing is shown and no error is logged.
                var settingsPage = Helpers.ServiceHelper.GetService<AppSettingsView>();
                var settingsViewModel = Helpers.ServiceHelper.GetService<AppSettingsViewModel>();
                if (settingsPage != null && settingsViewModel != null)
                {
                    // Init runs before the view model becomes the page's BindingContext, so the
                    // first binding pass sees initialised state.
                    settingsViewModel.Init();
                    settingsPage.BindingContext = settingsViewModel;
                    // PushAsync is not awaited. The method returns before navigation finishes, and
                    // the catch sees only exceptions thrown before the task is returned.
                    App.Current.MainPage.Navigation.PushAsync(settingsPage);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Stores the page view and its combination grid. Calling it again replaces both
        /// references, and until then this view model keeps the view reachable.
        /// </summary>
        public void SetEditCombinationViewData(EditCombinationView editCombinationView, Grid gridDataCombination)
        {
            _gridDataCombination = gridDataCombination;
            _editCombinationView = editCombinationView;
        }

        private Grid _gridDataCombination;
        private EditCombinationView _editCombinationView;
        /// <summary>
        /// Public fields that callers can assign without any change notification.
        /// </summary>
        public Assesment assesment;
        public List<Sample> _samples;
        public Trial trial;
        private string _penUpload;
        private string _iconUpload;
        private string _iconCombination;
        private string _iconCamara;
        private string _iconAddOrgPre;
        private string _txtTitle;
        private bool _isRunning;
        private bool _indicatorMessageEdit;
        private bool _isEnabled;
        private string _textUpdateGeneral;
        private string _titleUpload;
        private bool _isVisibleMenssage1;
        private bool _isVisibleMenssage2;
        private bool _isVisibleMenssage3;
        private bool _isOkEdit;
        private double _imageCarouselHeight;
        private double _imageCarouselWidth;
        private bool _repeatMessage;
        private long _idTrial;
        private long _idAssessment;

        /// <summary>
        /// These readonly service references can be set only in an initializer or a constructor.
        /// </summary>
        private readonly IPreferencesService _preferencesService;
        private readonly IRestClientService _restClientService;
        private readonly Interfaces.Speech.ISpeechPlatformService _speechPlatformService;
        private readonly ITrialPositionService _trialPositionService;
        private readonly IAppSettingsService _appSettingsService;
        /// <summary>
        /// Public list and current trial id with no notification; any caller can replace them.
        /// </summary>
        public List<Assesment> AllListAssessment;
        public long ActualTrialId;
        private string _evNumberPopup;
        private string _codePopup;
        private string _nameType;
        private string _class;
        private string _enabledType;
        private bool _enabledClass;
        private int _valueClass;
        private string _enabledOrgType;
        private string _enabledEvalName;
        private string _enabledOrgPred;
        private string _nameOrganismoPred;
        private string _CalSel;
        private string _nameCalc;
        private string _enabledCalc;
        private string _enabledBut;
        private string _enabledInd;
        private string _namePart;
        private string _enabledPart;
        private string _sampleSizeUnit;
        private string _EnableSampleSizeUnit;
        private string _descriptionEvalution;
        private string _nameIndication;
        private string _nameCrop;
        private string _nameOrgaSel;
        private string _typeSel;
        private string _nameOrganismo;
        private string _evalName;
        private string _nameOrganismoType;
        private string _enabledCrop;
        private string _enabledOrg;

        private bool _visibleAddOrganism;
        private bool _visibleKey;
        private bool _visibleButtons;
        private bool _visibleGsAddOrganism;
        private bool _isVisibleVariety;
        private string _Variety;
        private bool _visibleAddValueSample;
        private bool _visibleOrganismType;
        private string _treatCarrusel;
        private string _PRCarrusel;
        private string _stNumImageGen;
        private string _plotCarrusel;
        private string _imageUpload;
        private string _imageFullScreen;
        private string _rowCarrusel;
        private string _rowSpanCarrusel;
        private int _sizePhoto;
        private int _sizeData;
        private string ssuSelect;
        private string _valueSampleSize;
        private string _valueSubSampleSize;
        private string _valueGsFrom;
        private string _valueGsto;
        private string _sampleCarrusel;
        private string _filterCombination;
        private int _myPosition;
        /// <summary>
        /// Public backing list for carousel data; writing it directly notifies nothing.
        /// </summary>
        public List<CarouselData> _myDataSource;

        /// <summary>
        /// Command backing fields. The typed ones take a FilterCombinationOrderCombinationModel as
        /// their parameter.
        /// </summary>
        private Command _showFiltersEditCombinationCommand;

        private Command _editCombinationFilterCancelCommand;

        private Command _editCombinationFilterNextStepCommand;

        private Command _editCombinationBackStepCommand;

        private Command<FilterCombinationOrderCombinationModel> _editCombinationOrderUpCommand;

        private Command<FilterCombinationOrderCombinationModel> _editCombinationOrderDownCommand;

        private Command<FilterCombinationOrderCombinationModel> _editCombinationItemDraggedCommand;

        private Command<FilterCombinationOrderCombinationModel> _editCombinationItemDraggedOverCommand;

        private Command<FilterCombinationOrderCombinationModel> _editCombinationItemDragLeaveCommand;

        private Command<FilterCombinationOrderCombinationModel> _editCombinationItemDroppedCommand;

        private Command _showPlotCommentCommand;

        List<string> _listElements;

        string _titleSelect;

        bool _searchVisible;
        /// <summary>
        /// Backing field that SearchCommand fills through ??= on its first read.
        /// </summary>
        private ICommand _searchCommand;

        /// <summary>
        /// Every setter raises this with ?.Invoke, so assigning properties while no view is
        /// subscribed does not throw.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public bool isUploadAnalysis;

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
