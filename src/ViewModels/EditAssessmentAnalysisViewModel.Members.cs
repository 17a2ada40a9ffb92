using Plugin.Media;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows.Input;
using MiroLix.Common.Interfaces;
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Rest;
using MiroLix.Models;
using MiroLix.Views;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Services;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Application = Microsoft.Maui.Controls.Application;
using Grid = Microsoft.Maui.Controls.Grid;
using Math = System.Math;
using Color = Microsoft.Maui.Graphics.Color;
using SpecialG = Microsoft.Maui.Graphics;
using HorizontalAlignment = Microsoft.Maui.Graphics.HorizontalAlignment;
using Command = Microsoft.Maui.Controls.Command;

namespace MiroLix.ViewModels
{
    public class EditAssessmentAnalysisViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The colour string an Enabled* property holds while its picker is disabled. Each picker
        /// command returns at once when its property equals this value.
        /// </summary>
        private const string buttonOFF = "#F2F2F2";

        public event PropertyChangedEventHandler? PropertyChanged;

        public bool isSampleImages = true;

        public bool IsSampleImages
        {
            get
            {
                return isSampleImages;
            }
            set
            {
                if (isSampleImages != value)
                {
                    isSampleImages = value;
                    // The carousel background follows the mode: white for sample images, grey
                    // otherwise.
                    if (isSampleImages)
                    {
                        ColorCarrusel = "#fff";
                    }
                    else
                    {
                        ColorCarrusel = "#d6d6d6";
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSampleImages)));
                }
            }
        }
        private bool _isVisibleMenssage1 = false;
        public bool IsVisibleMenssage1
        {
            get
            {
                return _isVisibleMenssage1;
            }
            set
            {
                if (_isVisibleMenssage1 != value)
                {
                    _isVisibleMenssage1 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleMenssage1)));
                }
            }
        }

        private bool _isVisibleMenssage2 = false;
        public bool IsVisibleMenssage2
        {
            get
            {
                return _isVisibleMenssage2;
            }
            set
            {
                if (_isVisibleMenssage2 != value)
                {
                    _isVisibleMenssage2 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleMenssage2)));
                }
            }
        }

        private bool _isVisibleMenssage3 = false;
        public bool IsVisibleMenssage3
        {
            get
            {
                return _isVisibleMenssage3;
            }
            set
            {
                if (_isVisibleMenssage3 != value)
                {
                    _isVisibleMenssage3 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleMenssage3)));
                }
            }
        }

        private string _penUpload;
        public string PenUpload
        {
            get
            {
                return _penUpload;
            }
            set
            {
                if (_penUpload != value)
                {
                    _penUpload = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PenUpload)));
                }
            }
        }

        private string _titleUpload;
        public string TitleUpload
        {
            get
            {
                return _titleUpload;
            }
            set
            {
                if (_titleUpload != value)
                {
                    _titleUpload = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleUpload)));
                }
            }
        }

        private string _colorCarrusel = "#fff";
        public string ColorCarrusel
        {
            get
            {
                return _colorCarrusel;
            }
            set
            {
                if (_colorCarrusel != value)
                {
                    _colorCarrusel = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ColorCarrusel)));
                }
            }
        }

        private decimal _valueMax = 0;

        public decimal ValueMax
        {
            get
            {
                return _valueMax;
            }
            set
            {
                if (_valueMax != value)
                {
                    _valueMax = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueMax)));
                }
            }
        }

        private string _titleGraf;
        public string TitleGraf
        {
            get
            {
                return _titleGraf;
            }
            set
            {
                if (_titleGraf != value)
                {
                    _titleGraf = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleGraf)));
                }
            }
        }
        private string _titleGraf2;
        public string TitleGraf2
        {
            get
            {
                return _titleGraf2;
            }
            set
            {
                if (_titleGraf2 != value)
                {
                    _titleGraf2 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleGraf2)));
                }
            }
        }


        private decimal _valueMin = 0;
        public decimal ValueMin
        {
            get
            {
                return _valueMin;
            }
            set
            {
                if (_valueMin != value)
                {
                    _valueMin = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueMin)));
                }
            }
        }



        private bool _isVisibleGraf;
        public bool IsVisibleGraf
        {
            get
            {
                return _isVisibleGraf;
            }
            set
            {
                if (_isVisibleGraf != value)
                {
                    _isVisibleGraf = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleGraf)));
                }
            }
        }

        private bool _isVisibleBox;
        public bool IsVisibleBox
        {
            get
            {
                return _isVisibleBox;
            }
            set
            {
                if (_isVisibleBox != value)
                {
                    _isVisibleBox = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleBox)));
                }
            }
        }

        private PlotModel _plotModel;

        public PlotModel PlotModelGraph
        {
            get { return _plotModel; }
            set
            {
                if (_plotModel != value)
                {
                    _plotModel = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PlotModelGraph)));
                }
            }
        }

        public bool isVisibleDateNote = true;
        public bool IsVisibleDateNote
        {
            get
            {
                return isVisibleDateNote;

            }
            set
            {
                isVisibleDateNote = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleDateNote)));
            }
        }

        public bool isWaiting;
        public bool IsWaiting
        {
            get { return isWaiting; }
            set
            {
                if (isWaiting != value)
                {
                    isWaiting = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWaiting)));
                    // The date note is hidden while loading and shown again when loading ends.
                    IsVisibleDateNote = !isWaiting;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleDateNote)));
                }
            }
        }

        public string _iconSumAve;
        public string IconSumAve
        {
            get
            {
                return _iconSumAve;
            }
            set
            {
                if (_iconSumAve != value)
                {
                    _iconSumAve = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconSumAve)));
                }
            }
        }

        public string _iconBoxGrap;
        public string IconBoxGrap
        {
            get
            {
                return _iconBoxGrap;
            }
            set
            {
                if (_iconBoxGrap != value)
                {
                    _iconBoxGrap = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconBoxGrap)));
                }
            }
        }

        public ICommand comSumAve { get; set; }
        public ICommand iconBoxPlot { get; set; }

        public List<Assesment> ListAssessment = new List<Assesment>();

        /// <summary>
        /// Passed into, and replaced by, every InserOrReplaceOnlyCombination call in GetSamplesSer.
        /// A null result from that call ends the import.
        /// </summary>
        private string OptionSelUser = "";

        private EditAssessmentAnalysisClass dateAssessment;
        public EditAssessmentAnalysisClass DateAssessment
        {
            get { 
                return dateAssessment; 
            }
            set
            {
                if (dateAssessment != value)
                {
                    dateAssessment = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DateAssessment)));
                }
            }
        }
        private List<EditCombination> dataCombination;

        public List<EditCombination> DataCombination
        {
            get { 
                return dataCombination; 
            }
            // PropertyChanged is raised even when the list is unchanged, so reassigning it forces
            // a refresh.
            set
            {
                if (dataCombination != value)
                {
                    dataCombination = value;
                }
                
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DataCombination)));
            }
        }

        private ApiService apiService;
        public DataService dataService;
        private readonly CameraService cameraService;
        private readonly IRestClientService _restClientService;
        private readonly IAppSettingsService _appSettingsService;

        string ssuPR = "";
        public string SuuPR
        {
            get
            {
                return ssuPR;
            }
            set
            {
                if(ssuPR != value)
                {
                    ssuPR = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SuuPR)));
            }
        }

        public bool isPopupInfo;

        public bool isPopupEditCombination;

        public bool isPopupAddOrganism;

        public bool isPopupChangeGS;

        private long plotId;

        long numPlotCom = 1;
        public long NumPlotCom
        {
            get
            {
                return numPlotCom;
            }
            set
            {
                if (numPlotCom != value)
                {
                    numPlotCom = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumPlotCom)));
            }
        }

        long treatmentCom=0;

        public long TreatmentCom
        {
            get
            {
                return treatmentCom;
            }
            set
            {
                if (treatmentCom != value)
                {
                    treatmentCom = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TreatmentCom)));
            }
        }

        long numSampCom = 1;

        public long NumSampCom
        {
            get
            {
                return numSampCom;
            }
            set
            {
                if (numSampCom != value)
                {
                    numSampCom = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumSampCom)));
            }
        }
        private long IdCrop;
        private long IdIndication;
        private long IdOrganismoCode;
        private long IdRatingType;
        private long IdPhotoTypes;

        public long idTrialIV;
        public long idAssessmentIV;

        public long numMaxSample;

        public long partRatesId;

        public bool isImage=false;
        public bool IsImage
        {
            get
            {
                return isImage;
            }
            set
            {
                if (isImage != value)
                {
                    isImage = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsImage)));
            }
        }

        public string _titleChangeGs;
        public string TitleChangeGs
        {
            get
            {
                return _titleChangeGs;
            }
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
            get
            {
                return _subTitleChangeGs;
            }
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
        public string EntryGSFrom
        {
            get
            {
                return _entryGSFrom;
            }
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
            get
            {
                return _entryGSTo;
            }
            set
            {
                if (_entryGSTo != value)
                {
                    _entryGSTo = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EntryGSTo)));
            }
        }

        public ICommand ChangeSizeCarCommand
        {
            get
            {
                return new Command(GoChangeSizeCar);
            }
        }

        // The page's commands, through the code that already does that work: the assessment page's
        // samples details (per plot and part rated), the trial's assessment copy, and the
        // tapped row's combination drawn in the grid and box plot.
        public ICommand SamplesPLotsOpenPageCommand => MainViewModel.GetInstance().EditAssessment?.commSamplesDetails;
        public ICommand GroupsSamplesSelectedCommand => SamplesPLotsOpenPageCommand;
        public ICommand DuplicateAssessmentCommand => new Command(async () => await MainViewModel.GetInstance().TrialAssessments.CopyAssessment(Assesment.Id, Assesment.EvNumber, Assesment.EvDate, Assesment.CopyId));
        public ICommand ChangeMenuIconCommand => new Command<DataGropAnalysis>(row => row.SelectCode.Execute(null));

        public bool isAuto = false;

        public ICommand ButCommandNoUpload
        {
            get
            {
                return new Command(async () => await CommandNoUpload());
            }
        }

        public ICommand ButCommandYesUpload
        {
            get
            {
                return new Command(async () => await CommandYesUpload());
            }
        }

        /// <summary>
        /// Clears IsYesEdit while uploading; UploadAll sets it back. When GoUploadAss opened the
        /// popup (getSamplesNews is set), the data is reloaded from the server and the screen
        /// rebuilt.
        /// </summary>
        public async Task CommandYesUpload()
        {
            IsYesEdit = false;
            await UploadAll();
            await TryPopAsyncMopupService();
            if (getSamplesNews)
            {
                string userN = Preferences.Get("UserName", "");
                bool isAssessUser = assesment.User == userN;
                long idTrialGet = 0;
                idTrialGet = trial.Id;
                if (idTrialGet == 0)
                {
                    idTrialGet = this.Assesment.TrialId;
                }
                await GetSamplesSer(this.Assesment.Id, idTrialGet, this.Assesment.Use, this.Assesment.EvDate);
                await AddDataOrganims(false, isAssessUser, Assesment.EvNumber, 0, 0, 0);
            }
        }

        /// <summary>
        /// Same reload as CommandYesUpload, but without uploading.
        /// </summary>
        public async Task CommandNoUpload()
        {
            await TryPopAsyncMopupService();
            if (getSamplesNews)
            {
                string userN = Preferences.Get("UserName", "");
                bool isAssessUser = assesment.User == userN;
                long idTrialGet = 0;
                idTrialGet = trial.Id;
                if (idTrialGet == 0)
                {
                    idTrialGet = this.Assesment.TrialId;
                }
                await GetSamplesSer(this.Assesment.Id, idTrialGet, this.Assesment.Use, this.Assesment.EvDate);
                await AddDataOrganims(false, isAssessUser, Assesment.EvNumber, 0, 0, 0);
            }
        }

        string _search;
        public string Search
        {
            get { 
                return _search; 

            }
            set
            {
                if (_search != value)
                {
                    _search = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Search)));

                    // Only null restores the full list here; text filtering goes through
                    // SearchCommand.
                    if (value == null)
                    {
                        List<string> elements = new List<string>();
                        foreach (string a in AllListElment)
                        {
                            elements.Add(a);
                        }
                        ListElements = elements;

                    }
                }
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                // Case-insensitive substring filter over AllListElment; null text shows
                // everything. The command is created once and then cached.
                return _searchCommand ?? (_searchCommand = new Command<string>((text) =>
                {
                    List<string> elements = new List<string>();
                    foreach (string a in AllListElment)
                    {
                        if (text != null)
                        {
                            if (a.ToUpper().Contains(text.ToUpper()))
                            {
                                elements.Add(a);
                            }
                        }
                        else
                        {
                            elements.Add(a);
                        }
                    }
                    ListElements = elements;
                }));
            }
        }
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        public async Task GoButCancelCommand()
        {
            await TryPopAsyncMopupService();
        }

        private ICommand _searchCommand;

        /*********************POPUP ORGANISM**************************************/

        public async Task CancelPopupAddOrganism() {
            try {

                await TryPopAsyncMopupService();

            } catch (Exception exp) {
                System.Console.WriteLine(exp.ToString());
                System.Console.Write(exp.StackTrace);
                Crashes.TrackError(exp);
            }
        }

        private Assesment assesment;
        public Assesment Assesment
        {
            get { return assesment; }
            set
            {
                if (assesment != value)
                {
                    assesment = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Assesment)));
            }
        }
        List<Sample> _samples;

        public Trial trial;

        private string _txtChangeSamGen = "Change to General images/videos";
        public string TxtChangeSamGen
        {
            get
            {
                return _txtChangeSamGen;
            }
            set
            {
                if (_txtChangeSamGen != value)
                {
                    _txtChangeSamGen = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TxtChangeSamGen)));
                }
            }
        }

        string _txtTitle;
        public string TxtTitle
        {
            get
            {
                return _txtTitle;
            }
            set
            {
                if (_txtTitle != value)
                {
                    _txtTitle = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TxtTitle)));
                }
            }
        }

        bool _isRunning;
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                if (_isRunning != value)
                {
                    _isRunning = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRunning)));
                }
            }
        }

        bool _indicatorMessageEdit;
        public bool IndicatorMessageEdit
        {
            get
            {
                return _indicatorMessageEdit;
            }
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
        /// Besides its enable role, this is the busy flag UploadAll checks on entry.
        /// </summary>
        bool _isEnabled;
        public bool IsEnable
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnable)));
                }
            }
        }

        bool _isYesEdit = true;
        public bool IsYesEdit
        {
            get
            {
                return _isYesEdit;
            }
            set
            {
                if (_isYesEdit != value)
                {
                    _isYesEdit = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsYesEdit)));
                }
            }
        }
        bool _isOkEdit;
        public bool IsOkEdit
        {
            get
            {
                return _isOkEdit;
            }
            set
            {
                if (_isOkEdit != value)
                {
                    _isOkEdit = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOkEdit)));
                }
            }
        }

        bool _visibleChecImg = true;
        public bool VisibleChecImg
        {
            get
            {
                return _visibleChecImg;
            }
            set
            {
                if (_visibleChecImg != value)
                {
                    _visibleChecImg = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleChecImg)));
                }
            }
        }

        bool _repeatMessage;
        public bool RepeatMessage
        {
            get
            {
                return _repeatMessage;
            }
            set
            {
                if (_repeatMessage != value)
                {
                    _repeatMessage = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RepeatMessage)));
                }
            }
        }

        long _idTrial;
        public long IdTrial
        {
            get
            {
                return _idTrial;
            }
            set
            {
                if (_idTrial != value)
                {
                    _idTrial = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IdTrial)));
                }
            }
        }

        long _idAssessment;
        public long IdAssessment
        {
            get
            {
                return _idAssessment;
            }
            set
            {
                if (_idAssessment != value)
                {
                    _idAssessment = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IdAssessment)));
                }
            }
        }

        public long ActualTrialId;

        public List<Assesment> AllListAssessment;


        /*********************POPUP ORGANISM**************************************/

        string _evNumberPopup;
        public string EvNumberPopup
        {
            get
            {
                return _evNumberPopup;
            }
            set
            {
                if (_evNumberPopup != value)
                {
                    _evNumberPopup = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EvNumberPopup)));
                }
            }
        }

        string _codePopup;
        public string CodePopup
        {
            get
            {
                return _codePopup;
            }
            set
            {
                if (_codePopup != value)
                {
                    _codePopup = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CodePopup)));
                }
            }
        }

        string _nameType;
        public string NameType
        {
            get
            {
                return _nameType;
            }
            set
            {
                if (_nameType != value)
                {
                    _nameType = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameType)));
            }
        }

        string _enabledType;
        public string EnabledType
        {
            get
            {
                return _enabledType;
            }
            set
            {
                if (_enabledType != value)
                {
                    _enabledType = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledType)));
            }
        }
        string _enabledOrgType;
        public string EnabledOrgType
        {
            get
            {
                return _enabledOrgType;
            }
            set
            {
                if (_enabledOrgType != value)
                {
                    _enabledOrgType = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledOrgType)));
            }
        }

        string _enabledEvalName;
        public string EnabledEvalName
        {
            get
            {
                return _enabledEvalName;
            }
            set
            {
                if (_enabledEvalName != value)
                {
                    _enabledEvalName = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledEvalName)));
            }
        }

        string _nameCalc;
        public string NameCalc
        {
            get
            {
                return _nameCalc;
            }
            set
            {
                if (_nameCalc != value)
                {
                    _nameCalc = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameCalc)));
            }
        }
        string _enabledCalc;
        public string EnabledCalc
        {
            get
            {
                return _enabledCalc;
            }
            set
            {
                if (_enabledCalc != value)
                {
                    _enabledCalc = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledCalc)));
            }
        }

        string _enabledBut;
        public string EnabledBut
        {
            get
            {
                return _enabledBut;
            }
            set
            {
                if (_enabledBut != value)
                {
                    _enabledBut = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledBut)));
            }
        }

        string _enabledInd;
        public string EnabledInd
        {
            get
            {
                return _enabledInd;
            }
            set
            {
                if (_enabledInd != value)
                {
                    _enabledInd = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledInd)));
            }
        }

        string _namePart;
        public string NamePart
        {
            get
            {
                return _namePart;
            }
            set
            {
                if (_namePart != value)
                {
                    _namePart = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NamePart)));
            }
        }
        string _enabledPart;
        public string EnabledPart
        {
            get
            {
                return _enabledPart;
            }
            set
            {
                if (_enabledPart != value)
                {
                    _enabledPart = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledPart)));
            }
        }

        string _sampleSizeUnit;
        public string SampleSizeUnit
        {
            get
            {
                return _sampleSizeUnit;
            }
            set
            {
                if (_sampleSizeUnit != value)
                {
                    _sampleSizeUnit = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SampleSizeUnit)));
            }
        }

        string _EnableSampleSizeUnit;
        public string EnableSampleSizeUnit
        {
            get
            {
                return _EnableSampleSizeUnit;
            }
            set
            {
                if (_EnableSampleSizeUnit != value)
                {
                    _EnableSampleSizeUnit = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnableSampleSizeUnit)));
            }
        }

        string _descriptionEvalution;
        public string DescriptionEvalution
        {
            get
            {
                return _descriptionEvalution;
            }
            set
            {
                if (_descriptionEvalution != value)
                {
                    _descriptionEvalution = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DescriptionEvalution)));
            }
        }

        string _nameIndication;
        public string NameIndication
        {
            get
            {
                return _nameIndication;
            }
            set
            {
                if (_nameIndication != value)
                {
                    _nameIndication = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameIndication)));
            }
        }
        string _nameCrop;
        public string NameCrop
        {
            get
            {
                return _nameCrop;
            }
            set
            {
                if (_nameCrop != value)
                {
                    _nameCrop = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameCrop)));
            }
        }

        string _nameOrganismo;
        public string NameOrganismo
        {
            get
            {
                return _nameOrganismo;
            }
            set
            {
                if (_nameOrganismo != value)
                {
                    _nameOrganismo = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameOrganismo)));
            }
        }

        string _evalName;
        public string EvalName
        {
            get
            {
                return _evalName;
            }
            set
            {
                if (_evalName != value)
                {
                    _evalName = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EvalName)));
            }
        }

        string _nameOrganismoType;
        public string NameOrganismoType
        {
            get
            {
                return _nameOrganismoType;
            }
            set
            {
                if (_nameOrganismoType != value)
                {
                    _nameOrganismoType = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameOrganismoType)));
            }
        }
        string _enabledCrop;
        public string EnabledCrop
        {
            get
            {
                return _enabledCrop;
            }
            set
            {
                if (_enabledCrop != value)
                {
                    _enabledCrop = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledCrop)));
            }
        }

        string _enabledOrg;
        public string EnabledOrg
        {
            get
            {
                return _enabledOrg;
            }
            set
            {
                if (_enabledOrg != value)
                {
                    _enabledOrg = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledOrg)));
            }
        }
        bool _visibleGsAddOrganism;
        public bool VisibleGsAddOrganism
        {
            get
            {
                return _visibleGsAddOrganism;
            }
            set
            {
                if (_visibleGsAddOrganism != value)
                {
                    _visibleGsAddOrganism = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleGsAddOrganism)));
            }
        }

        bool _visibleOrganismType;
        public bool VisibleOrganismType
        {
            get
            {
                return _visibleOrganismType;
            }
            set
            {
                if (_visibleOrganismType != value)
                {
                    _visibleOrganismType = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleOrganismType)));
            }
        }

        private string _treatCarrusel;
        public string TreatCarrusel
        {
            get
            {
                return _treatCarrusel;
            }
            set
            {
                if (_treatCarrusel != value)
                {
                    _treatCarrusel = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TreatCarrusel)));
            }
        }

        private string _PRCarrusel;
        public string PRCarrusel
        {
            get
            {
                return _PRCarrusel;
            }
            set
            {
                if (_PRCarrusel != value)
                {
                    _PRCarrusel = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PRCarrusel)));
            }
        }

        private string _stNumImageGen;
        public string NumImageGen
        {
            get
            {
                return _stNumImageGen;
            }
            set
            {
                if (_stNumImageGen != value)
                {
                    _stNumImageGen = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumImageGen)));
            }
        }

        private string _plotCarrusel;
        public string PlotCarrusel
        {
            get
            {
                return _plotCarrusel;
            }
            set
            {
                if (_plotCarrusel != value)
                {
                    _plotCarrusel = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PlotCarrusel)));
            }
        }

        private string _imageFullScreen;
        public string ImageFullScreen
        {
            get
            {
                return _imageFullScreen;
            }
            set
            {
                if (_imageFullScreen != value)
                {
                    _imageFullScreen = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageFullScreen)));
            }
        }

        private string _rowCarrusel;
        public string RowCarrusel
        {
            get
            {
                return _rowCarrusel;
            }
            set
            {
                if (_rowCarrusel != value)
                {
                    _rowCarrusel = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RowCarrusel)));
            }
        }

        private string _rowSpanCarrusel;
        public string RowSpanCarrusel
        {
            get
            {
                return _rowSpanCarrusel;
            }
            set
            {
                if (_rowSpanCarrusel != value)
                {
                    _rowSpanCarrusel = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RowSpanCarrusel)));
            }
        }

        private int _sizePhoto;
        public int SizePhoto
        {
            get
            {
                return _sizePhoto;
            }
            set
            {
                if (_sizePhoto != value)
                {
                    _sizePhoto = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SizePhoto)));
            }
        }

        String ssuSelect;

        string _valueSampleSize;
        public string ValueSampleSize
        {
            get
            {
                return _valueSampleSize;
            }
            set
            {
                if (_valueSampleSize != value)
                {
                    _valueSampleSize = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueSampleSize)));
            }
        }

        string _valueSubSampleSize;
        public string ValueSubSampleSize
        {
            get
            {
                return _valueSubSampleSize;
            }
            set
            {
                if (_valueSubSampleSize != value)
                {
                    _valueSubSampleSize = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueSubSampleSize)));
            }
        }

        string _valueGsFrom;
        public string ValueGsFrom
        {
            get
            {
                return _valueGsFrom;
            }
            set
            {
                if (_valueGsFrom != value)
                {
                    _valueGsFrom = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueGsFrom)));
            }
        }

        string _valueGsto;
        public string ValueGsto
        {
            get
            {
                return _valueGsto;
            }
            set
            {
                if (_valueGsto != value)
                {
                    _valueGsto = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueGsto)));
            }
        }

        private string _sampleCarrusel;
        public string SampleCarrusel
        {
            get
            {
                return _sampleCarrusel;
            }
            set
            {
                if (_sampleCarrusel != value)
                {
                    _sampleCarrusel = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SampleCarrusel)));
            }
        }

        string _filterCombination;
        public string FilterCombination
        {
            get
            {
                return _filterCombination;
            }
            set
            {
                if (_filterCombination != value)
                {
                    _filterCombination = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FilterCombination)));
            }
        }


        public ICommand NameOrganismCommand
        {
            get
            {
                return new Command(async () => await OrganismCommand());
            }
        }

        public async Task OrganismCommand()
        {
            try
            {
                if (EnabledOrg == buttonOFF)
                {
                    return;
                }

                List<string> listOrganism = new List<string>();
                List<OrganismValue> ListOrganism = await LoadOrganismFromAPI();

                if (ListOrganism == null)
                {
                    return;
                }

                foreach (OrganismValue item in ListOrganism)
                {
                    // Keeps organisms whose code starts with FilterCombination, ignoring case;
                    // with no filter, all are kept.
                    if (FilterCombination == null || _filterCombination.Length <= 0 || item.code.ToUpper().StartsWith(FilterCombination.ToUpper()))
                    {
                        listOrganism.Add(item.code + " - " + item.Scientific_name);
                    }
                }

                ListElements = listOrganism;
                AllListElment = ListElements;
                TitleSelect = "Select Organism:";
                await MopupService.Instance.PushAsync(new PopupListSelect(), true);
            } catch (Exception exp) {
                System.Console.WriteLine(exp.ToString());
                System.Console.Write(exp.StackTrace);
                Crashes.TrackError(exp);
            }
            return;
        }

        public ICommand EvalNameCommand
        {
            get
            {
                return new Command(async () => await GoEvalNameCommand());
            }
        }

        public ICommand NameOrganismTypeCommand
        {
            get
            {
                return new Command(async () => await OrganismTypeCommand());
            }
        }

        public async Task OrganismTypeCommand()
        {
            if (EnabledOrgType == buttonOFF)
            {
                return;
            }

            List<string> listOrganismType = new List<string>();
            List<OrganismTypeValue> ListOrganismType = await LoadOrganismTypeFromAPI();

            if (ListOrganismType == null)
            {
                return;
            }

            foreach (OrganismTypeValue item in ListOrganismType)
            {
                listOrganismType.Add(item.Complete_name);
            }

            ListElements = listOrganismType;
            AllListElment = ListElements;
            TitleSelect = "Select Organism Type:";
            await MopupService.Instance.PushAsync(new PopupListSelect(), true);
        }

        public ICommand NameRatingTypeCommand
        {
            get
            {
                return new Command(async () => await RatingTypeCommand());
            }
        }

        public async Task RatingTypeCommand()
        {
            if (EnabledType == buttonOFF)
            {
                return;
            }

            List<string> listRType = new List<string>();
            List<RatingTypeValue> ListRType = await LoadRatingTypesFromAPI();

            if (ListRType == null)
            {

                return;
            }

            foreach (RatingTypeValue item in ListRType)
            {
                listRType.Add(item.Code + " - " + item.Description);
            }

            ListElements = listRType;
            AllListElment = ListElements;
            TitleSelect = "Select Rating Type:";
            await MopupService.Instance.PushAsync(new PopupListSelect(), true);
        }

        public ICommand NameCropCommand
        {
            get
            {
                return new Command(async () => await CropCommand());
            }
        }

        public ICommand NameIndicationCommand
        {
            get
            {
                return new Command(async () => await IndicationCommand());
            }
        }

        public ICommand NameIndicationPredefinedCommand
        {
            get
            {
                return new Command(async () => await IndicationPredefinedCommand());
            }
        }

        /// <summary>
        /// The unfiltered list from the last picker. Each picker points this at the same list
        /// object as ListElements.
        /// </summary>
        private List<string> AllListElment = new List<string>();

        private List<string> _listElements;
        public List<string> ListElements
        {
            get
            {
                return _listElements;
            }
            // PropertyChanged is raised even for the same list, so reassigning it forces the
            // picker to refresh.
            set
            {
                if (_listElements != value)
                {
                    _listElements = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ListElements)));
            }
        }

        private string _titleSelect;
        public string TitleSelect
        {
            get
            {
                return _titleSelect;
            }
            set
            {
                if (_titleSelect != value)
                {
                    _titleSelect = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleSelect)));
            }
        }

        public async Task CropCommand()
        {
            if (EnabledCrop == buttonOFF)
            {
                return;
            }
            List<string> listCrop = new List<string>();

            foreach (Crop item in Assesment.Crops)
            {
                listCrop.Add(item.CropType.Name);
            }

            ListElements = listCrop;
            AllListElment = ListElements;
            TitleSelect = "Select Crop:";
            await MopupService.Instance.PushAsync(new PopupListSelect(), true);
        }

        public async Task IndicationCommand()
        {
            if (EnabledInd == buttonOFF)
            {
                return;
            }

            List<string> listIndications = new List<string>();
            List<Indications> ListIndications = await LoadOrganismIndicationFromAPI();

            if (ListIndications == null)
            {
                return;
            }

            foreach (Indications item in ListIndications)
            {
                listIndications.Add(item.Name);
            }

            ListElements = listIndications;
            AllListElment = ListElements;
            TitleSelect = "Select Indication:";
            await MopupService.Instance.PushAsync(new PopupListSelect(), true);
        }

        /// <summary>
        /// A fixed list of three indications. GoEvalNameCommand recognises exactly these names.
        /// </summary>
        public async Task IndicationPredefinedCommand()
        {
            if (EnabledInd == buttonOFF)
            {
                return;
            }

            List<string> listIndications = new List<string>();

            listIndications.Add("INSECTICIDES");
            listIndications.Add("HERBICIDES");
            listIndications.Add("FUNGICIDES");

            ListElements = listIndications;
            TitleSelect = "Select  Indication: ";
            await MopupService.Instance.PushAsync(new PopupListSelect(), true);
            return;
        }


        /// <summary>
        /// Predefined evaluation names are read from JSON stored in preferences, one key per
        /// indication. Any other indication gives an empty list.
        /// </summary>
        public async Task GoEvalNameCommand()
        {
            List<PredefinedEvaluations> listPredEval = new List<PredefinedEvaluations>();

            if (NameIndication == "INSECTICIDES")
            {
                listPredEval = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(Preferences.Get("Insecticides", "")).PredefinedEvaluations;
            }
            else if (NameIndication == "HERBICIDES")
            {
                listPredEval = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(Preferences.Get("Hervicides", "")).PredefinedEvaluations;
            }
            else if (NameIndication == "FUNGICIDES")
            {
                listPredEval = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(Preferences.Get("Fungicides", "")).PredefinedEvaluations;
            }

            List<string> ListEvaluationN = new List<string>();

            foreach (PredefinedEvaluations item in listPredEval)
            {
                ListEvaluationN.Add(item.Name);
            }

            ListElements = ListEvaluationN;
            AllListElment = ListElements;
            TitleSelect = "Select Eval. Name:";
            await MopupService.Instance.PushAsync(new PopupListSelect(), true);
        }

        public ICommand NameCalcCommand
        {
            get
            {
                return new Command(async () => await CalcCommand());
            }
        }

        public async Task CalcCommand()
        {
            if (EnabledCalc == buttonOFF)
            {
                return;
            }
            List<string> listCalc = new List<string>();
            List<EvaluationMethodTypes> ListCalc = await LoadCalcMethodFromAPI();

            if (ListCalc == null)
            {
                return;
            }

            foreach (EvaluationMethodTypes item in ListCalc)
            {
                listCalc.Add(item.Name + " - " + item.Description);
            }
            ListElements = listCalc;
            AllListElment = ListElements;
            TitleSelect = "Select Calc method:";
            await MopupService.Instance.PushAsync(new PopupListSelect(), true);
        }

        public ICommand NamePartCommand
        {
            get
            {
                return new Command(async () => await PartCommand());
            }
        }

        public async Task PartCommand()
        {
            if (EnabledPart == buttonOFF)
            {
                return;
            }
            List<string> listPartRates = new List<string>();
            List<PartRatedCodes> ListPartRates = await LoadPartRatesCodesFromAPI();

            if (ListPartRates == null)
            {
                return;
            }

            foreach (PartRatedCodes item in ListPartRates)
            {
                listPartRates.Add(item.Code);
            }

            ListElements = listPartRates;
            AllListElment = ListElements;
            TitleSelect = "Select Part Rated:";
            await MopupService.Instance.PushAsync(new PopupListSelect(), true);
        }

        public ICommand CancelButCommand
        {
            get
            {
                return new Command(async () => await ButCancelCommand());
            }
        }

        public async Task ButCancelCommand()
        {
            await TryPopAsyncMopupService();
        }

        public ICommand ButCommandCancelGs
        {
            get
            {
                return new Command(async () => await CommandCancelGs());
            }
        }

        public ICommand ButCommandOkDialog
        {
            get
            {
                return new Command(async () => await CommandOkDialog());
            }
        }

        /// <summary>
        /// Dialog flags are reset before leaving, so a later visit starts with Yes enabled and OK
        /// hidden.
        /// </summary>
        public async Task CommandOkDialog()
        {
            await TryPopAsyncMopupService();
            IsOkEdit = false;
            IsYesEdit = true;
            isPopupInfo = false;
            MainViewModel mainViewModel = MainViewModel.GetInstance();
            await Application.Current.MainPage.Navigation.PopAsync(false);
            mainViewModel.GoTrialAssessmentsViewModel();

        }

        public async Task CommandCancelGs()
        {
            isPopupChangeGS = false;
            await TryPopAsyncMopupService();
        }

        public ICommand commBack {
            get {
                return new Command(async () => await GoBack());
            }
        }

        /// <summary>
        /// RefleshCalendar is not awaited, so the page is popped while the assessment list
        /// refreshes.
        /// </summary>
        public async Task GoBack() {
            RefleshCalendar();
            await Application.Current.MainPage.Navigation.PopAsync(false);
        }

        /// <summary>
        /// Returns the previous screen to its calendar view and reloads its assessments.
        /// </summary>
        private async Task RefleshCalendar() {

            MainViewModel mainViewModel = MainViewModel.GetInstance();
            await mainViewModel.TrialAssessments.Refesh();
            mainViewModel.TrialAssessments.IconRefreshAnalysis = "ic_view_list.png";
            mainViewModel.TrialAssessments.TxtListAnalyis = "Assess. list";
            mainViewModel.TrialAssessments.VisibleCalendar = true;
            mainViewModel.TrialAssessments.VisibleTable = false;
            await mainViewModel.TrialAssessments.GetAssesmetAndPutCalendar(false);
        }

        /// <summary>
        /// Asks before leaving only when the edit screen has IsEnable false. It pops and navigates
        /// only after confirmation.
        /// </summary>
        public async Task GoInit()
        {
            MainViewModel mainViewModel = MainViewModel.GetInstance();
            
            if (mainViewModel.EditAssessment != null)
            {
                bool b = true;
                if (!mainViewModel.EditAssessment.IsEnable)
                {
                    b = await mainViewModel.EditAssessment.ShowMessageBack();
                }
                if (b)
                {
                    await Application.Current.MainPage.Navigation.PopAsync(false);
                    mainViewModel.GoTrialAssessmentsViewModel();
                }
            }
        }

        /// <summary>
        /// Returns the plot id for a plot number, or 0 when no plot matches or the lookup fails.
        /// </summary>
        public long GetPlotId(long numPlot)
        {
            try
            {
                foreach (var plot in trial.Plots.OrderBy(p => p.Number).ToList())
                {
                    if (plot.Number == numPlot)
                    {
                        return plot.Id;

                    }
                }
                return 0;
            }
            catch (Exception exp)
            {
                System.Console.WriteLine(exp.ToString());
                System.Console.Write(exp.StackTrace);
                Crashes.TrackError(exp);
                return 0;
            }

        }

        /// <summary>
        /// Toggles the carousel between full screen (rows 0–1, a 750-unit photo, graph title copied
        /// from TitleGraf2) and normal (row 1 only, a 350-unit photo). The icon name doubles as the
        /// state.
        /// </summary>
        public void GoChangeSizeCar()
        {
            if (ImageFullScreen == "ic_fullscreen.png")
            {
                ImageFullScreen = "ic_fullscreen_exit.png";
                RowCarrusel = "0";
                RowSpanCarrusel = "2";
                SizePhoto = 750;
                TitleGraf = TitleGraf2;
            }
            else
            {
                ImageFullScreen = "ic_fullscreen.png";
                RowCarrusel = "1";
                RowSpanCarrusel = "1";
                SizePhoto = 350;
            }
        }

        /// <summary>
        /// Checks whether the assessment has anything left to upload and, if the user agrees, opens
        /// the upload popup. Returns true when nothing is pending, when the assessment is dated
        /// after today, or when the user declines. Returns false when the popup was opened or an
        /// error occurred; getSamplesNews is set only when the popup opens.
        /// </summary>
        public async Task<bool> GoUploadAss()
        {
            try
            {
                // Assessments dated after today are not checked.
                if (Assesment.EvDate.Date > DateTime.Now.Date)
                {
                    return true;
                }

                List<Sample> samplesUpload = new List<Sample>();
                List<Sample> AllSamples = await dataService.GetSamplesBD(Assesment.TrialId, Assesment.Id);
                List<Sample> listSemenDel = new List<Sample>();
                foreach (Sample sam in AllSamples)
                {
                    // && binds tighter than ||. A sample qualifies if it is pending with a real
                    // image, or if its ratings text has four or more characters, which rules out
                    // "" and "[]".
                    if (sam.forUpload && sam.ImageLocal.ToLower() != "noimages.png" || sam.Combinations.Length >= 4)
                    {
                        samplesUpload.Add(sam);
                    }
                }

                List<CombinationsBD> allCombUp = await dataService.GetCombinationBD(Assesment.Id);
                // Rating rows kept locally that were neither uploaded nor taken from an image and
                // that hold more than "[]".
                CombinationsBD? combinationNoUpload = allCombUp.Find(x => !x.IsUpload && !x.IsImage && x.Combination.Length > 3);

                List<Sample> samples = new List<Sample>();
                samples = await LoadSamplesFromBD();

                // When nothing is stored yet, one placeholder sample per plot is saved.
                // PartRatedId int.MaxValue sorts it after every real part rated of its plot.
                // ImageLocal "noimages.png" keeps it out of the image upload.
                if (samples == null || samples.Count <= 0)
                {
                    foreach (Plot plt in trial.Plots)
                    {
                        Sample ssss = new Sample();
                        ssss.TrialId = trial.Id;
                        ssss.AssessmentId = assesment.Id;
                        ssss.PlotNumber = plt.Number;
                        ssss.PlotId = plt.Id;
                        ssss.SampleNumber = 99999;
                        ssss.TreatNumber = plt.TreatNumber;
                        ssss.PartRatedId = int.MaxValue;
                        ssss.Combinations = "";
                        ssss.forUpload = true;
                        ssss.PartRated = "";
                        ssss.ImageLocal = "noimages.png";
                        ssss.ImageLocalLow = "noimages.png";
                        ssss.ImageUpload = "";
                        samples.Add(ssss);
                    }
                    await dataService.Insert(samples);
                }

                // Tuple ordering: plot number, then part rated id, then sample number.
                samples = samples.OrderBy(p => (p.PlotNumber, p.PartRatedId, p.SampleNumber)).ToList();
                _samples = samples;

                if (_samples != null)
                {
                    // Message 1 covers a pending image whose ratings text is shorter than four
                    // characters: a photo without ratings.
                    if (_samples.Find(x => x.forUpload && x.ImageLocal.ToLower() != "noimages.png" && x.Combinations.Length < 4 && x.AssessmentId == Assesment.Id) != null)
                    {
                        IsVisibleMenssage1 = true;
                    }
                    else
                    {
                        IsVisibleMenssage1 = false;
                    }
                }
                else
                {
                    IsVisibleMenssage1 = false;
                }

                // Message 2 covers image-less ratings that have not been uploaded yet.
                if (combinationNoUpload != null)
                {
                    IsVisibleMenssage2 = true;
                }
                else
                {
                    IsVisibleMenssage2 = false;
                }

                // SeeMensajeNoImageNoValue returns true on every path.
                IsVisibleMenssage3 = await SeeMensajeNoImageNoValue();
                Sample? sComp = samplesUpload.Find(x => x.forUpload && x.ImageLocal.ToLower() != "noimages.png" && x.Combinations.Length >= 4 && x.AssessmentId == Assesment.Id);

                // && binds tighter than ||, and message 3 is always true here. The last operand
                // therefore comes down to sComp != null: a completed sample with an image is
                // waiting.
                if (IsVisibleMenssage1 || IsVisibleMenssage2 || IsVisibleMenssage3 && sComp != null)
                {
                    bool answer = await Application.Current.MainPage.DisplayAlert("There are Samples which have not been uploaded.", "Assessment " + Assesment.EvNumber + " has Samples which have not been uploaded. Do you want to upload those Samples? \u200BUploaded Samples cannot be edited in the App afterwards.", "Yes", "No");
                    if (answer)
                    {
                        // The title depends on whether any completed sample with an image exists.
                        if (sComp != null)
                        {
                            TitleUpload = "There are completed Samples, but there are also uncompleted Samples:";
                        }
                        else
                        {
                            TitleUpload = "There are uncompleted Samples:";
                        }
                        // Not awaited. getSamplesNews tells the popup's Yes and No handlers to
                        // reload from the server once it closes.
                        MopupService.Instance.PushAsync(new PopupUploadMessageAnalysis());
                        getSamplesNews = true;
                        return false;
                    }
                }
                return true;

            }
            catch(Exception ex)
            {
                // Any failure reports an upload error and returns false.
                await Application.Current.MainPage.DisplayAlert("Upload error", "Upload error, try again later", "Accept");
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return false;
            }
            
        }

        /// <summary>
        /// Checked before each image in UploadAll and reset at the start of every run.
        /// </summary>
        public bool boolCancelUpload = false;

        /// <summary>
        /// Sends everything pending for the assessment in a fixed order: assessment copies,
        /// assessment edits, image-less ratings, then images. Copies go first because they replace
        /// assessment ids in _samples, and images are sent with those ids. A failed step returns
        /// early with a message. _samples must already be loaded by GoUploadAss.
        /// </summary>
        public async Task UploadAll()
        {
            try
            {
                // IsEnable doubles as the busy flag: a second call made while an upload runs
                // returns here.
                if (IsEnable == true)
                {
                    return;
                }
                // Reset for each run. Setting boolCancelUpload to true from elsewhere skips every
                // image still waiting to be sent.
                boolCancelUpload = false;
                IsEnable = true;
                IsRunning = true;
                PenUpload = "";
                string url = Application.Current.Resources["UrlAPI"].ToString();

                // Offline, nothing is sent.
                if (!await apiService.CheckConnectionAsync(url))
                {
                    await App.Current.MainPage.DisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan server", "Accept");
                    IsEnable = false;
                    IsRunning = false;
                    return;
                }

                MiroLix.Models.AppSettings.AppSettingsDataModel configAllowed = await _appSettingsService.GetAppSettings();
                // With the Wi-Fi-only setting, the whole upload waits for a Wi-Fi profile, ratings
                // included.
                if (configAllowed.UploadImagesOnlyWithWifi && !Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    await App.Current.MainPage.DisplayAlert("Upload only with wifi", "You have configured the upload only with wifi connection", "Accept");
                    IsEnable = false;
                    IsRunning = false;
                    return;
                }

                // When there are no session cookies, this logs in with the last stored credentials
                // to obtain them.
                if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
                {
                    string url2 = Application.Current.Resources["UrlAPI"].ToString();
                    string pref2 = Application.Current.Resources["PrefAPI"].ToString();
                    string userN = Preferences.Get("LastUserName", "");
                    string passW = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
                    await MainViewModel.GetInstance().Login.GetCookiesAsync(url2, pref2, "/auth/login/", userN, passW);
                    System.Uri myUri = new System.Uri(url2 + pref2 + "/auth/login/");
                    IEnumerable<Cookie> myCookies = MainViewModel.GetInstance().cookies.GetCookies(myUri).Cast<Cookie>();
                }
                // Second login attempt. It runs only when the first one left the cookie container
                // empty.
                if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
                {
                    string url2 = Application.Current.Resources["UrlAPI"].ToString();
                    string pref2 = Application.Current.Resources["PrefAPI"].ToString();
                    string userN = Preferences.Get("LastUserName", "");
                    string passW = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
                    await MainViewModel.GetInstance().Login.GetCookiesAsync(url2, pref2, "/auth/login/", userN, passW);
                    System.Uri myUri = new System.Uri(url2 + pref2 + "/auth/login/");
                    IEnumerable<Cookie> myCookies = MainViewModel.GetInstance().cookies.GetCookies(myUri).Cast<Cookie>();
                }

                // Copies made offline are created on the server first.
                List<Assesment> listAssessCopy = await dataService.GetAssessmentPendingCopy();

                if (listAssessCopy != null && listAssessCopy.Count > 0)
                {
                    MainViewModel mainViewModel = MainViewModel.GetInstance();
                    foreach (Assesment assessPC in listAssessCopy)
                    {
                        if (!assessPC.CancelAssessment)
                        {
                            // ExitEvalNumber supplies the evaluation number that the server copy
                            // is created with.
                            Assesment newAs = await mainViewModel.TrialAssessments.ExitEvalNumber(assessPC);
                            if (newAs != null)
                            {
                                assessPC.EvNumber = newAs.EvNumber;

                                bool respCopy = await mainViewModel.TrialAssessments.GoCopyAssessment(assessPC.CopyId, assessPC.EvNumber, assessPC.EvDate, true);
                                if (respCopy)
                                {
                                    Assesment assessNew = await mainViewModel.TrialAssessments.GetAssessNew(assessPC.TrialId, assessPC.EvNumber);
                                    // SaveAssessChangeIdSample receives the old and new assessment
                                    // ids. If it fails, the upload stops here.
                                    if (!await dataService.SaveAssessChangeIdSample(assessPC.Id, assessNew.Id, assessPC, assessNew))
                                    {
                                        IsEnable = false;
                                        IsRunning = false;
                                        return;
                                    }
                                    // Keeps the in-memory samples in step with the saved ones, so
                                    // images go out under the new assessment id.
                                    for (int i = 0; i < _samples.Count; i++)
                                    {
                                        if (_samples[i].AssessmentId == assessPC.Id)
                                        {
                                            _samples[i].AssessmentId = assessNew.Id;
                                        }
                                    }
                                }

                            }

                        }

                    }
                }

                // Assessment edits saved offline. The first one the server rejects ends the
                // upload.
                List<Assesment> listAssessNoUpload = await dataService.UpdateAssessmentPendingUpload();

                if (listAssessNoUpload != null && listAssessNoUpload.Count > 0)
                {
                    foreach (Assesment ass in listAssessNoUpload)
                    {
                        bool ana = await goSaveAssessmentUp(ass.Id, ass.EvNumber, ass.EvDate, ass.Comment);
                        if (ana == false)
                        {
                            await Application.Current.MainPage.DisplayAlert("Error saving changes", "Changes have not been saved in the SelraVan server", "Accept");
                            return;
                        }
                    }
                }

                // Only combination rows of the current assessment are sent.
                List<CombinationsBD> listComb = await dataService.GetCombinationBD(Assesment.Id);

                if (listComb != null && listComb.Count > 0)
                {

                    foreach (CombinationsBD comb in listComb)
                    {
                        //Add combinations for all id plot and sample number
                        if (!comb.IsUpload && !comb.IsImage)
                        {
                            bool gsCom = await goSaveCombinationUp(comb);
                            if (gsCom == false)
                            {
                                await Application.Current.MainPage.DisplayAlert("Error saving changes", "Changes have not been saved in the SelraVan server", "Accept");
                                return;
                            }
                            // Marked uploaded as soon as the server accepts it, so a later failure
                            // in this run does not send it again.
                            comb.IsUpload = true;
                            await dataService.UpdateCombinationUpload(comb);
                            foreach (Sample item in _samples)
                            {
                                if (item.AssessmentId == comb.AssessmentId && item.PlotNumber == comb.NumPlot)
                                {
                                    // Adds one local sample row for the uploaded ratings, taking
                                    // treatment and trial from the first sample of the same plot.
                                    // forUpload false keeps this row out of the image loop.
                                    Sample newSample = new Sample();
                                    newSample.AssessmentId = item.AssessmentId;
                                    newSample.ImageUpload = "ic_upload_car.png";
                                    newSample.PartRated = comb.PartRated;
                                    newSample.Combinations = comb.Combination;
                                    newSample.PartRatedId = int.Parse(comb.PartRateId.ToString());
                                    newSample.forUpload = false;
                                    newSample.TreatNumber = item.TreatNumber;
                                    newSample.TrialId = item.TrialId;
                                    newSample.PlotNumber = comb.NumPlot;
                                    newSample.PlotId = comb.PlotId;
                                    newSample.SampleNumber = comb.NumSample;
                                    newSample.NumSamplePr = item.NumSamplePr;
                                    newSample.ImageLocal = "";
                                    newSample.ImageLocalLow = "noimages.png";
                                    _samples.Add(newSample);
                                    await dataService.InsertOrReplace(newSample);
                                    // Required: _samples was just changed, and continuing the
                                    // foreach over it would throw.
                                    break;
                                }
                            }

                        }
                    }
                }

                // bUpload records whether any image went through; the success message is shown
                // only then.
                bool bUpload = false;
                int cont = 0;
                int total = 0;
                // total counts the pending images and feeds the progress text.
                foreach (Sample dt in _samples)
                {
                    if (dt.forUpload && dt.ImageLocal.ToLower() != "noimages.png")
                    {
                        total++;
                    }
                }

                int limitTaks = total / 10;
                if (limitTaks < 10)
                {
                    limitTaks = 10;
                }
                else
                {
                    limitTaks = limitTaks + 1;
                }

                foreach (Sample sample in _samples)
                {
                    // Images only. Placeholders carry "noimages.png", and rating-only rows have
                    // forUpload false.
                    if (sample.forUpload && sample.ImageLocal.ToLower() != "noimages.png" && boolCancelUpload == false)
                    {
                        HttpContent plotId = new StringContent(sample.PlotId.ToString());
                        HttpContent assessmentId = new StringContent(sample.AssessmentId.ToString());
                        HttpContent partRateId = new StringContent(sample.PartRatedId.ToString());
                        HttpContent comb = new StringContent(sample.Combinations);
                        HttpContent? httplg = null;
                        HttpContent? httplt = null;
                        HttpContent? httpAltitude = null;
                        HttpContent? httpAngle = null;
                        // Coordinates of 0 are treated as absent and are not sent. Values keep up
                        // to seven decimals, and any comma is replaced so comma-decimal cultures
                        // still send a dot: 41,3851234 becomes 41.3851234.
                        if (sample.Longitude != 0)
                        {
                            httplg = new StringContent(sample.Longitude.ToString("0.#######").Replace(",", "."));
                        }
                        if (sample.Latitud != 0)
                        {
                            httplt = new StringContent(sample.Latitud.ToString("0.#######").Replace(",", "."));
                        }
                        if (sample.Altitude != null && sample.Altitude != 0)
                        {
                            httpAltitude = new StringContent(sample.Altitude.Value.ToString("0.#######").Replace(",", "."));
                        }
                        if (sample.DegreesImage != null)
                        {
                            string imageStr = sample.AssessmentId.ToString();
                        }

                        cont++;
                        // Progress text, such as "3 / 10". It is counted before the file is read,
                        // so a skipped empty file still advances it.
                        PenUpload = cont.ToString() + " / " + total.ToString();

                        // A file that cannot be found throws here; the catch below reports it
                        // under its "Could not find file" branch.
                        byte[] byteImage = File.ReadAllBytes(sample.ImageLocal == null ? " " : sample.ImageLocal);
                        // An empty file is skipped and stays pending.
                        if (byteImage.Length == 0)
                        {
                            continue;
                        }

                        HttpContent image = new ByteArrayContent(byteImage);
                        MultipartFormDataContent requestContent = new MultipartFormDataContent();
                        // The image goes up as image<Id>.jpg together with the plot, assessment,
                        // part rated and ratings fields. Comment, coordinates and altitude are
                        // added only when present.
                        requestContent.Add(image, "file", "image" + sample.Id + ".jpg");
                        requestContent.Add(plotId, "plot");
                        requestContent.Add(assessmentId, "assessment");
                        requestContent.Add(partRateId, "part_rated");
                        requestContent.Add(comb, "combinations");
                        if (!string.IsNullOrEmpty(sample.Comment))
                        {
                            requestContent.Add(new StringContent(sample.Comment), "sample_comment");
                        }
                        if (sample.Longitude != 0 && httplg != null)
                        {
                            requestContent.Add(httplg, "longitude");
                        }
                        if (sample.Latitud != 0 && httplt != null)
                        {
                            requestContent.Add(httplt, "latitude");
                        }
                        if (sample.Altitude != null && sample.Altitude != 0 && httpAltitude != null)
                        {
                            requestContent.Add(httpAltitude, "altitude");
                        }
                        if (sample.DegreesImage != null && httpAngle != null)
                        {
                            requestContent.Add(httpAngle, "angle");
                        }
                        Response dataHttp = (await _restClientService.PostAsync<Response>("/import/image/", requestContent)).Entity;

                        Response responseCo = dataHttp;
                        // When an image is rejected, the user can go on with the rest (this sample
                        // stays pending) or stop.
                        if (!dataHttp.success)
                        {
                            var resultOkUpload = await Application.Current.MainPage.DisplayAlert("Upload error: there is a problem with the image", "Do you want to try with the rest of images?", "Yes", "No");
                            if (resultOkUpload)
                            {
                                continue;
                            }
                            IsRunning = false;
                            IsEnable = false;
                            break;
                        }


                        // Marked only after success, so an interrupted run resends the remaining
                        // images next time.
                        sample.forUpload = false;
                        dataService.UpdateSampleForUpload(sample);
                        bUpload = true;
                        // Rating rows for the same plot and sample went up with the image and are
                        // marked uploaded so they are not sent again.
                        if (listComb != null && listComb.Count > 0)
                        {
                            foreach (CombinationsBD comb2 in listComb)
                            {
                                if (!comb2.IsUpload && comb2.AssessmentId == Assesment.Id && comb2.NumPlot == sample.PlotNumber && comb2.NumSample == sample.SampleNumber)
                                {
                                    comb2.IsUpload = true;
                                    await dataService.UpdateCombinationUpload(comb2);
                                }
                            }
                        }

                    }

                }

                IsRunning = false;
                IsEnable = false;

                if (_samples != null && _samples.Count() > 0)
                {
                    // The popup is closed and the success message shown only if at least one image
                    // was uploaded.
                    if (bUpload)
                    {
                        await TryPopAsyncMopupService();
                        await App.Current.MainPage.DisplayAlert("Upload ok", "All Samples have been correctly uploaded", "ACCEPT");
                    }
                }
                IsYesEdit = true;
            }
            catch (Exception ex)
            {
                // The flags are cleared before any retry so the recursive UploadAll gets past the
                // busy check. Which retry prompt appears depends on the exception message text.
                IsRunning = false;
                IsYesEdit = true;
                IsEnable = false;
                Crashes.TrackError(ex);
                // The first 30 characters of the message, or the whole message if it is shorter.
                string messageStart = ex.Message.Substring(0, Math.Min(30, ex.Message.Length));
                if (ex.Message.Contains("A task was canceled"))
                {
                    if (await Application.Current.MainPage.DisplayAlert("Upload error", messageStart + ".A task was canceled. Do you want to retry?", "Yes", "No"))
                    {
                        await UploadAll();
                    }
                }
                else if (ex.Message.Contains("Cannot access a disposed object"))
                {
                    if (await Application.Current.MainPage.DisplayAlert("Upload error", messageStart + "Cannot access a disposed object. Do you want to retry?", "Yes", "No"))
                    {
                        await UploadAll();
                    }
                }
                else if (ex.Message.Contains("An error ocurred"))
                {
                    await Application.Current.MainPage.DisplayAlert("Error Upload", "Internet connection failed", "ACCEPT");
                    if (await Application.Current.MainPage.DisplayAlert("Upload error", messageStart + "An error ocurred. Do you want to retry?", "Yes", "No"))
                    {
                        await UploadAll();
                    }
                }
                else if (ex.Message.Contains("Could not find file"))
                {
                    await Application.Current.MainPage.DisplayAlert("Upload error", "Could not find file.", "ACCEPT");
                }
                else if (await Application.Current.MainPage.DisplayAlert("Upload error", ex.Message + ". Connection loss. Do you want to retry?", "Yes", "No"))
                {
                    await UploadAll();
                }
            }
        }

        /// <summary>
        /// Pops the top popup only when one is open, so callers can use this whether or not a popup
        /// is showing.
        /// </summary>
        private async Task TryPopAsyncMopupService()
        {
            if (MopupService.Instance.PopupStack.Any())
            {
                await MopupService.Instance.PopAsync();
            }
        }

        /// <summary>
        /// Returns true on every path, including when _samples is null.
        /// </summary>
        public async Task<bool> SeeMensajeNoImageNoValue()
        {
            long iLplot = trial.Plots.Length;
            long iLSamplePlot = 0;
            if (DateAssessment.GroupsSamplesPLot != null)
            {
                foreach (GropsSamplePlotAnalysis gs in DateAssessment.GroupsSamplesPLot)
                {
                    iLSamplePlot = iLSamplePlot + (gs.SamplesPlot * iLplot);
                }
            }

            List<CombinationsBD> listComb = new List<CombinationsBD>();

            listComb = await dataService.GetCombinationBD(Assesment.Id);
            List<CombinationsBD> listNoUpload = listComb.FindAll(x => x.Combination.Length > 3);

            if (_samples == null)
            {
                return true;
            }

            List<Sample> samplesUp = _samples.FindAll(x => x.ImageLocal.ToLower() != "noimages.png" && x.Combinations.Length > 4);

            return true;
        }

        /// <summary>
        /// On failure, returns false and changes nothing. On success, stores the token on
        /// MainViewModel and writes the credentials under both the current and the last-used keys.
        /// </summary>
        public async Task<bool> GetToken()
        {
            string userN = Preferences.Get("LastUserName", "");
            string passW = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
            var url = Application.Current.Resources["UrlAPI"].ToString();

            TokenRequest request = new TokenRequest
            {
                username = userN,
                password = passW
            };

            string pref = Application.Current.Resources["PrefAPI"].ToString();
            Response response = await ApiService.GetTokenAsync(url, pref, "/auth/login/", request);

            if (!response.IsSuccess)
            {
                return false;
            }

            TokenResponse token = (TokenResponse)response.Result;
            MainViewModel main = MainViewModel.GetInstance();
            main.Token = token;
            main.Usarname = Preferences.Get("LastUserName", "");
            Preferences.Set("UserName", userN);
            await SecureStorage.Default.SetAsync("Password", passW);
            Preferences.Set("LastUserName", userN);
            await SecureStorage.Default.SetAsync("LastPassword", passW);

            return true;
        }

        //********************************************************************************
        //****************** INIT VIEWMODEL **********************************************
        //********************************************************************************
        public EditAssessmentAnalysisViewModel(Assesment assesment, Trial trial)
        {
            // Services are resolved before anything that uses them. IsWaiting starts as true,
            // which also hides the date note until loading ends.
            try
            {
                _restClientService = MiroLix.Helpers.ServiceHelper.GetService<MiroLix.Interfaces.Rest.IRestClientService>();
                _appSettingsService = MiroLix.Helpers.ServiceHelper.GetService<IAppSettingsService>();
                EditAssessmentAnalysisClass expense = new EditAssessmentAnalysisClass();
                IsWaiting = true;
                DateAssessment = expense;
                apiService = new ApiService();
                dataService = DataService.Instance;
                this.Assesment = assesment;
                this.trial = trial;
                ValueSampleSize = "";
                ValueSubSampleSize = "";
                ValueGsFrom = "";
                ValueGsto = "";
                IconSumAve = "suma.png";
                IconBoxGrap = "ic_boxplot";
                RowCarrusel = "1";
                ImageFullScreen = "ic_fullscreen.png";

                IsVisibleGraf = true;
                IsVisibleBox = false;

                comSumAve = new Command(async () => await goSumAve());
                iconBoxPlot = new Command(async () => await goBoxPlot());

                string urlPlot = Application.Current.Resources["UrlAPI"].ToString();
                // Started without awaiting so the constructor returns at once; IsWaiting goes
                // false when AddDataOrganims finishes. Exceptions from this task never reach the
                // catch below.
                _ = GoUpdateValues();

            }catch(Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
            
        }

        /// <summary>
        /// Offline, the user is told that only samples already in the app are analysed, and the
        /// server import is skipped.
        /// </summary>
        public async Task GoUpdateValues()
        {
            string url = Application.Current.Resources["UrlAPI"].ToString();

            if (await apiService.CheckConnectionAsync(url))
            {
                await UpdateValues(true);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("App is working offline", "Assessment Analysis will manage only current Samples in the APP", "Accept");
                await UpdateValues(false);
            }
        }

        /// <summary>
        /// Set by GoUploadAss when it opens the upload popup and cleared by each UpdateValues.
        /// While it is set, the popup's Yes and No handlers reload from the server.
        /// </summary>
        bool getSamplesNews = false;
        
        /// <summary>
        /// Resets getSamplesNews, then rebuilds the screen. The server import runs only when
        /// connected.
        /// </summary>
        public async Task UpdateValues(bool isConection)
        {
            string userN = Preferences.Get("UserName", "");
            bool isAssessUser = assesment.User == userN;
            TxtTitle = "Assessment Analysis";
            getSamplesNews = false;

            long idTrialGet = 0;
            idTrialGet = trial.Id;
            // Falls back to the assessment's TrialId when the trial object carries no id.
            if(idTrialGet == 0)
            {
                idTrialGet = this.Assesment.TrialId;
            }
            if (isConection)
            {
                // Pending samples are offered for upload first; when the popup opens, its Yes and
                // No handlers import and rebuild instead.
                if (!await GoUploadAss())
                {
                    return;
                }
                await GetSamplesSer(this.Assesment.Id, idTrialGet, this.Assesment.Use, this.Assesment.EvDate);
            }
            await AddDataOrganims(false, isAssessUser, Assesment.EvNumber, 0, 0, 0);
        }

        /// <summary>
        /// Pulls the server's samples for the assessment into local combination rows. It asks for
        /// the plot list once, then makes one sample request per plot. Returns null on every path;
        /// the results land in local storage. Offline it returns immediately.
        /// </summary>
        public async Task<Assesment> GetSamplesSer(long idAssessment, long idTrial, string use, DateTime dateAss)
        {
            try
            {
                string url = Application.Current.Resources["UrlAPI"].ToString();
                string prefix = Application.Current.Resources["PrefAPI"].ToString();

                if (!await apiService.CheckConnectionAsync(url))
                {
                    return null;
                }

                string path2 = "/info/plots/";
                path2 = path2 + "?assessment=" + idAssessment.ToString();

                PlotServerResponse plotSer = (await _restClientService.GetAsync<PlotServerResponse>(path2)).Entity;

                List<SampleServer> ListSampleSer = new List<SampleServer>();

                // If the plot request fails nothing is imported, but local placeholders are still
                // created below.
                if (plotSer.success)
                {
                    foreach (Plot plotL in plotSer.plots)
                    {
                        string path3 = "/info/samples_decimal/";
                        path3 = path3 + "?assessment=" + idAssessment.ToString() + "&plot=" + plotL.Id.ToString();

                        SampleServerResponse ListSample2 = (await _restClientService.GetAsync<SampleServerResponse>(path3)).Entity;

                        Response response2 = new Response
                        {
                            IsSuccess = true,
                            Result = ListSample2,
                        };

                        if (!response2.IsSuccess)
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", response2.Message, "Accept");
                            return null;
                        }

                        if (ListSample2 != null && ListSample2.samples != null && ListSample2.samples.Count > 0)
                        {
                            foreach (SampleServer sampleS in ListSample2.samples)
                            {
                                ListSampleSer.Add(sampleS);
                            }
                        }
                    }
                }

                List<Sample> samples = new List<Sample>();
                samples = await LoadSamplesFromBD();

                // Same placeholders as in GoUploadAss, one per plot, so every plot has a sample
                // row.
                if (samples == null || samples.Count <= 0)
                {
                    foreach (Plot plt in trial.Plots)
                    {
                        Sample ssss = new Sample();
                        ssss.TrialId = trial.Id;
                        ssss.AssessmentId = idAssessment;
                        ssss.PlotNumber = plt.Number;
                        ssss.PlotId = plt.Id;
                        ssss.SampleNumber = 99999;
                        ssss.TreatNumber = plt.TreatNumber;
                        ssss.PartRatedId = int.MaxValue;
                        ssss.Combinations = "";
                        ssss.forUpload = true;
                        ssss.PartRated = "";
                        ssss.ImageLocal = "noimages.png";
                        ssss.ImageLocalLow = "noimages.png";
                        ssss.ImageUpload = "ic_upload_car.png";
                        samples.Add(ssss);
                    }
                    await dataService.Insert(samples);
                }

                foreach (SampleServer sampleSer in ListSampleSer)
                {
                    // Each server sample becomes a combination row already marked as uploaded. Its
                    // order value serves as both Id and sample number.
                    CombinationsBD newComb = new CombinationsBD();
                    newComb.Id = sampleSer.order;
                    newComb.AssessmentId = idAssessment;
                    newComb.IsImage = false;
                    newComb.IsUpload = true;
                    newComb.NumSample = sampleSer.order;
                    newComb.NumPlot = sampleSer.plot.Number;
                    newComb.PlotId = sampleSer.plot.Id;
                    newComb.NumTreatment = sampleSer.plot.TreatNumber;
                    newComb.PartRated = sampleSer.part_rated.Name;
                    newComb.PartRateId = sampleSer.part_rated.Id;

                    string combinations = await GetCombinations(sampleSer.evaluations);
                    newComb.Combination = combinations;
                    // The option returned here is passed into the next call. A null return pops
                    // the page and ends the import.
                    string option = await dataService.InserOrReplaceOnlyCombination(newComb, OptionSelUser, this.trial.Id);
                    OptionSelUser = option;

                    if(OptionSelUser == null)
                    {
                        await Application.Current.MainPage.Navigation.PopAsync(false);
                        return null;
                    }
                }
                return null;

            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return null;
            }
            
        }

        /// <summary>
        /// Rebuilds the local combinations JSON text from server evaluations, one object per
        /// evaluation: either {"id": …, "value": …} or value 0 with "missing": true. Evaluations
        /// without a value are written only when flagged missing. Example output: [{"id":7,
        /// "value":3.14},{"id":8, "value":0,"missing":true}].
        /// </summary>
        private async Task<string> GetCombinations(List<EvaluationServer> eval)
        {
            string combinations = "[";
            foreach (var ev in eval)
            {
                string stValue;
                if (ev.value != null)
                {
                    if (ev.value.ToString().Length > 0)
                    {
                        // Comma decimals become dots so the text stays valid JSON.
                        stValue = ev.value.ToString().Replace(',', '.');
                        // A lone separator is stored as a missing reading.
                        if (stValue == ".")
                        {
                            // A length above 2 means an object already follows "[", so a separator
                            // is needed first.
                            if (combinations.Length > 2)
                            {
                                combinations = combinations + ",";
                            }
                            combinations = combinations + "{\"id\":" + ev.combination_id + ", \"value\":0,\"missing\":true}";
                            continue;
                        }

                        // A trailing separator is dropped: "5." becomes "5".
                        if (stValue.Substring(ev.value.ToString().Length - 1, 1) == ".")
                        {
                            stValue = stValue.Substring(0, stValue.Length - 1);
                        }

                        if (combinations.Length > 2)
                        {
                            combinations = combinations + ",";
                        }

                        int indexComa = stValue.IndexOf('.');
                        // More than two decimals are rounded to two and cut to that width, so
                        // "3.14159" becomes "3.14". The decimal's ToString uses the current
                        // culture, which is why commas are replaced a second time.
                        if (indexComa > 0 && (stValue.Length - indexComa) > 3)
                        {
                            stValue = (Math.Round(decimal.Parse(stValue, CultureInfo.InvariantCulture),2)).ToString().Substring(0, indexComa + 3);
                            stValue = stValue.ToString().Replace(',','.');
                        }

                        // A trailing ".0" is dropped, so "4.0" becomes "4". "4.50" stays as it is.
                        if (indexComa > 0 && stValue.Length > 2 && stValue.Substring(stValue.Length - 2, 2) == ".0")
                        {
                            stValue = stValue.Substring(0, stValue.Length - 2);
                        }

                        combinations = combinations + "{\"id\":" + ev.combination_id + ", \"value\":" + stValue + "}";
                    }
                    else
                    {
                        // An empty value is written only when flagged missing; otherwise the
                        // evaluation is left out.
                        if (ev.Missing.Value)
                        {
                            if (combinations.Length > 2)
                            {
                                combinations = combinations + ",";
                            }
                            combinations = combinations + "{\"id\":" + ev.combination_id + ", \"value\":0,\"missing\":true}";
                        }

                    }
                }
                else
                {
                    if (ev.Missing.Value)
                    {
                        if (combinations.Length > 2)
                        {
                            combinations = combinations + ",";
                        }
                        combinations = combinations + "{\"id\":" + ev.combination_id + ", \"value\":0,\"missing\":true}";
                    }
                }

            }
            combinations = combinations + "]";
            return combinations;
        }
        /// <summary>
        /// Rebuilds DateAssessment from Assesment: combinations grouped by crop, one
        /// samples-per-plot entry per part rated, and the values of the sample shown in the
        /// carousel. Parameters: vNotas shows the notes, eDate enables date editing, idPartRate
        /// with valuePR overrides samples per plot for that part rated, idCombSel highlights a
        /// combination and sets the graph titles, and iconW forces SaveSer. With idCombSel 0 the
        /// method ends by drawing the grid for the first combination.
        /// </summary>
        public async Task AddDataOrganims(bool vNotas, bool eDate, string evNumber, long idPartRate, long valuePR, long idCombSel, bool iconW = false)
        {
            EditAssessmentAnalysisClass assess = new EditAssessmentAnalysisClass();
            assesment.Id = Assesment.Id;
            assess.CodeTrial = Assesment.CodeTrial;
            assess.Code = evNumber;

            if (iconW)
            {
                assess.SaveSer = true;
            }
            else
            {
                assess.SaveSer = Assesment.SaveSer;
            }

            assess.Comment = Assesment.Comment;
            assess.VisibleNotas = false;
            assess.userAssess = Assesment.User;
            assess.Date = Assesment.EvDate.ToString("yyyy-MM-dd");
            if (DateAssessment != null)
            {
                // A year of 2000 or earlier counts as unset (a default DateTime has year 1). An
                // edited date survives the rebuild only when it is later than that.
                if (DateAssessment.EvDate.Year > 2000)
                {
                    assess.EvDate = DateAssessment.EvDate;
                }
            }
            assess.Comment = Assesment.Comment;
            assess.userAssess = Assesment.User;
            assess.Date = Assesment.EvDate.ToString("yyyy-MM-dd");
            assess.NumPlots = Assesment.NumPlots;
            List<GropsAssessmentAnalysis> groupsAssessment = new List<GropsAssessmentAnalysis>();

            string variety = "";
            foreach (Crop crop in Assesment.Crops)
            {
                if (crop.Variety != "")
                {
                    if (variety == "")
                    {
                        variety = crop.Variety;
                    }
                }
            }

            int cont = 1;
            foreach (Crop crop in Assesment.Crops)
            {
                // Organisms are taken by id and combinations by InternalOrder; this order decides
                // which combination idCombIni picks.
                foreach (Organism organism in crop.Organisms.OrderBy(o => o.Id).ToList())
                {
                    foreach (Combination comb in organism.Combinations.OrderBy(r => r.InternalOrder).ToList())
                    {
                        DataGropAnalysis assessment = new DataGropAnalysis();
                        cont++;
                        assessment.Organism = organism.OrganismType.Name;
                        assessment.RatingType = comb.RatingType.Code;
                        assessment.Meethod = comb.EvalMethodType.Name;
                        if (comb.Class != null)
                        {
                            assessment.Class = comb.Class;
                        }
                        else
                        {
                            // A null class is shown as "1", the same default addDataOrganimsComb
                            // uses.
                            assessment.Class = "1";
                        }

                        assessment.Rated = comb.PartRated.PartRatedCode.Code;
                        assessment.PhotoType = comb.PartRated.PhotoType.Code;

                        assessment.Variety = crop.Variety;

                        if ((organism.GsFrom != null && organism.GsFrom != "") || (organism.GsTo != null && organism.GsTo != ""))
                        {
                            // Size reads " from-to" with a leading space. A "None" bound on either
                            // side leaves it empty.
                            if (organism.GsFrom != "None" && organism.GsTo != "None")
                            {
                                assessment.Size = " " + organism.GsFrom + "-" + organism.GsTo;
                            }
                            else
                            {
                                assessment.Size = "";
                            }

                        }
                        else
                        {
                            assessment.Size = "";
                        }

                        assessment.SampleSize = comb.Sample_size;
                        assessment.IdOrganism = organism.Id;
                        assessment.Indication = organism.OrganismType.Indication;
                        if (assessment.Organism != "NNNNN")
                        {
                            // Gs label rules: both bounds empty gives "GS__/__", both "None" gives
                            // nothing, and anything else gives "GS: from / to" with ".0" removed
                            // ("12.0" becomes "12"). The organism type "NNNNN" gets no label.
                            if (string.IsNullOrEmpty(organism.GsFrom) && string.IsNullOrEmpty(organism.GsTo))
                            {
                                assessment.Gs = "GS__/__";
                            }
                            else if (organism.GsFrom == "None" && organism.GsTo == "None")
                            {
                                assessment.Gs = "";
                            }
                            else
                            {
                                assessment.Gs = "GS: " + (organism.GsFrom ?? "").Replace(".0", "") + " / " + (organism.GsTo ?? "").Replace(".0", "");
                            }
                        }

                        assessment.IdCombGr = comb.Id;

                        if (comb.Id == idCombSel)
                        {
                            // The selected combination gets the darker background; all others get
                            // the lighter one.
                            assessment.ColorFondSel = "#117864";
                            this.TitleGraf2 = assessment.DisplayData;
                            this.TitleGraf = assessment.DisplayData;
                        }
                        else
                        {
                            assessment.ColorFondSel = "#65AC1E";
                        }

                        assessment.SelectCode = new Command(() => GoSelectCode(comb.Id));
                        // Set once to the first combination met and never reset anywhere in this
                        // class.
                        if (idCombIni == 0)
                        {
                            idCombIni = comb.Id;
                        }

                        bool exitC = true;
                        // Combinations are grouped by crop type name. A new group takes the crop's
                        // GS bounds, or "__" when a bound is empty.
                        foreach (GropsAssessmentAnalysis gropsAss in groupsAssessment)
                        {
                            if (gropsAss.name == crop.CropType.Name)
                            {
                                gropsAss.Add(assessment);
                                exitC = false;
                                break;
                            }
                        }

                        if (exitC)
                        {
                            GropsAssessmentAnalysis listgrp = new GropsAssessmentAnalysis
                            {
                                assessment
                            };
                            listgrp.name = crop.CropType.Name;
                            listgrp.GsFrom = "__";
                            if (crop.GsFrom != null && crop.GsFrom != "")
                            {
                                listgrp.GsFrom = crop.GsFrom;
                            }

                            listgrp.GsTo = "__";
                            if (crop.GsTo != null && crop.GsTo != "")
                            {
                                listgrp.GsTo = crop.GsTo;
                            }

                            listgrp.IsSample = IsSampleImages;
                            groupsAssessment.Add(listgrp);
                        }

                        bool exitG = false;
                        if (assess.GroupsSamplesPLot != null)
                        {
                            foreach (GropsSamplePlotAnalysis gropStudyAss in assess.GroupsSamplesPLot)
                            {
                                // One entry per part rated name. SamplesPlot keeps the largest
                                // Subsamples_number among its combinations (5 and 10 give 10),
                                // unless idPartRate names this part rated, in which case valuePR
                                // wins.
                                if (gropStudyAss.PartRates == comb.PartRated.Name)
                                {
                                    if (gropStudyAss.SamplesPlot < comb.Subsamples_number)
                                    {
                                        gropStudyAss.SamplesPlot = comb.Subsamples_number;
                                    }

                                    if (idPartRate != 0 && idPartRate != 0 && idPartRate == comb.PartRated.Id)
                                    {
                                        gropStudyAss.SamplesPlot = valuePR;
                                    }
                                    exitG = true;
                                    break;
                                }
                            }
                        }

                        string url = Application.Current.Resources["UrlAPI"].ToString();

                        // Offline, saved per-part-rated results replace SamplesPlot. This check
                        // runs once for every combination.
                        if (!await apiService.CheckConnectionAsync(url))
                        {
                            List<PartRatePen> listPartRetePen = await dataService.GetPartRatePen(Assesment.Id);
                            if (listPartRetePen != null)
                            {
                                foreach (PartRatePen item in listPartRetePen)
                                {
                                    if (assess.GroupsSamplesPLot != null)
                                    {
                                        foreach (GropsSamplePlotAnalysis gropStudyAss in assess.GroupsSamplesPLot)
                                        {
                                            if (gropStudyAss.IdPartRated == item.IdPartRated)
                                            {
                                                gropStudyAss.SamplesPlot = item.Resul;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (!exitG)
                        {
                            GropsSamplePlotAnalysis listgrpStudyAss = new GropsSamplePlotAnalysis();
                            listgrpStudyAss.PartRates = comb.PartRated.Name;
                            listgrpStudyAss.NameCode = comb.PartRated.PartRatedCode.Code;
                            listgrpStudyAss.SamplesPlot = comb.Subsamples_number;
                            if (idPartRate != 0 && idPartRate != 0 && idPartRate == comb.PartRated.Id)
                            {
                                listgrpStudyAss.SamplesPlot = valuePR;
                            }

                            listgrpStudyAss.IdAssessment = Assesment.Id;
                            listgrpStudyAss.IdPartRated = comb.PartRated.Id;
                            // The id comes from the assessment's own parts rated when a name
                            // matches; the last match wins.
                            foreach (PartRated pr in Assesment.PartsRated)
                            {
                                if (pr.Name == comb.PartRated.Name)
                                {
                                    listgrpStudyAss.IdPartRated = pr.Id;
                                }
                            }

                            if (assess.GroupsSamplesPLot == null)
                            {
                                assess.GroupsSamplesPLot = new List<GropsSamplePlotAnalysis>();

                            }
                            assess.GroupsSamplesPLot.Add(listgrpStudyAss);
                        }
                    }
                }
            }
            
            if (assess.GroupsSamplesPLot != null)
            {
                // List height is 25 units per part rated entry, so 3 entries give 75.
                assess.HeightList = 25 * assess.GroupsSamplesPLot.Count();
            }
            else
            {
                assess.HeightList = 0;
            }

            assess.gropsAssessments = groupsAssessment;
            assess.VisibleNotas = vNotas;
            assess.EnabledDate = eDate;
            assess.EnabledDateNote = !eDate;
            assess.ShowMessage = new Command(async () => await ShowMessageComm());
            assess.NotesCommand = new Command(async () => await GoNotesCommand());
            // Values for the carousel sample are filled in only outside the combination edit
            // popup.
            if (assess != null && !isPopupEditCombination)
            {

                if (assess.GroupsSamplesPLot != null && assess.GroupsSamplesPLot.Count() > 0)
                {
                    numMaxSample = assess.GroupsSamplesPLot[0].SamplesPlot;
                    await addDataOrganimsComb(PRCarrusel);

                    if (DataCombination != null)
                    {
                        // After this loop, numMaxSample and partRatesId hold the last entry's
                        // values, and the lookup below uses that part rated id.
                        foreach (GropsSamplePlotAnalysis ss in assess.GroupsSamplesPLot)
                        {
                            numMaxSample = ss.SamplesPlot;
                            partRatesId = ss.IdPartRated;
                        }

                        foreach (DataGropAnalysis groupAss in assess.gropsAssessments[0].dataGrop)
                        {
                            foreach (EditCombination dataCom in DataCombination)
                            {
                                // A group entry takes its value from the combination matching it
                                // on method, organism, photo type, size (or any size containing
                                // "None", which addDataOrganimsComb keeps), rated part and rating
                                // type.
                                if (groupAss.Meethod == dataCom.Meethod && groupAss.Organism == dataCom.Organism && groupAss.PhotoType == dataCom.PhotoType)
                                {
                                    if (groupAss.Size == dataCom.Size || dataCom.Size.Contains("None"))
                                    {
                                        if (groupAss.Rated == dataCom.Rated && groupAss.RatingType == dataCom.RatingType)
                                        {
                                            long nSample = NumSampCom;
                                            long nPlot = NumPlotCom;
                                            if (SampleCarrusel != null && SampleCarrusel != "")
                                            {
                                                if (isPopupEditCombination)
                                                {
                                                    nSample = NumPlotCom;
                                                }
                                                else
                                                {
                                                    // The carousel's sample and plot numbers pick the
                                                    // sample. int.Parse throws on non-numeric text.
                                                    nSample = int.Parse(SampleCarrusel);
                                                }
                                            }

                                            if (PlotCarrusel != null && PlotCarrusel != "")
                                            {
                                                if (isPopupEditCombination)
                                                {
                                                    nPlot = NumSampCom;
                                                }
                                                else
                                                {
                                                    nPlot = int.Parse(PlotCarrusel);
                                                }
                                            }

                                            if (_samples != null)
                                            {
                                                // In-memory samples are searched first. The saved
                                                // combination rows are used only when no sample
                                                // matches.
                                                var sampD = _samples.Find(x => x.PlotNumber == nPlot && x.SampleNumber == nSample && x.PartRatedId == partRatesId);
                                                if (groupAss.ValueComb == null)
                                                {
                                                    groupAss.ValueComb = "";
                                                }

                                                if (sampD != null)
                                                {
                                                    JsonSerializerSettings settLoc = new JsonSerializerSettings
                                                    {
                                                        Culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                                                    };

                                                    CombinationValue[] combValuesD = JsonConvert.DeserializeObject<CombinationValue[]>(sampD.Combinations, settLoc);
                                                    foreach (CombinationValue combVD in combValuesD)
                                                    {

                                                        if (dataCom.Id == combVD.Id)
                                                        {
                                                            // A missing reading shows as ".".
                                                            if (combVD.Missing != null && combVD.Missing == true)
                                                            {
                                                                groupAss.ValueComb = ".";
                                                                continue;
                                                            }
                                                            groupAss.ValueComb = combVD.Value.ToString();
                                                        }

                                                    }
                                                }
                                                else
                                                {
                                                    List<CombinationsBD> allComb = await dataService.GetCombinationBD(Assesment.Id);

                                                    // Rows of three characters or fewer hold no readings
                                                    // and are skipped.
                                                    CombinationsBD? combN = allComb.Find(x => x.NumPlot == nPlot && x.PartRateId == partRatesId && x.NumSample == nSample && x.Combination.Length > 3);
                                                    if (combN != null)
                                                    {

                                                        JsonSerializerSettings settLoc = new JsonSerializerSettings
                                                        {
                                                            Culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                                                        };

                                                        CombinationValue[] combValues = JsonConvert.DeserializeObject<CombinationValue[]>(combN.Combination, settLoc);
                                                        foreach (CombinationValue combV in combValues)
                                                        {
                                                            if (dataCom.Id == combV.Id)
                                                            {
                                                                if (combV.Missing != null && combV.Missing == true)
                                                                {
                                                                    groupAss.ValueComb = ".";
                                                                    continue;
                                                                }
                                                                groupAss.ValueComb = combV.Value.ToString();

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
                    }
                }
            }

            if (PendingUpladComb)
            {
                assess.gropsAssessments[0].ChangeComb = true;
            }
            if (assess.CodeTrial == null)
            {
                assess.CodeTrial = trial.Code;
            }

            // Falls back to the assessment's own date when no later date was kept.
            if (assess.EvDate.Year < 2000)
            {
                assess.EvDate = Assesment.EvDate;
            }
            // Assigned before IsWaiting is cleared, so the view already has data when the loading
            // state ends.
            DateAssessment = assess;
            IsWaiting = false;
            // On the first load (idCombSel 0), the grid is drawn for the first combination.
            // CreateDummyGrids calls back here with that id, and as long as the id is nonzero this
            // branch is not taken again.
            if (DateAssessment.GroupsSamplesPLot != null && DateAssessment.GroupsSamplesPLot.Count > 0)
            {
                // listValueComb must be loaded before CreateDummyGrids, which reads it for the
                // grid, the value range and the box plot.
                List<CombinationsBD> listVals = await dataService.GetValuesCombination(DateAssessment.GroupsSamplesPLot[0].IdAssessment);
                listValueComb = listVals;
                if (idCombSel == 0)
                {
                    await CreateDummyGrids(idCombIni);
                }
            }
        }
        public bool ChangeCombination;
        public bool PendingUpladComb;
        public int IndListAss;
        public string AllNumber = "";

        private Dictionary<long, decimal> totValMax = new Dictionary<long, decimal>();
        private Dictionary<long, decimal> totValMin = new Dictionary<long, decimal>();
        /// <summary>
        /// Saved combination rows for the assessment, loaded at the end of AddDataOrganims. The
        /// grid, the value range and the box plot all read it. Empty values in it are rewritten to
        /// −1 in place.
        /// </summary>
        private List<CombinationsBD> listValueComb;
        /// <summary>
        /// The first combination met by AddDataOrganims. It is used as the selection while
        /// combIdSel is still 0.
        /// </summary>
        public long idCombIni;
        /// <summary>
        /// Plots in grid order. CreateDummyGrids sets it and BoxplotCalculation reads it.
        /// </summary>
        private Plot[] pList;
        /// <summary>
        /// The selected combination; 0 means none, and readers then fall back to idCombIni.
        /// </summary>
        public long combIdSel;
        public long parRatIdSel;

        Grid gridEditAnalys;
        /// <summary>
        /// The view hands in the grid that CreateDummyGrids and ChangeSumAve draw into; it must be
        /// set before either runs.
        /// </summary>
        public void GetGrid(Grid gridN)
        {
            gridEditAnalys = gridN;
        }

        /// <summary>
        /// Draws the plot grid for one combination. It rebuilds the assessment data through
        /// AddDataOrganims, sizes the grid from the trial's plots, recomputes the box plot and the
        /// value range, then adds one coloured label per plot. Row and column definitions are
        /// created only on the first call, and existing children are not cleared here.
        /// </summary>
        public async Task CreateDummyGrids(long combId)
        {
            try
            {
                string userN = Preferences.Get("LastUserName", "");
                // Date editing is enabled only when the stored user name matches the assessment's
                // user.
                bool eDate = Assesment.User == userN;

                // Passing combId makes AddDataOrganims highlight that combination and set the
                // graph titles. With a nonzero id it does not call back into this method.
                await AddDataOrganims(DateAssessment.VisibleNotas, eDate, Assesment.EvNumber, 0, 0, combId);

                MainViewModel mainViewModel = MainViewModel.GetInstance();
                long numPlot = mainViewModel.TrialAssessments.Trial.NumPlots;
                long numTream = 0;
                long numColKey = 0;
                if (mainViewModel.TrialAssessments.Trial.Plots != null)
                {
                    Plot[] plotList;
                    plotList = mainViewModel.TrialAssessments.Trial.Plots;
                    plotList = plotList.OrderBy(item => item.TreatNumber).ToArray();

                    if (plotList != null)
                    {
                        if (plotList.Length != 0)
                        {
                            // Rows default to the plot count of the lowest treatment number, and a
                            // nonzero maximum Block replaces that count. Example: 24 plots in 6
                            // treatments of 4, with no blocks, gives 4 rows.
                            long tIndex = plotList[0].TreatNumber;
                            foreach (Plot lisP in plotList)
                            {
                                if (lisP.TreatNumber != tIndex)
                                {
                                    break;
                                }

                                numColKey++;
                            }

                            long numKey = plotList.Max(c => c.Block);
                            if (numKey > 0)
                            {
                                numColKey = numKey;
                            }

                            // Columns come from the largest ColumnNumber. Without column numbers
                            // they are plots ÷ rows using integer division, so 24 ÷ 4 = 6, and 25
                            // ÷ 4 also gives 6.
                            numTream = plotList.Max(item => item.ColumnNumber);
                            if (numTream == 0)
                            {
                                numTream = mainViewModel.TrialAssessments.Trial.Plots.Length / numColKey;
                            }
                        }

                    }

                }

                // Width in device-independent units: a 1080 px wide screen at density 2.625 is
                // about 411.4.
                double widthAvailable = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
                int espColFix = 20;

                // Reserves 20 units plus 5 per gap between columns. For 6 columns that is 20 + 25
                // = 45, so each cell gets (411.4 − 45) ÷ 6 ≈ 61.
                long espColVar = (numTream - 1) * 5;
                if (espColVar > 0)
                {
                    espColFix = espColFix + (int)espColVar;
                }

                double widthCell = (widthAvailable - espColFix) / (numTream);
                // This value is a floor: cells never shrink below 50. With 12 columns, (411.4 −
                // 75) ÷ 12 ≈ 28 is raised to 50, and the grid grows wider than the screen.
                int maxSizeCell = 50;
                if (widthCell < maxSizeCell)
                {
                    widthCell = maxSizeCell;
                }

                numPlot = numColKey;
                // Definitions are added only while the grid has none, so later calls keep the
                // first layout even when the selection changes.
                if (gridEditAnalys.RowDefinitions.Count() < 1)
                {
                    for (int i = 0; i < numPlot; i++)
                    {
                        gridEditAnalys.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                    }

                    for (int i = 0; i < numTream; i++)
                    {
                        gridEditAnalys.ColumnDefinitions.Add(new ColumnDefinition(widthCell));
                    }
                }

                if (mainViewModel.TrialAssessments.Trial != null && mainViewModel.TrialAssessments.Trial.Plots != null)
                {
                    // Plots are walked by column, highest plot number first, when the first plot
                    // has a column number; otherwise they are walked by plot number. cont below
                    // takes plots from this order one per cell.
                    if (mainViewModel.TrialAssessments.Trial.Plots.Count() > 0 && mainViewModel.TrialAssessments.Trial.Plots[0].ColumnNumber > 0)
                    {
                        pList = mainViewModel.TrialAssessments.Trial.Plots
                            .OrderBy(item => item.ColumnNumber).ThenByDescending(item => item.Number).ToArray();
                    }
                    else
                    {
                        pList = mainViewModel.TrialAssessments.Trial.Plots
                            .OrderBy(item => item.Number).ToArray();
                    }
                }

                int cont = 0;

                // Both bounds must be 0 before GetValueMaxMin runs. It only ever raises ValueMax
                // and treats 0 as unset.
                ValueMin = 0;
                ValueMax = 0;
                // The box plot is rebuilt here so both views follow the same selection.
                BoxplotCalculation();
                await GetValueMaxMin();

                // One palette shade per whole unit between the bounds. ValueMin 2.4 and ValueMax
                // 7.8 give 7 − 2 + 1 = 6 shades from white to red. A cell averaging 5.3 takes
                // shade (int)5.3 − 2 = 3.
                int difMax = (int)ValueMax - (int)ValueMin;
                difMax = difMax + 1;

                Color baseColor = SpecialG.Colors.Red;
                Color[] ListColors = InterpolateColors(SpecialG.Colors.White, baseColor, difMax);

                string[] hexColors = GetHexColors(ListColors);
                for (int rows = 0; rows < numPlot; rows++)
                {
                    for (int cols = 0; cols < numTream; cols++)
                    {
                        string pl = "";
                        string tr = "";
                        string cellText = "-";
                        decimal? cellAVe = 0;
                        long div = 0;

                        bool cellOcult = false;
                        // cont, not rows, picks the plot, so the grid is filled in pList order.
                        if (pList != null && pList[rows] != null && pList[cont] != null)
                        {
                            pl = pList[cont].Number.ToString();
                            tr = pList[cont].TreatNumber.ToString();

                            List<CombinationsBD> listfind = listValueComb.FindAll(x => x.NumPlot == pList[cont].Number && x.NumTreatment == pList[cont].TreatNumber);

                            if (listfind != null)
                            {
                                foreach (CombinationsBD itemComb in listfind)
                                {
                                    // An empty value would make the JSON unparsable. Writing −1
                                    // lets it parse, and the Value >= 0 filter below then drops
                                    // it. The rewrite changes the rows held in listValueComb.
                                    if (itemComb.Combination.Contains("\"value\":}"))
                                    {
                                        itemComb.Combination = (itemComb.Combination).Replace("\"value\":}", "\"value\":-1}");
                                    }

                                    if (itemComb.Combination.Contains("\"value\":,"))
                                    {
                                        itemComb.Combination = (itemComb.Combination).Replace("\"value\":,", "\"value\":-1,");
                                    }

                                    JsonSerializerSettings sett = new JsonSerializerSettings
                                    {
                                        Culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                                    };
                                    CombinationValue[] combValues = JsonConvert.DeserializeObject<CombinationValue[]>(itemComb.Combination, sett);
                                    if (combValues != null && combValues.Count() > 0)
                                    {
                                        foreach (CombinationValue combV in combValues)
                                        {
                                            // Only readings of the selected combination are added.
                                            // A missing reading marks the cell (shown as ".") and
                                            // is not added.
                                            if (combV.Id == combId && combV.Value >= 0)
                                            {
                                                if (combV.Missing != null && combV.Missing == true)
                                                {
                                                    cellOcult = true;
                                                    continue;
                                                }

                                                cellAVe = cellAVe + combV.Value;
                                                div++;
                                            }
                                            // A missing flag on any combination in the row marks
                                            // the cell, not only a flag on the selected one.
                                            if (combV.Missing != null && combV.Missing == true)
                                            {
                                                cellOcult = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        cellText = "-";
                                    }

                                    if (div > 0)
                                    {
                                        cellText = cellAVe.ToString();
                                    }

                                    // While IconSumAve is "suma.png" the cell shows the average;
                                    // otherwise it shows the sum. Readings 3, 4 and 5 show 4 or
                                    // 12. Values are rounded to two places with trailing zeros
                                    // dropped, so 4.50 prints as 4.5.
                                    if (IconSumAve == "suma.png")
                                    {
                                        if (cellAVe != 0)
                                        {
                                            decimal kk = cellAVe.Value / div;
                                            kk = Math.Round(kk, 2);
                                            cellText = kk.ToString("0.##");
                                        }
                                    }
                                    else
                                    {
                                        if (cellAVe != 0)
                                        {
                                            decimal kk = cellAVe.Value;
                                            kk = Math.Round(kk, 2);
                                            cellText = kk.ToString("0.##");
                                        }
                                    }
                                }
                            }


                        }

                        // When there is no spread (difMax of 1 or less), every cell keeps this
                        // neutral colour.
                        string colorHex = "F2F2F2";

                        if (difMax > 1)
                        {
                            // Cells totalling zero take the first shade, white. This includes
                            // cells with no readings.
                            if ((double)cellAVe.Value == 0)
                            {
                                colorHex = hexColors[0];
                            }
                            else
                            {
                                if (IconSumAve == "suma.png")
                                {
                                    decimal? divSum = cellAVe / div;
                                    // Averages below ValueMin fall back to the first shade.
                                    if ((int)divSum.Value < ValueMin || ((int)divSum.Value - (int)ValueMin) > hexColors.Count())
                                    {
                                        colorHex = hexColors[0];
                                    }
                                    else
                                    {
                                        colorHex = hexColors[(int)(cellAVe / div) - (int)ValueMin];
                                    }
                                }
                                else
                                {
                                    if (((int)cellAVe.Value - (int)ValueMin) < 0 || ((int)cellAVe.Value - (int)ValueMin) > hexColors.Count())
                                    {
                                        colorHex = hexColors[0];
                                    }
                                    else
                                    {
                                        colorHex = hexColors[(int)cellAVe.Value - (int)ValueMin];
                                    }
                                }
                            }
                        }

                        Color colorTxt = SpecialG.Colors.Black;
                        // White text is used only when the hex string contains one of these
                        // prefixes. Every other shade gets black text.
                        if (colorHex.Contains("#FFFF0") || colorHex.Contains("#FFFF1") || colorHex.Contains("#FFFF2") || colorHex.Contains("#FFFF3") || colorHex.Contains("#FFFF4")
                            || colorHex.Contains("#FFFF5") || colorHex.Contains("#FFFF6") || colorHex.Contains("#FFFF7") || colorHex.Contains("#FFFF8") || colorHex.Contains("#FFFF9"))
                        {
                            colorTxt = SpecialG.Colors.White;
                        }

                        // A cell with no counted readings but a missing flag shows "." instead of
                        // "-".
                        if (cellText == "-")
                        {
                            if (cellOcult)
                            {
                                cellText = ".";
                            }
                        }

                        FormattedString formattedString = new FormattedString();
                        formattedString.Spans.Add(new Span { Text = pl + "-" + tr, FontAttributes = FontAttributes.Bold });
                        formattedString.Spans.Add(new Span { Text = "\n" });
                        formattedString.Spans.Add(new Span { Text = cellText, TextColor = colorTxt });

                        var switchDailylabel = new Label
                        {
                            FormattedText = formattedString,
                            BackgroundColor = Color.FromArgb(colorHex),
                            TextColor = colorTxt,
                            Padding = 5,
                            FontSize = 12,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.Fill,
                            HorizontalOptions = LayoutOptions.Fill
                        };

                        // Tapping a cell shows its plot, column, block, treatment and rating.
                        if (pList[cont] != null)
                        {
                            string tittleAlert = "Plot: " + pList[cont].Number.ToString();
                            string alertText = "Column: " + pList[cont].ColumnNumber.ToString() + ", Block: " + pList[cont].Block.ToString() + "\nTreatment: " + pList[cont].TreatNumber.ToString() + "\nRating: " + cellText;
                            switchDailylabel.GestureRecognizers.Add(new TapGestureRecognizer
                            {
                                Command = new Command(() => Application.Current.MainPage.DisplayAlert(tittleAlert, alertText, "Accept"))
                            });
                           
                            // A plot with both a block and a column is placed by field position:
                            // column ColumnNumber − 1, row maxBlock − Block, so the highest block
                            // is the top row. With 4 blocks, block 4 lands in row 0 and block 1 in
                            // row 3. Other plots use the loop position.
                            if (pList[cont].Block != 0 && pList[cont].ColumnNumber != 0)
                            {
                                long maxRow = pList.Max(c => c.Block);
                                gridEditAnalys.Add(switchDailylabel, int.Parse(pList[cont].ColumnNumber.ToString()) - 1, int.Parse((maxRow - pList[cont].Block).ToString()));
                            }
                            else
                            {
                                gridEditAnalys.Add(switchDailylabel, cols, rows);
                            }
                        }
                        // Advances once per cell, whether or not a plot was drawn.
                        cont++;
                    }
                }
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }

            
        }

        /// <summary>
        /// Returns evenly spaced colours from start to end, both ends included. White to red in 3
        /// steps gives (1, 1, 1), (1, 0.5, 0.5) and (1, 0, 0). numColors must be at least 2 for the
        /// steps to be defined; the callers read the palette only when difMax &gt; 1.
        /// </summary>
        public static Color[] InterpolateColors(Color startColor, Color endColor, int numColors)
        {
            Color[] colors = new Color[numColors];

            double deltaRed = (double)(endColor.Red - startColor.Red) / (numColors - 1);
            double deltaGreen = (double)(endColor.Green - startColor.Green) / (numColors - 1);
            double deltaBlue = (double)(endColor.Blue - startColor.Blue) / (numColors - 1);

            for (int i = 0; i < numColors; i++)
            {
                double red = startColor.Red + deltaRed * i;
                double green = startColor.Green + deltaGreen * i;
                double blue = startColor.Blue + deltaBlue * i;

                colors[i] = Color.FromRgb(red, green, blue);
            }

            return colors;
        }

        /// <summary>
        /// One hex string per colour, in the same order, so index i is still shade i.
        /// </summary>
        public static string[] GetHexColors(Color[] colors)
        {
            string[] hexColors = new string[colors.Length];

            for (int i = 0; i < colors.Length; i++)
            {
                hexColors[i] = colors[i].ToHex();
            }

            return hexColors;
        }

        /// <summary>
        /// Rebuilds PlotModelGraph as a box plot of the selected combination, one box per
        /// treatment. It reads dateAssessment.gropsAssessments[0], listValueComb and the pList
        /// field. Errors are logged and leave the previous model in place.
        /// </summary>
        private void BoxplotCalculation()
        {
            try
            {
                // combIdSel 0 means nothing has been chosen yet; the first combination found by
                // AddDataOrganims stands in for it.
                if (combIdSel == 0)
                {
                    combIdSel = idCombIni;
                }
                PlotModel plotModel = new PlotModel();
                CategoryAxis nameAxis = new CategoryAxis
                {
                    Position = AxisPosition.Bottom,
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Dot
                };

                // The value axis starts at 0. Readings are filtered to 0 or above, so nothing is
                // cut off.
                LinearAxis valAxis = new LinearAxis
                {
                    Position = AxisPosition.Left,
                    Minimum = 0,
                };

                List<TextAnnotation> textAnnotation = new List<TextAnnotation>();
                // Crear una serie de BoxPlotSeries
                BoxPlotSeries seriesBox = new BoxPlotSeries();

                // Box positions and axis labels come from this counter (1, 2, 3…) in ascending
                // treatment order, not from the treatment numbers themselves. Only the group entry
                // whose IdCombGr equals combIdSel adds boxes.
                int contBP = 1;
                foreach (DataGropAnalysis item in dateAssessment.gropsAssessments[0])
                {
                    // One box per distinct treatment, in ascending order. This reads the pList
                    // field, so CreateDummyGrids must have filled it first.
                    var ListOrderTreats = pList.Select(objeto => objeto.TreatNumber).Distinct().OrderBy(num => num);
                    List<decimal> treatList = new List<decimal>();

                    foreach (long it in ListOrderTreats)
                    {
                        JsonSerializerSettings settLoc = new JsonSerializerSettings
                        {
                            Culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                        };

                        decimal? cellAVe = 0;

                        List<double> values1 = new List<double>();
                        long lastPlot = 0;
                        int iCount = 0;
                        decimal bpTre = 0;
                        bool plotAdded = false;
                        // Chained OrderBy calls are stable sorts and the last key becomes primary.
                        // Rows end up ordered by treatment, then plot, then sample.
                        foreach (CombinationsBD itemComb in listValueComb.OrderBy(ord => ord.NumSample).OrderBy(x => x.NumPlot).OrderBy(orde => orde.NumTreatment))
                        {
                            if (itemComb.NumTreatment == it)
                            {
                                CombinationValue[] combValues = JsonConvert.DeserializeObject<CombinationValue[]>(itemComb.Combination, settLoc);
                                if (combValues != null && combValues.Count() > 0)
                                {
                                    if (itemComb.NumTreatment == it)
                                    {
                                        if (lastPlot == 0)
                                        {
                                            lastPlot = itemComb.NumPlot;
                                        }
                                        else
                                        {
                                            if (lastPlot != itemComb.NumPlot)
                                            {
                                                cellAVe = 0;
                                                bpTre = 0;
                                                iCount = 0;
                                                lastPlot = itemComb.NumPlot;
                                                plotAdded = false;
                                            }
                                        }
                                        foreach (CombinationValue combV in combValues)
                                        {
                                            if (combV.Value >= 0 && combV.Id == combIdSel)
                                            {
                                                if (combV.Missing != null && combV.Missing == true)
                                                {
                                                    continue;
                                                }
                                                cellAVe = cellAVe + combV.Value;
                                                iCount++;
                                            }
                                        }
                                        // Each plot keeps one entry, replaced as its rows add up.
                                        if (plotAdded)
                                        {
                                            values1.RemoveAt(values1.Count - 1);
                                        }
                                        // Values are truncated to whole numbers before they join
                                        // the box data. A zero total is still added when at least
                                        // one reading was counted, so genuine zeros stay in the
                                        // distribution.
                                        if (IconSumAve == "suma.png")
                                        {
                                            if (cellAVe.Value != 0)
                                            {
                                                bpTre = cellAVe.Value / (decimal)iCount;
                                                treatList.Add((int)bpTre);
                                                values1.Add((int)bpTre);
                                            } else if(iCount > 0){
                                                values1.Add((int)bpTre);
                                            }
                                        }
                                        else
                                        {
                                            if (cellAVe.Value != 0)
                                            {
                                                bpTre = cellAVe.Value;
                                                treatList.Add((int)bpTre);
                                                values1.Add((int)bpTre);
                                            }
                                            else if (iCount > 0)
                                            {
                                                values1.Add((int)bpTre);
                                            }
                                        }
                                        plotAdded = iCount > 0;
                                    }

                                }
                            }

                        }

                        if (item.IdCombGr == combIdSel)
                        {
                            if(values1 != null && values1.Count() > 0)
                            {
                                // Interpolate and the median index arithmetic both assume
                                // ascending order.
                                values1.Sort();

                                // Calcular cuartiles, mediana, etc.
                                double q1Index = Math.Max(1, (values1.Count + 1) * 0.25);
                                // Quartile positions are 1-based: (n + 1) × 0.25 and (n + 1) ×
                                // 0.75, kept within 1 to n. For [2, 4, 6, 8] they are 1.25 and
                                // 3.75, so Q1 = 2.5 and Q3 = 7.5, and the median below is
                                // (4 + 6) / 2 = 5.
                                double q3Index = Math.Min(values1.Count, (values1.Count + 1) * 0.75);
                                double q1 = Interpolate(values1, q1Index);
                                double q3 = Interpolate(values1, q3Index);
                                double iqr = q3 - q1;
                                double factor = 1.5;
                                // Whiskers are the smallest and largest values inside the 1.5 ×
                                // IQR fences. With Q1 2.5 and Q3 7.5 the fences are −5 and 15, so
                                // every value of [2, 4, 6, 8] fits and the whiskers are 2 and 8.
                                // LastOrDefault returns 0 when no value passes.
                                double lowerWhisker = values1.FirstOrDefault(v => v >= q1 - factor * iqr);
                                double upperWhisker = values1.LastOrDefault(v => v <= q3 + factor * iqr);
                                double minValue = values1.Where(v => v >= q1 - factor * iqr).DefaultIfEmpty(q1).Min();
                                double maxValue = values1.Where(v => v <= q3 + factor * iqr).DefaultIfEmpty(q3).Max();
                                double medianCalc = values1.Count % 2 == 0 ? (values1[values1.Count / 2 - 1] + values1[values1.Count / 2]) / 2 : values1[values1.Count / 2];
                                // If Q1, Q3 and the upper whisker all come back as 0 while the
                                // lower whisker equals the median, the box is collapsed onto the
                                // median.
                                if (lowerWhisker == medianCalc && q1 == 0 && q3 == 0 && upperWhisker == 0)
                                {
                                    q1 = medianCalc;
                                    q3 = medianCalc;
                                    upperWhisker = medianCalc;
                                }
                                seriesBox.Items.Add(new BoxPlotItem((contBP - 1), lowerWhisker, q1, medianCalc, q3, upperWhisker));
                                nameAxis.ActualLabels.Add((contBP).ToString());
                            }
                            else
                            {
                                // A treatment without readings gets a NaN item, so the remaining
                                // boxes keep their category positions.
                                seriesBox.Items.Add(new BoxPlotItem((contBP - 1), double.NaN, double.NaN, double.NaN, double.NaN, double.NaN));
                                nameAxis.ActualLabels.Add((contBP).ToString());
                            }


                            contBP++;
                        }
                    }
                }
               
                LinearAxis horizontalAxis = new LinearAxis
                {
                    Position = AxisPosition.Bottom,
                };

                // Configurar colores y estilos de la serie
                seriesBox.Fill = OxyColors.Green;
                seriesBox.Stroke = OxyColors.Red;

                plotModel.Series.Add(seriesBox);
                plotModel.Axes.Add(nameAxis);
                plotModel.Axes.Add(valAxis);

                PlotModelGraph = new PlotModel();
                PlotModelGraph = plotModel;

                foreach (var annotation in textAnnotation)
                {
                    PlotModelGraph.Annotations.Add(annotation);
                }
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
            

            // Reads a 1-based fractional position from the sorted list by linear interpolation
            // between the two neighbouring values. A whole-number position returns that element
            // directly. A position that reaches before the first value or past the last one
            // returns 0. Example for [2, 4, 6, 8]: position 1.25 gives 2 + 0.25 × (4 − 2) = 2.5.
            double Interpolate(List<double> sortedValues, double position)
            {
                int index1 = (int)Math.Floor(position)-1;
                int index2 = (int)Math.Ceiling(position)-1;

                if (index1 == index2)
                {
                    return sortedValues[index1];
                }

                double fraction = position - (index1+1);
                if (index1 < 0 || index2 < 0 || index1 < 0 || sortedValues.Count <= index1 || sortedValues.Count <= index2)
                {
                    return 0;
                }
                return sortedValues[index1] + fraction * (sortedValues[index2] - sortedValues[index1]);
            }
        }

        /// <summary>
        /// Percentile by rounding the rank up: index ceil(p × (n − 1)). For five values and p =
        /// 0.25 that is index 1, the second value. Sorts the caller's list in place; an empty list
        /// throws.
        /// </summary>
        static double CalculatePercentile(List<double> values, double percentile)
        {
            // Ordenar la lista de valores
            values.Sort();

            // Calcular el índice del percentil
            int index = (int)Math.Ceiling(percentile * (values.Count - 1));

            // Devolver el valor en el índice calculado
            return values[index];
        }

        /// <summary>
        /// Finds the lowest and highest plot value for the selected combination, using the same sum
        /// or average as the grid. A plot's rows are pooled by PlotId, NumPlot and NumTreatment. A
        /// plot is visited once per row it has, which leaves the result unchanged. Example in
        /// average mode: plot A with readings 2 and 3 gives 2.5 and plot B with 6 gives 6, so
        /// ValueMin is 2.5 and ValueMax is 6. In sum mode they are 5 and 6.
        /// </summary>
        public async Task GetValueMaxMin()
        {
            if(combIdSel == 0)
            {
                combIdSel = idCombIni;
            }
            
            // The first plot with readings sets ValueMin outright, whatever ValueMin held before.
            bool valInit = false;
            foreach (CombinationsBD combm in listValueComb.OrderBy(x => x.PlotId))
            {
                if (combm.Combination.Contains("\"value\":}"))
                {
                    combm.Combination = (combm.Combination).Replace("\"value\":}", "\"value\":-1}");
                }

                if (combm.Combination.Contains("\"value\":,"))
                {
                    combm.Combination = (combm.Combination).Replace("\"value\":,", "\"value\":-1,");
                }

                JsonSerializerSettings sett = new JsonSerializerSettings
                {
                    Culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                };
                decimal? cellAVe = 0;
                long div = 0;
                foreach (CombinationsBD comb in listValueComb)
                {
                    if (combm.PlotId == comb.PlotId && combm.NumPlot == comb.NumPlot && combm.NumTreatment == comb.NumTreatment)
                    {
                        CombinationValue[] combValues = JsonConvert.DeserializeObject<CombinationValue[]>(comb.Combination, sett);
                        if (combValues != null && combValues.Count() > 0)
                        {
                            foreach (CombinationValue combV in combValues)
                            {
                                if (combV.Value >= 0 && combV.Id == combIdSel)
                                {
                                    if (combV.Missing != null && combV.Missing == true)
                                    {
                                        continue;
                                    }
                                    cellAVe = cellAVe + combV.Value;
                                    div++;
                                }
                            }
                        }
                    }

                }

                decimal valuesComb = 0;

                if (IconSumAve == "suma.png")
                {
                    if (cellAVe.Value != 0)
                    {
                        valuesComb = cellAVe.Value / (decimal)div;
                    }
                }
                else
                {
                    if (cellAVe.Value != 0)
                    {
                        valuesComb = cellAVe.Value;
                    }
                }
                // Plots without counted readings leave the bounds alone. A plot whose readings sum
                // to zero still counts as 0.
                if (div > 0)
                {
                    if (valuesComb < ValueMin || valInit == false)
                    {
                        ValueMin = Math.Round(valuesComb, 2);
                        valInit = true;
                    }
                    // A ValueMax of 0 counts as unset, so the next plot with readings overwrites
                    // it.
                    if (valuesComb > ValueMax || ValueMax == 0)
                    {
                        ValueMax = Math.Round(valuesComb, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the plot grid after the sum/average switch, using the values already in
        /// listValueComb, without reloading data or calling AddDataOrganims. Existing cells are
        /// cleared first. CreateDummyGrids must have run already: this method relies on the grid's
        /// row and column definitions and on the pList field that BoxplotCalculation reads.
        /// </summary>
        public async Task ChangeSumAve()
        {
            try
            {
                if (combIdSel == 0)
                {
                    combIdSel = idCombIni;
                }
                MainViewModel mainViewModel = MainViewModel.GetInstance();
                long numPlot = 0;
                long numTream = 0;
                long numColKey = 0;
                long numKey;
                numPlot = mainViewModel.TrialAssessments.Trial.NumPlots;
                numColKey = 0;

                if (mainViewModel.TrialAssessments.Trial.Plots != null)
                {
                    Plot[] plotList;
                    plotList = mainViewModel.TrialAssessments.Trial.Plots;
                    plotList = plotList.OrderBy(item => item.TreatNumber).ToArray();

                    if (plotList != null)
                    {
                        if (plotList.Length != 0)
                        {
                            long tIndex = plotList[0].TreatNumber;
                            foreach (Plot lisP in plotList)
                            {
                                if (lisP.TreatNumber != tIndex)
                                {
                                    break;
                                }

                                numColKey++;
                            }

                            numKey = plotList.Max(c => c.Block);
                            if (numKey > 0)
                            {
                                numColKey = numKey;
                            }

                            numTream = plotList.Max(item => item.ColumnNumber);
                            if (numTream == 0)
                            {
                                numTream = mainViewModel.TrialAssessments.Trial.Plots.Length / numColKey;
                            }
                        }
                    }

                }

                numPlot = numColKey;
                // The children are copied to a list before removal; removing items while
                // enumerating the live collection would throw.
                List<Microsoft.Maui.IView> listToRemove = new List<Microsoft.Maui.IView>(gridEditAnalys.Children);
                foreach (var child in listToRemove)
                {
                    gridEditAnalys.Children.Remove(child);
                }
                // This local shadows the pList field; BoxplotCalculation still reads the field.
                Plot[]? pList = null;
                if (mainViewModel.TrialAssessments.Trial != null && mainViewModel.TrialAssessments.Trial.Plots != null)
                {
                    if (mainViewModel.TrialAssessments.Trial.Plots.Count() > 0 && mainViewModel.TrialAssessments.Trial.Plots[0].ColumnNumber > 0)
                    {
                        pList = mainViewModel.TrialAssessments.Trial.Plots
                        .OrderBy(item => item.ColumnNumber).ThenByDescending(item => item.Number).ToArray();
                    }
                    else
                    {
                        pList = mainViewModel.TrialAssessments.Trial.Plots
                         .OrderBy(item => item.Number).ToArray();
                    }


                }

                ValueMin = 0;
                ValueMax = 0;
                BoxplotCalculation();

                await GetValueMaxMin();

                int difMax = (int)ValueMax - (int)ValueMin;
                difMax = difMax + 1;

                Color baseColor = SpecialG.Colors.Red;
                Color[] ListColors = InterpolateColors(SpecialG.Colors.White, baseColor, difMax);

                string[] hexColors = GetHexColors(ListColors);

                int cont = 0;
                for (int rows = 0; rows < numPlot; rows++)
                {
                    for (int cols = 0; cols < numTream; cols++)
                    {
                        string pl = "";
                        string tr = "";
                        string cellText = "-";
                        decimal? cellAVe = 0;
                        long div = 0;

                        if (pList != null && pList[rows] != null)
                        {
                            pl = pList[cont].Number.ToString();
                            tr = pList[cont].TreatNumber.ToString();

                            List<CombinationsBD> listfind = listValueComb.FindAll(x => x.NumPlot == pList[cont].Number && x.NumTreatment == pList[cont].TreatNumber);

                            if (listfind != null)
                            {
                                foreach (CombinationsBD itemComb in listfind)
                                {
                                    if (itemComb.Combination.Contains("\"value\":}"))
                                    {
                                        itemComb.Combination = (itemComb.Combination).Replace("\"value\":}", "\"value\":-1}");
                                    }

                                    if (itemComb.Combination.Contains("\"value\":,"))
                                    {
                                        itemComb.Combination = (itemComb.Combination).Replace("\"value\":,", "\"value\":-1,");
                                    }

                                    JsonSerializerSettings sett = new JsonSerializerSettings
                                    {
                                        Culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
                                    };
                                    CombinationValue[] combValues = JsonConvert.DeserializeObject<CombinationValue[]>(itemComb.Combination, sett);
                                    if (combValues != null && combValues.Count() > 0)
                                    {
                                        foreach (CombinationValue combV in combValues)
                                        {
                                            if (combV.Id == combIdSel && combV.Value >= 0)
                                            {
                                                if (combV.Missing != null && combV.Missing == true)
                                                {
                                                    continue;
                                                }

                                                cellAVe = cellAVe + combV.Value;
                                                div++;
                                            }
                                        }

                                        if (div > 0)
                                        {
                                            cellText = cellAVe.ToString();
                                        }
                                    }
                                    else
                                    {
                                        cellText = "-";
                                    }

                                    if (IconSumAve == "suma.png")
                                    {
                                        if (cellAVe != 0)
                                        {
                                            decimal kk = cellAVe.Value / div;
                                            kk = Math.Round(kk, 2);
                                            cellText = kk.ToString("0.##");
                                        }
                                    }
                                    else
                                    {
                                        if (cellAVe != 0)
                                        {
                                            decimal kk = cellAVe.Value;
                                            kk = Math.Round(kk, 2);
                                            cellText = kk.ToString("0.##");
                                        }
                                    }
                                }
                            }


                        }

                        string colorHex = "F2F2F2";

                        if (difMax > 1)
                        {
                            if ((double)cellAVe.Value == 0)
                            {
                                colorHex = hexColors[0];
                            }
                            else
                            {
                                if (IconSumAve == "suma.png")
                                {
                                    colorHex = hexColors[(int)(cellAVe / div).Value - (int)ValueMin];
                                }
                                else
                                {
                                    colorHex = hexColors[(int)cellAVe.Value - (int)ValueMin];
                                }
                            }
                        }

                        Color colorTxt = SpecialG.Colors.Black;
                        if (colorHex.Contains("#FFFF0") || colorHex.Contains("#FFFF1") || colorHex.Contains("#FFFF2") || colorHex.Contains("#FFFF3") || colorHex.Contains("#FFFF4")
                            || colorHex.Contains("#FFFF5") || colorHex.Contains("#FFFF6") || colorHex.Contains("#FFFF7") || colorHex.Contains("#FFFF8") || colorHex.Contains("#FFFF9"))
                        {
                            colorTxt = SpecialG.Colors.White;
                        }

                        FormattedString formattedString = new FormattedString();
                        formattedString.Spans.Add(new Span { Text = pl + "-" + tr, FontAttributes = FontAttributes.Bold });
                        formattedString.Spans.Add(new Span { Text = "\n" });
                        formattedString.Spans.Add(new Span { Text = cellText, TextColor = colorTxt });

                        var switchDailylabel = new Label
                        {
                            FormattedText = formattedString,
                            BackgroundColor = Color.FromArgb(colorHex),
                            TextColor = colorTxt,
                            Padding = 5,
                            FontSize = 12,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.Fill,
                            HorizontalOptions = LayoutOptions.Fill
                        };

                        string tittleAlert = "Plot: " + pList[cont].Number.ToString();
                        string alertText = "Column: " + pList[cont].ColumnNumber.ToString() + ", Block: " + pList[cont].Block.ToString() + "\nTreatment: " + pList[cont].TreatNumber.ToString() + "\nRating: " + cellText;
                        switchDailylabel.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(() => Application.Current.MainPage.DisplayAlert(tittleAlert, alertText, "Accept"))
                        });

                        if (pList[cont].Block != 0 && pList[cont].ColumnNumber != 0)
                        {
                            long maxRow = pList.Max(c => c.Block);
                            gridEditAnalys.Add(switchDailylabel, int.Parse(pList[cont].ColumnNumber.ToString()) - 1, int.Parse((maxRow - pList[cont].Block).ToString()));
                            
                        }
                        else
                        {
                            gridEditAnalys.Add(switchDailylabel, cols, rows);
                        }
                        cont++;
                    }
                }
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }            
        }


        /// <summary>
        /// AddDataOrganims is not awaited; its exceptions end up in the discarded task, not in this
        /// catch.
        /// </summary>
        public void EditAssessmentViewNew()
        {

            try
            {
                string userN = Preferences.Get("LastUserName", "");
                bool eDate = Assesment.User == userN;
                AddDataOrganims(false, eDate, Assesment.EvNumber, 0, 0, 0);
            }catch(Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }


        }

        /// <summary>
        /// Toggles notes visibility. The date stays editable only for assessments dated today or
        /// later. AddDataOrganims is not awaited.
        /// </summary>
        public async Task GoNotesCommand()
        {

            var userN = Preferences.Get("LastUserName", "");
            var eDate = true;

            if (Assesment.EvDate.Date < DateTime.Now.Date)
            {
                eDate = false;
            }

            AddDataOrganims(!DateAssessment.VisibleNotas, eDate, Assesment.EvNumber , 0 , 0, 0);
        }

        public async Task ShowMessageComm()
        {

            await Application.Current.MainPage.DisplayAlert("Warning", "Updating is pending in the server", "Accept");
        }

        /// <summary>
        /// The icon is switched before ChangeSumAve because the redraw reads IconSumAve to choose
        /// between sum and average. ChangeSumAve is not awaited.
        /// </summary>
        public async Task goSumAve()
        {
            if (IconSumAve == "suma.png") {
                IconSumAve = "ic_media.png";
                ChangeSumAve();

            } else {
                IconSumAve = "suma.png";
                ChangeSumAve();
            }

            return;
        }

        /// <summary>
        /// The box plot is recomputed only when switching to it; switching back shows the existing
        /// grid.
        /// </summary>
        public async Task goBoxPlot()
        {
            if(IconBoxGrap == "ic_boxplot")
            {
                IconBoxGrap = "ic_grid";
                IsVisibleGraf = false;
                IsVisibleBox = true;
                BoxplotCalculation();
            }
            else
            {
                IconBoxGrap = "ic_boxplot";
                IsVisibleGraf = true;
                IsVisibleBox = false;
            }
        }

        /// <summary>
        /// combIdSel must be set before CreateDummyGrids, whose box plot and value range read it.
        /// The redraw is not awaited.
        /// </summary>
        public async Task GoSelectCode(long combId)
        {
            combIdSel = combId;
            CreateDummyGrids(combId);
        }

        private async Task SaveAssessmentsToDB()
        {
        }

        /// <summary>
        /// Sends an assessment edit and returns whether the server accepted it. Every failure path
        /// saves the edit locally with a final argument of true; only after the server accepts it
        /// is it saved with false. The comment field is sent only when it is not null.
        /// </summary>
        public async Task<bool> goSaveAssessmentUp(long idAssess, string evNumber, DateTime evDate, string comment)
        {
            try
            {
                string url = Application.Current.Resources["UrlAPI"].ToString();

                if (!await this.apiService.CheckConnectionAsync(url))
                {
                    await App.Current.MainPage.DisplayAlert("App is working offline", "Indications cannot be changed", "Accept");
                    await dataService.UpdateAssessment(idAssess, evNumber, evDate, comment, true);
                    IsRunning = false;
                    IsEnable = false;
                    return false;
                }

                if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
                {
                    string url2 = Application.Current.Resources["UrlAPI"].ToString();
                    string pref2 = Application.Current.Resources["PrefAPI"].ToString();
                    string userN = Preferences.Get("LastUserName", "");
                    string passW = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

                    await MainViewModel.GetInstance().Login.GetCookiesAsync(url2, pref2, "/auth/login/", userN, passW);
                    System.Uri myUri = new System.Uri(url2 + pref2 + "/auth/login/");
                    IEnumerable<Cookie> myCookies = MainViewModel.GetInstance().cookies.GetCookies(myUri).Cast<Cookie>();
                }

                HttpContent assessmentId = new StringContent(idAssess.ToString());
                HttpContent ev_number = new StringContent(evNumber);
                HttpContent ev_date = new StringContent(evDate.ToString("yyyy-MM-dd"));
                HttpContent comment2 = new StringContent("");
                if (comment != null)
                {
                    comment2 = new StringContent(comment);
                }

                var apiService = DependencyService.Get<IApiService>();
                MultipartFormDataContent requestContent = new MultipartFormDataContent();
                requestContent.Add(assessmentId, "assessment");
                requestContent.Add(ev_number, "ev_number");
                requestContent.Add(ev_date, "ev_date");
                if (comment != null)
                {
                    requestContent.Add(comment2, "comment");
                }
                
                Response response = (await _restClientService.PostAsync<Response>("/edit/assessment/", requestContent)).Entity;

                if (!response.success)
                {
                    await App.Current.MainPage.DisplayAlert("App is working offline", "Changes have not been saved in the SelraVan server", "Accept");
                    await dataService.UpdateAssessment(idAssess, evNumber, evDate, comment, true);
                    IsRunning = false;
                    IsEnable = false;
                    await Application.Current.MainPage.DisplayAlert("Error edit assessment", "Fail in the update try again", "ACCEPT");
                    IsRunning = false;
                    IsEnable = false;
                    return false;
                }
                await dataService.UpdateAssessment(idAssess, evNumber, evDate, comment, false);
                return true;
            }
            catch(Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("App is working offline", "Indications cannot be changed", "Accept");
                IsRunning = false;
                IsEnable = false;

                await dataService.UpdateAssessment(idAssess, evNumber, evDate, comment, true);
                Crashes.TrackError(ex);
                return false;
            }
            
        }

        /// <summary>
        /// Sends one set of image-less ratings for a plot and sample. A rejection whose error text
        /// says the combination does not belong to the assessment gets its own message. Every
        /// failure returns false and clears the busy flags.
        /// </summary>
        public async Task<bool> goSaveCombinationUp(CombinationsBD combination)
        {
            try
            {
                string url = Application.Current.Resources["UrlAPI"].ToString();

                if (!await this.apiService.CheckConnectionAsync(url))
                {
                    await App.Current.MainPage.DisplayAlert("App is working offline", "Indications cannot be changed", "Accept");
                    IsRunning = false;
                    IsEnable = false;
                    return false;
                }

                if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
                {
                    string url2 = Application.Current.Resources["UrlAPI"].ToString();
                    string pref2 = Application.Current.Resources["PrefAPI"].ToString();
                    string userN = Preferences.Get("LastUserName", "");
                    string passW = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

                    await MainViewModel.GetInstance().Login.GetCookiesAsync(url2, pref2, "/auth/login/", userN, passW);
                    System.Uri myUri = new System.Uri(url2 + pref2 + "/auth/login/");
                    IEnumerable<Cookie> myCookies = MainViewModel.GetInstance().cookies.GetCookies(myUri).Cast<Cookie>();
                }
                HttpContent assessmentId = new StringContent(combination.AssessmentId.ToString());
                HttpContent plotId = new StringContent(combination.PlotId.ToString());
                HttpContent numberS = new StringContent(combination.NumSample.ToString());
                HttpContent partRatedId = new StringContent(combination.PartRateId.ToString());
                HttpContent comb = new StringContent(combination.Combination);

                var apiService = DependencyService.Get<IApiService>();
                MultipartFormDataContent requestContent = new MultipartFormDataContent();
                requestContent.Add(assessmentId, "assessment");
                requestContent.Add(plotId, "plot");
                requestContent.Add(numberS, "number");
                requestContent.Add(partRatedId, "part_rated");
                requestContent.Add(comb, "combinations");


                Response response = (await _restClientService.PostAsync<Response>("/edit/evaluation/", requestContent)).Entity;

                if (!response.success)
                {
                    if (response.errors == "Error. The combination does not belong to the assessment.")
                    {
                        await Application.Current.MainPage.DisplayAlert("Error combination update", "Assessment combination ID is not valid for this Assessment", "ACCEPT");
                        IsRunning = false;
                        IsEnable = false;
                        return false;
                    }
                    else
                    {
                        IsRunning = false;
                        IsEnable = false;

                        await Application.Current.MainPage.DisplayAlert("Error edit assessment", "Fail in the enter visual evaluations without images, try again", "ACCEPT");
                        IsRunning = false;
                        IsEnable = false;

                        return false;
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("App is working offline", "Indications cannot be changed", "Accept");
                IsRunning = false;
                IsEnable = false;

                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the trial whose id matches, or null. Trials are first sorted by latest
        /// assessment date, newest first, then by id.
        /// </summary>
        private async Task<Trial> LoadTrialIdFromAPI(double trialId)
        {
            string path = "/info/trials/";
            path = path + "?trial=" + trialId.ToString();
            TrialResponse ListTrial = (await _restClientService.GetAsync<TrialResponse>(path)).Entity;

            Response response = new Response
            {
                IsSuccess = true,
                Result = ListTrial,
            };

            if (!response.IsSuccess)
            {
                await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Accept");
                return null;
            }
            TrialResponse myListTrialResponse = (TrialResponse)response.Result;
            Trial itemTrial = new Trial();

            myListTrialResponse.Trials = myListTrialResponse.Trials.OrderByDescending(t => (t.Latest_assessment_date_ignoring_samples.Date.Ticks, t.Id)).ToList();

            foreach (Trial trial in myListTrialResponse.Trials)
            {
                if (trial.Id == trialId)
                {
                    return trial;
                }
            }

            return null;
        }

        private async Task<List<Sample>> LoadSamplesFromBD()
        {
            List<Sample> samples = new List<Sample>();
            samples = await dataService.GetSamplesBD(this.trial.Id, Assesment.Id);

            return samples;
        }

        /// <summary>
        /// Flattens every combination of the assessment into DataCombination, sorted by id. Unlike
        /// AddDataOrganims, Size here keeps "None" bounds. Use is the first letter of the value, or
        /// "?" when it is missing. Runs synchronously, and errors are logged.
        /// </summary>
        public Task addDataOrganimsComb(string namePR)
        {
            SuuPR = namePR;
            List<EditCombination> comb = new List<EditCombination>();
            try
            {
                foreach (Crop crop in Assesment.Crops)
                {
                    foreach (Organism organism in crop.Organisms)
                    {
                        foreach (Combination combi in organism.Combinations)
                        {
                            EditCombination ec = new EditCombination
                            {
                                Id = combi.Id,
                                Organism = organism.OrganismType.Name,
                                RatingType = combi.RatingType.Code,
                                Meethod = combi.EvalMethodType.Name,
                                Class = combi.Class == null ? "1" : combi.Class,
                                Rated = combi.PartRated.PartRatedCode.Code,
                            };

                            ec.Rated = combi.PartRated.PartRatedCode.Code;

                            ec.PhotoType = combi.PartRated.PhotoType.Code;

                            if ((organism.GsFrom != null && organism.GsFrom != "") || (organism.GsTo != null && organism.GsTo != ""))
                            {
                                ec.Size = " " + organism.GsFrom + "-" + organism.GsTo;
                            }
                            else
                            {
                                ec.Size = "";
                            }

                            ec.Name = combi.PartRated.Name;
                            ec.Entrytext = "";
                            ec.Use = "";
                            if (combi.Use != null)
                            {
                                ec.Use = combi.Use.Substring(0, 1);
                            }
                            else
                            {
                                ec.Use = "?";
                            }

                            comb.Add(ec);
                        }
                    }

                }

                this.DataCombination = comb.OrderBy(c => c.Id).ToList();
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Like the other loaders below, this shows a message and returns null on error, and its
        /// caller then returns without opening the picker.
        /// </summary>
        private async Task<List<Indications>> LoadOrganismIndicationFromAPI()
        {
            try
            {
                string path1 = "/info/organism_indications/";
                OrganismIndicationResponse ListOrganismIndications = (await _restClientService.GetAsync<OrganismIndicationResponse>(path1)).Entity;

                Response response = new Response
                {
                    IsSuccess = true,
                    Result = ListOrganismIndications,
                };

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Accept");
                    return null;
                }
                OrganismIndicationResponse myListOrganismIndicationsResponse = (OrganismIndicationResponse)response.Result;

                return myListOrganismIndicationsResponse.Indications;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error read indication", "Try again later", "Accept");
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return null;
            }

        }

        private async Task<List<OrganismValue>> LoadOrganismFromAPI()
        {
            try
            {
                string path2 = "/info/organism_codes/";
                path2 = path2 + "?indication=" + IdIndication.ToString() + "&crop=" + IdCrop.ToString();
                OrganismResponse ListOrganims = (await _restClientService.GetAsync<OrganismResponse>(path2)).Entity;

                Response response = new Response
                {
                    IsSuccess = true,
                    Result = ListOrganims,
                };

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Accept");
                    return null;
                }
                OrganismResponse myListOrganismResponse = (OrganismResponse)response.Result;

                return myListOrganismResponse.Organism_Codes;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error read indication", "Try again later", "Accept");
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return null;
            }
        }

        private async Task<List<OrganismTypeValue>> LoadOrganismTypeFromAPI()
        {
            try
            {
                string path3 = "/info/organism_types/";
                path3 = path3 + "?organism_code=" + this.IdOrganismoCode.ToString();
                OrganismTypeResponse ListOrganisms = (await _restClientService.GetAsync<OrganismTypeResponse>(path3)).Entity;

                Response response = new Response
                {
                    IsSuccess = true,
                    Result = ListOrganisms,
                };

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Accept");
                    return null;
                }
                OrganismTypeResponse myListOrganismTypeResponse = (OrganismTypeResponse)response.Result;

                return myListOrganismTypeResponse.Organisms;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error read orgnisms type", "Try again later", "Accept");
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return null;
            }
        }

        private async Task<List<RatingTypeValue>> LoadRatingTypesFromAPI()
        {
            try
            {
                string path4 = "/info/rating_types/";
                path4 = path4 + "?organism_code=" + this.IdOrganismoCode.ToString();
                RatingTypeResponse ListRatingT = (await _restClientService.GetAsync<RatingTypeResponse>(path4)).Entity;

                Response response = new Response
                {
                    IsSuccess = true,
                    Result = ListRatingT,
                };

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Accept");
                    return null;
                }
                RatingTypeResponse myListRatingTypeResponse = (RatingTypeResponse)response.Result;

                return myListRatingTypeResponse.Rating_types;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error read rating type", "Try again later", "Accept");
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return null;
            }
        }

        private async Task<List<EvaluationMethodTypes>> LoadCalcMethodFromAPI()
        {
            try
            {
                string path5 = "/info/eval_method_types/";
                path5 = path5 + "?organism_code=" + this.IdOrganismoCode.ToString() + "&rating_type=" + this.IdRatingType.ToString();
                EvaluationMethodTypeResponse EMResponse = (await _restClientService.GetAsync<EvaluationMethodTypeResponse>(path5)).Entity;

                Response response = new Response
                {
                    IsSuccess = true,
                    Result = EMResponse,
                };

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Accept");
                    return null;
                }
                EvaluationMethodTypeResponse ListEM = (EvaluationMethodTypeResponse)response.Result;

                return ListEM.Evaluation_method_types;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error read Evaluation Method Type", "Try again later", "Accept");
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return null;
            }
        }

        private async Task<List<PhotoTypes>> LoadPhotoTypesFromAPI()
        {
            try
            {
                string path6 = "/info/photo_types/";
                PhotoTypesResponse ListPhoto = (await _restClientService.GetAsync<PhotoTypesResponse>(path6)).Entity;

                Response response = new Response
                {
                    IsSuccess = true,
                    Result = ListPhoto,
                };

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Accept");
                    return null;
                }
                PhotoTypesResponse myListPhotoResponse = (PhotoTypesResponse)response.Result;

                return myListPhotoResponse.Photo_types;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error read Photo Types", "Try again later", "Accept");
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return null;
            }
        }

        private async Task<List<PartRatedCodes>> LoadPartRatesCodesFromAPI()
        {
            try
            {
                string path7 = "/info/part_rated_codes/";
                path7 = path7 + "?photo_type=" + this.IdPhotoTypes.ToString();
                PartRatesCodesResponse ListPartRate = (await _restClientService.GetAsync<PartRatesCodesResponse>(path7)).Entity;

                Response response = new Response
                {
                    IsSuccess = true,
                    Result = ListPartRate,
                };

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Accept");
                    return null;
                }
                PartRatesCodesResponse ListPart = (PartRatesCodesResponse)response.Result;

                return ListPart.Part_rated_codes;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error read Part Rated Codes", "Try again later", "Accept");
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Besides returning the matching server assessment, this copies its crops and parts rated
        /// onto the current Assesment.
        /// </summary>
        private async Task<Assesment> GetAssessment(long idTrial, long idAssessment)
        {
            string path4 = "/info/assessments/";
            path4 = path4 + "?trial_id=" + idTrial.ToString();
            TrialAssesment ListAssessment = (await _restClientService.GetAsync<TrialAssesment>(path4)).Entity;

            Response response = new Response
            {
                IsSuccess = true,
                Result = ListAssessment,
            };

            if (!response.IsSuccess)
            {
                return null;
            }
            TrialAssesment data = (TrialAssesment)response.Result;
            //Itera sobre cada Assesment
            foreach (Assesment item in data.Trial_assessments)
            {
                if (item.Id == idAssessment)
                {
                    this.Assesment.Crops = item.Crops;
                    this.Assesment.PartsRated = item.PartsRated;
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Shares the login cookie container so the request carries the session. The result is only
        /// logged.
        /// </summary>
        private async Task CallAlgorithms(string idAssessment)
        {
            string url = Application.Current.Resources["UrlAPI"].ToString();
            string prefix = Application.Current.Resources["PrefAPI"].ToString();
            MultipartFormDataContent requestContent = new MultipartFormDataContent();
            HttpContent assessment = new StringContent(idAssessment);
            requestContent.Add(assessment, "assessment");

            var handler = new HttpClientHandler { UseCookies = true };
            handler.CookieContainer = MainViewModel.GetInstance().cookies;
            Response response = await ApiService.GetListAsync<Response>(url, prefix, "/act/launch_algorithms_calls/", requestContent, handler);
            if (!response.IsSuccess)
            {
                System.Console.WriteLine("Error launch_algorithms_calls");
                return;
            }

            System.Console.WriteLine("launch_algorithms_calls is ok");
            return;

        }
    }
}
