/*
 * Backs the trial list screen: it loads trials from the REST API or the local database, filters
 * them and exposes the result as Training for binding. The filter and visibility choices live in
 * Preferences. The constructor restores them, and the Popup properties hold pending popup edits
 * until GoButCommand or GoButCommandType copies them into the live Visible and Is flags.
 * LoadTrials is the central path: it reloads from the API when Trials is still null or a reload is
 * forced, otherwise from the database, then rebuilds Training. While it runs, IconFind and
 * IconFilter are empty and the search toggle, filter popup, delete and upload commands return
 * early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Rest;
using MiroLix.Models;
using MiroLix.Models.Http;
using MiroLix.ViewModels.Settings;
using MiroLix.Views.Settings;
using Android.Content.PM;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Mopups.Services;
using Newtonsoft.Json;
using static MiroLix.Views.TrialsPage;
using DevicePlatform = Microsoft.Maui.Devices.DevicePlatform;

namespace MiroLix.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand. Most setters raise PropertyChanged only when the
    /// value changes, while Training, PageTitle and UpdateList raise it on every call.
    /// </summary>
    public class TrialsViewModel : INotifyPropertyChanged
    {
        #region Attributes
        private ApiService apiService;
        /// <summary>
        /// Holds the full list as loaded from the API or the database, sorted with favourites
        /// first; training holds the subset that passes the current filters and is what the view
        /// shows through Training.
        /// </summary>
        private List<Trial> trials;
        private List<Trial> training;
        private List<Trial> assessment;
        private bool isRefreshing;
        private bool isVisibleSearch;
        private int contNumPlots;
        /// <summary>
        /// Visibility flags for the seven indication groups. Each is persisted under 'Visible' plus
        /// its letter, and the enabled ones make up the indications query that LoadTrialFromAPI
        /// sends.
        /// </summary>
        private bool visibleD, visibleH, visibleF, visibleI, visibleP, visibleS, visibleV;
        /// <summary>
        /// Decide which trial Use values ('TRAINING', 'ASSESSMENT', 'MIXED') pass the list filters;
        /// persisted under IsTraining, IsAssessment and IsMixed.
        /// </summary>
        private bool isTraining, isAssessment, isMixed;
        private DataService dataService;
        /// <summary>
        /// Pending checkbox state for the indication popup: FilterTrial copies the live Visible
        /// flags in, and GoButCommand copies them back to the Visible flags and to Preferences.
        /// </summary>
        public bool popupD, popupH, popupF, popupI, popupP, popupS, popupV;

        public string Title;

        string _search;
        string _filterIcon;
        public string _iconFind;
        /// <summary>
        /// _iconFind and _iconFilter also act as a busy flag: LoadTrials sets both to an empty
        /// string while it runs, and several commands return early while they are empty.
        /// </summary>
        public string _iconFilter;
        /// <summary>
        /// _searchCommand and _settingsCommand are created once and reused; most other command
        /// getters build a new Command on every read.
        /// </summary>
        private ICommand _searchCommand;
        private Command _settingsCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bound search text; the setter only notifies. SearchCommand filters with its own
        /// parameter, and goSeeSearch, LoadTrials and GoTrialSheet clear this text.
        /// </summary>
        public string Search
        {
            set
            {
                if (_search != value)
                {
                    _search = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Search)));
                }
            }
            get
            {
                return _search;
            }
        }
        public ICommand SearchCommand
        {
            get
            {
               
                // Filters the in-memory trials by the text passed as the command parameter, not by
                // the Search property. A trial matches when any crop, any organism, its title or
                // its code contains the text, compared after ToUpper; for example 'whe' matches
                // the crop 'Wheat'. A null text keeps every trial. Matches must also have an
                // enabled Use type, and favourites and the protocol and number entries are not
                // applied here.
                return (_searchCommand) ?? (_searchCommand = new Command<string>((text) =>
                {
                  
                    // Nothing happens until trials has been loaded at least once.
                    if (trials != null)
                    {

                        List<Trial> auxList = new List<Trial>();
                        foreach (var item in trials)
                        {
                            if (text != null)
                            {
                                bool crop = false;
                                foreach (var itemCrop in item.Crops)
                                {
                                    if (itemCrop.ToUpper().Contains(text.ToUpper()))
                                    {
                                        crop = true;
                                        break;
                                    }
                                }
                                bool organism = false;
                                foreach (var itemOrganism in item.Organisms)
                                {
                                    if (itemOrganism.ToUpper().Contains(text.ToUpper()))
                                    {
                                        organism = true;
                                        break;
                                    }
                                }
                                bool title = false;
                                if (item.Title.ToUpper().Contains(text.ToUpper()))
                                {
                                    title = true;
                                }
                                bool code = false;
                                if (item.Code.ToUpper().Contains(text.ToUpper()))
                                {
                                    code = true;
                                }
                                if (!code && !title && !organism && !crop)
                                {
                                    continue;
                                }
                            }
                            // Gives a missing favourite icon its default and recomputes the
                            // border: '#ffffbf' when the latest assessment date equals today,
                            // '#ffffff' otherwise.
                            if (item.IconFavorite == null)
                            {
                                item.IconFavorite = "favorite_off.png";
                            }
                            if (item.Latest_assessment_date_ignoring_samples_until_today == DateTime.Now.Date)
                            {
                                item.ColorBorder = "#ffffbf";
                            }
                            else
                            {
                                item.ColorBorder = "#ffffff";
                            }
                            // A trial whose Use is none of the three listed values is never added.
                            if (item.Use == "TRAINING" && isTraining)
                            {
                                auxList.Add(item);
                            }
                            if (item.Use == "ASSESSMENT" && isAssessment)
                            {
                                auxList.Add(item);
                            }
                            if (item.Use == "MIXED" && isMixed)
                            {
                                auxList.Add(item);
                            }

                        }
                        // Only the shown list is replaced; the unfiltered trials list stays as it
                        // was, so a new search starts again from all loaded trials.
                        Training = auxList;
                    }
                }));
            }
        }
        public ICommand commVersion
        {
            get
            {
                return new Command(SeeVersion);
            }
        }
        /// <summary>
        /// Each of these command properties returns a new Command on every read and wraps an async
        /// method in an async lambda, so running the command starts the work without waiting for it
        /// to finish.
        /// </summary>
        public ICommand commLogout
        {
            get
            {
                return new Command(async () => await GoLogout());
            }
        }
        public ICommand commDelete
        {
            get
            {
                return new Command(async () => await GoDelete());
            }
        }
        public ICommand commUpload
        {
            get
            {
                return new Command(async () => await GoUpload());
            }
        }
        public ICommand commUploadGeneralViews
        {
            get
            {
                return new Command(async () => await GoUploadGeneralViews2());
            }
        }
        public ICommand commRemoteFilter
        {
            get
            {
                return new Command(async () => await GoRemoteFilter());
            }
        }
        public ICommand commSetting
        {
            get
            {
                return new Command(async () => await GoSetting());
            }
        }
        public ICommand commDonwloadBD
        {
            get
            {
                return new Command(async () => await goDonwloadBD());
            }
        }
        public ICommand comPredefinedEvaluations
        {
            get
            {
                return new Command(async () => await GetPredefinedEvaluations());
            }
        }
       

        public ICommand commRefresh
        {
            get
            {
                return new Command(async () => await GoRefresh(true));
            }
        }
        public ICommand SearchTrials => new Command(GoSearchTrials);
        public ICommand seeSearch
        {
           
            get
            {
                return new Command(goSeeSearch);
            }
        }
        public ICommand GoFilterType
        {
            get
            {
                return new Command(goFilterType);
            }
        }
        public ICommand ButCommand
        {
            get
            {
                return new Command(async () => await GoButCommand());
            }

        }
        public ICommand commBack
        {
            get
            {
                return new Command(async () => await ExitApp());
            }
        }
        /// <summary>
        /// Shows the overflow action sheet and acts on the exact button text, so the labels passed
        /// to the sheet and the case labels must stay identical. A null or 'Cancel' result does
        /// nothing. Settings and Version run synchronously; the other choices are awaited.
        /// </summary>
        private async Task MenuSecundary()
        {
            var result = await PageExtensions.CustomDisplayActionSheet(Application.Current.MainPage, null, "Cancel", null,
               "Settings", "Download database", "Upload All", "Delete All", "Version", "Logout");

            if (result == null || result == "Cancel")
            {
                return;
            }
            switch (result)
            {
                case "Settings":
                    SettingsCommandExecute();
                    break;
                case "Download database":
                    await goDonwloadBD();
                    break;
                case "Upload All":
                    await GoUpload();
                    break;
                case "Delete All":
                    await GoDelete();
                    break;
                case "Version":
                    SeeVersion();
                    break;
                case "Logout":
                    await GoLogout();
                    break;

            }
        }
         public ICommand comMenu
        {

            get
            {
                return new Command(async () => await MenuSecundary());
            }

        }
        /// <summary>
        /// Asks for confirmation, then ends the app by killing its own Android process. Any other
        /// answer, including dismissing the sheet, leaves the app running.
        /// </summary>
        private async Task ExitApp()
        {
            // An empty button array is passed, and the result is compared with the exact 'EXIT'
            // label given in the same call.
            var result2 = await PageExtensions.CustomDisplayActionSheet(Application.Current.MainPage, "Do you want to exit the application?", "CANCEL", "EXIT", new string[] { });
            if (result2 == "EXIT")
            {
                var process = Android.OS.Process.MyPid();
                Android.OS.Process.KillProcess(process);
            }
        }


        /// <summary>
        /// Confirms the indication popup: copies each Popup flag into its Visible flag and saves it
        /// as 'True' or 'False' (bool.ToString), which Boolean.Parse in the constructor reads back
        /// regardless of case. It does not reload the trials itself, so the new indications reach
        /// the API query on the next API load.
        /// </summary>
        public async Task GoButCommand()
        {
            VisibleD = popupD;
            VisibleH = this.PopupH;
            VisibleF = PopupF;
            VisibleI = PopupI;
            VisibleP = PopupP;
            VisibleS = PopupS;
            VisibleV = PopupV;
            Preferences.Set("VisibleD", popupD.ToString());
            Preferences.Set("VisibleH", popupH.ToString());
            Preferences.Set("VisibleF", popupF.ToString());
            Preferences.Set("VisibleI", popupI.ToString());
            Preferences.Set("VisibleP", popupP.ToString());
            Preferences.Set("VisibleS", popupS.ToString());
            Preferences.Set("VisibleV", popupV.ToString());
        }

        //COMMANDS for Settinng
        public ICommand SettingsCommand
        {
            // Created on first read and cached, so bindings that read it again get the same
            // command.
            get
            {
                if (_settingsCommand == null)
                {
                    _settingsCommand = new Command(SettingsCommandExecute);
                }
                return _settingsCommand;
            }
        }
        /// <summary>
        /// Resolves the settings page and its view model from the service container, calls Init
        /// when the view model derives from BaseViewModel, then binds and pushes the page. If
        /// either service is missing nothing happens. PushAsync is not awaited, so the catch only
        /// records exceptions raised before that call returns.
        /// </summary>
        private void SettingsCommandExecute()
        {
           
            try
            {
                var currentPage = ServiceHelper.GetService<AppSettingsView>();
                var viewModel = ServiceHelper.GetService<AppSettingsViewModel>();

                if (currentPage != null && viewModel != null)
                {
                    var initializableServ = viewModel as BaseViewModel;
                    initializableServ?.Init();

                    currentPage.BindingContext = viewModel;
                    Application.Current.MainPage.Navigation.PushAsync(currentPage);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        //COMMANDS for Delete Filters
        public ICommand DeleteFilterNumber
        {
            get
            {
                return new Command(async () => await GoDeleteFilterNumber());
            }
        }
        /// <summary>
        /// Clears only the entry text. The saved filter changes when GoButCommandType persists it,
        /// and GoButCancelCommand restores the saved value instead.
        /// </summary>
        public async Task GoDeleteFilterNumber()
        {
            
            EntryNumber = "";

        }
        public ICommand DeleteFilterProtocol
        {
            get
            {
                return new Command(async () => await GoDeleteFilterProtocol());
            }
        }
        public async Task GoDeleteFilterProtocol()
        {
            EntryProtocol = "";

        }

        //COMMANDS for filters by organism type
        public ICommand ButCommandType
        {
            get
            {
                return new Command(async () => await GoButCommandType());
            }
        }
        /// <summary>
        /// Validates and applies the use-type popup. Each space-separated group in the two entries
        /// must be exactly three characters long: '101 205' passes, '101 20' fails on '20'. Only
        /// the length is tested, so any three characters pass. On failure an alert is shown and
        /// nothing is applied or saved.
        /// </summary>
        public async Task GoButCommandType()
        {
            if (EntryProtocol != null && EntryProtocol.Length > 0)
            {
                // Splits on single spaces, so consecutive or trailing spaces create empty groups,
                // and those fail the three-character test.
                string[] lProtocol = EntryProtocol.Split(' ');
                if (lProtocol.Any(group => group.Length != 3))
                {
                    await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Incorrect protocol format", "You have to enter groups of 3 digits", "Accept");

                    return;
                }
            }
            if (EntryNumber != null && EntryNumber.Length > 0)
            {
                string[] lnumber = EntryNumber.Split(' ');
                if (lnumber.Any(group => group.Length != 3))
                {
                    await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Incorrect number format", "You have to enter groups of 3 digits", "Accept");

                    return;
                }
            }

            // Copies the pending popup choices into the live filters and persists them together
            // with both entries.
            IsTraining = PopupTraining;
            IsMixed = PopupMixed;
            IsAssessment = PopupAssessment;
            Preferences.Set("IsAssessment", IsAssessment.ToString());
            Preferences.Set("IsTraining", IsTraining.ToString());
            Preferences.Set("IsMixed", IsMixed.ToString());
            Preferences.Set("EntryProtocol", EntryProtocol);
            Preferences.Set("EntryNumber", EntryNumber);
            // Clearing Training first makes the view drop the old list and the title lose its
            // count while the reload runs.
            Training = null;
            await TryPopAsyncMopupService();
            // The filter icon shows the 'off' image only when all three use types are on and both
            // entries are empty; any narrowing switches it to 'ic_filter_s.png'.
            if (IsAssessment && IsTraining && IsMixed && ((EntryProtocol == null || EntryProtocol.Length == 0) && (EntryNumber == null || EntryNumber.Length == 0)))
            {
                FilterIcon = "ic_filter_off.png";
            }
            else
            {
                FilterIcon = "ic_filter_s.png"; ;
            }
            // When Trials is already loaded, LoadTrials(false) rebuilds from the local database
            // rather than the API.
            await LoadTrials(false);
        }
        /// <summary>
        /// Resets every list filter to its widest setting and saves that state. The popup flags and
        /// the shown list are left as they are, so the list changes only on the next load.
        /// </summary>
        public void InitFilter()
        {
            IsAssessment = true;
            IsMixed = true;
            IsTraining = true;
            Preferences.Set("IsAssessment", IsAssessment.ToString());
            Preferences.Set("IsTraining", IsTraining.ToString());
            Preferences.Set("IsMixed", IsMixed.ToString());
            EntryProtocol = "";
            EntryNumber = "";
            Preferences.Set("EntryProtocol", EntryProtocol);
            Preferences.Set("EntryNumber", EntryNumber);
            FilterIcon = "ic_filter_off.png";
        }
        public ICommand ButCommandCancel
        {
            get
            {
                return new Command(async () => await GoButCancelCommand());
            }
        }
        /// <summary>
        /// Discards edits to the two entries by reloading their saved values, then closes the top
        /// popup. Keys that were never saved leave the edited text in place, and the Popup use-type
        /// flags keep whatever was toggled.
        /// </summary>
        public async Task GoButCancelCommand()
        {
            if (Preferences.ContainsKey("EntryNumber"))
            {
                EntryNumber = Preferences.Get("EntryNumber", "");
            }
            if (Preferences.ContainsKey("EntryProtocol"))
            {
                EntryProtocol = Preferences.Get("EntryProtocol", "");
            }
            await TryPopAsyncMopupService();
        }


        /// <summary>
        /// Selectable year entry for binding. Only IsSelected notifies, and its setter notifies
        /// even when the value is unchanged; changing Year raises nothing.
        /// </summary>
        public class YearItem : BindableObject
        {
            public int Year { get; set; }

            private bool _isSelected;
            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a different list instance is assigned. Sorting with
        /// ToList always produces a new instance, so each re-sort assigned here notifies.
        /// </summary>
        public List<Trial> Trials
        {
            set
            {
                if (trials != value)
                {
                    trials = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(Trials)));

                }

            }
            get
            {

                return trials;

            }
        }
        private String _pageTitle = "SelraVan Field";
        /// <summary>
        /// Always raises PropertyChanged, even for the same list, so reassigning forces the view to
        /// refresh. It also rewrites PageTitle: 12 trials give "SelraVan Field Trials (12)", and null
        /// gives a fixed title.
        /// </summary>
        public List<Trial> Training
        {
            set
            {
                training = value;
               
                PropertyChanged?.Invoke(this,
                    new PropertyChangedEventArgs(nameof(Training)));
                if(training != null)
                {
                    PageTitle = $"SelraVan Field Trials ({training.Count})";

                }
                else
                {
                    PageTitle = "SelraVan Field)";

                }
            }
            get
            {

                return training;
            }
        }
        /// <summary>
        /// Notifies on every set, even when the text is unchanged.
        /// </summary>
        public string PageTitle
        {
            set
            {
                _pageTitle = value;
               
                PropertyChanged?.Invoke(this,
                    new PropertyChangedEventArgs(nameof(PageTitle)));
            }
            get
            {

                return _pageTitle;
            }
        }

        public List<Trial> Assessment
        {
            set
            {
                if (assessment != value)
                {
                    assessment = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(Assessment)));

                }
            }
            get
            {
                return assessment;
            }
        }
        public bool IsAssessment
        {
            set
            {
                if (isAssessment != value)
                {
                    isAssessment = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(IsAssessment)));

                }
            }
            get
            {
                return isAssessment;
            }
        }
        public bool IsTraining
        {
            set
            {
                if (isTraining != value)
                {
                    isTraining = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(IsTraining)));

                }
            }
            get
            {
                return isTraining;
            }
        }
        public bool IsMixed
        {
            set
            {
                if (isMixed != value)
                {
                    isMixed = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(IsMixed)));

                }
            }
            get
            {
                return isMixed;
            }
        }
        public bool VisibleH
        {
            set
            {
                if (visibleH != value)
                {
                    visibleH = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(VisibleH)));
                }
            }
            get
            {

                return visibleH;
            }
        }
        public bool VisibleD
        {
            set
            {
                if (visibleD != value)
                {
                    visibleD = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(VisibleD)));
                }
            }
            get
            {

                return visibleD;
            }
        }
        public bool VisibleF
        {
            set
            {
                if (visibleF != value)
                {
                    visibleF = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(VisibleF)));
                }
            }
            get
            {

                return visibleF;
            }
        }
        
        public bool VisibleI
        {
            set
            {
                if (visibleI != value)
                {
                    visibleI = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(VisibleI)));
                }
            }
            get
            {

                return visibleI;
            }
        }
        public bool VisibleP
        {
            set
            {
                if (visibleP != value)
                {
                    visibleP = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(VisibleP)));
                }
            }
            get
            {

                return visibleP;
            }
        }
        public bool VisibleS
        {
            set
            {
                if (visibleS != value)
                {
                    visibleS = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(VisibleS)));
                }
            }
            get
            {

                return visibleS;
            }
        }
        public bool VisibleV
        {
            set
            {
                if (visibleV != value)
                {
                    visibleV = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(VisibleV)));
                }
            }
            get
            {

                return visibleV;
            }
        }

        /// <summary>
        /// Years for the trials query, appended as is after '?years='. It defaults to the current
        /// year and is reset to it when the saved value has fewer than three characters.
        /// </summary>
        string yearsSel;
        public string YearsSel
        {
            set
            {
                if (yearsSel != value)
                {
                    yearsSel = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(YearsSel)));
                }
            }
            get
            {

                return yearsSel;
            }
        }
        /// <summary>
        /// Label of the enabled teams, rebuilt by LoadTrialsFromBD and LoadTrialFromAPI: a single
        /// name as it is, or 'Teams (n)' when more than one team is enabled.
        /// </summary>
        string teamsSel;
        public string TeamsSel
        {
            set
            {
                if (teamsSel != value)
                {
                    teamsSel = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(TeamsSel)));
                }
            }
            get
            {

                return teamsSel;
            }
        }

        public bool PopupD
        {
            get => popupD;
            set
            {
                if (popupD != value)
                {
                    popupD = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupD)));

                }
            }
        }
        public bool PopupH
        {
            get => popupH;
            set
            {
                if (popupH != value)
                {
                    popupH = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupH)));

                }
            }
        }
        public bool PopupF
        {
            get => popupF;
            set
            {
                if (popupF != value)
                {
                    popupF = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupF)));
                }
            }
        }
        public bool PopupI
        {
            get => popupI;
            set
            {
                if (popupI != value)
                {
                    popupI = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupI)));
                }
            }
        }
        public bool PopupP
        {
            get => popupP;
            set
            {
                if (popupP != value)
                {
                    popupP = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupP)));
                }
            }
        }
        public bool PopupS
        {
            get => popupS;
            set
            {
                if (popupS != value)
                {
                    popupS = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupS)));
                }
            }
        }
        public bool PopupV
        {
            get => popupV;
            set
            {
                if (popupV != value)
                {
                    popupV = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupV)));
                }
            }
        }

        /// <summary>
        /// Pending use-type choices for the filter popup. The constructor seeds them from the live
        /// flags, and GoButCommandType applies them.
        /// </summary>
        public bool popupTraining;
        public bool PopupTraining
        {
            get => popupTraining;
            set
            {
                if (popupTraining != value)
                {
                    popupTraining = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupTraining)));
                }
            }
        }
        public bool popupAssessment;
        public bool PopupAssessment
        {
            get => popupAssessment;
            set
            {
                if (popupAssessment != value)
                {
                    popupAssessment = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupAssessment)));
                }
            }
        }
        public bool popupMixed;
        public bool PopupMixed
        {
            get => popupMixed;
            set
            {
                if (popupMixed != value)
                {
                    popupMixed = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupMixed)));
                }
            }
        }

        /// <summary>
        /// Raw text of the protocol and number filters: space-separated three-character groups that
        /// LoadTrials matches against parts of each trial's Code.
        /// </summary>
        public string _entryProtocol;
        public string _entryNumber;
        public string EntryProtocol
        {
            get => _entryProtocol;
            set
            {
                if (_entryProtocol != value)
                {
                    _entryProtocol = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EntryProtocol)));

                }
            }
        }
        public string EntryNumber
        {
            get => _entryNumber;
            set
            {
                if (_entryNumber != value)
                {
                    _entryNumber = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EntryNumber)));
                }
            }
        }
        #endregion
        #region Properties

        private readonly IRestClientService _restClientService;
        /// <summary>
        /// On a change, the setter starts Refreshing without awaiting it, so the setter returns at
        /// once and the notification may arrive later.
        /// </summary>
        public bool IsRefreshing
        {
            set
            {
                if (isRefreshing != value)
                {
                    isRefreshing = value;
                    Refreshing();
                }
            }
            get
            {

                return isRefreshing;
            }
        }
        /// <summary>
        /// When refreshing has just turned off, waits two seconds before raising PropertyChanged,
        /// so the bound refresh indicator stays on at least that long after the work ends; turning
        /// it on notifies at once. If the flag changes again during the wait, the late notification
        /// reports the newer value.
        /// </summary>
        public async Task Refreshing()
        {
            if (!isRefreshing)
            {
                await RefreshData;
            }
            PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(IsRefreshing)));
        }
        /// <summary>
        /// A new two-second delay is created on every read, so each call to Refreshing waits the
        /// full time.
        /// </summary>
        Task RefreshData => Task.Delay(2000);
        #endregion

        public bool IsVisibleSearch
        {
            set
            {
                if (isVisibleSearch != value)
                {
                    isVisibleSearch = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(IsVisibleSearch)));
                }
            }
            get
            {

                return isVisibleSearch;
            }
        }
        public int ContNumPlots
        {
            set
            {
                if (contNumPlots != value)
                {
                    contNumPlots = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(ContNumPlots)));
                }
            }
            get
            {

                return contNumPlots;
            }
        }
        public string IconFind
        {
            set
            {
                if (_iconFind != value)
                {
                    _iconFind = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconFind)));
                }
            }
            get
            {
                return _iconFind;
            }
        }
        public string FilterIcon
        {
            set
            {
                if (_filterIcon != value)
                {
                    _filterIcon = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FilterIcon)));
                }
            }
            get
            {
                return _filterIcon;
            }
        }
        public string IconFilter
        {
            set
            {
                if (_iconFilter != value)
                {
                    _iconFilter = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconFilter)));
                }
            }
            get
            {
                return _iconFilter;
            }
        }

        /// <summary>
        /// Same as LoadTrials(false): the API on the first load when online, the database after
        /// that.
        /// </summary>
        public async Task GoTrialViewModel()
        {
            await LoadTrials(false);
        }
        #region Constructor

        /// <summary>
        /// Restores every persisted filter from Preferences and writes a default for each missing
        /// key. The first block reads the three use-type keys only when all of them exist, but the
        /// per-key blocks further down read them again, and those decide the final values.
        /// Boolean.Parse accepts 'true' or 'false' in any case; any other stored text makes it
        /// throw out of the constructor.
        /// </summary>
        public TrialsViewModel()
        {
            // The REST client comes from the service container. In this class ApiService is used
            // only for connection checks, and DataService is the shared instance.
            _restClientService = ServiceHelper.GetService<IRestClientService>();
            apiService = new ApiService();
            dataService = DataService.Instance;

            if (Preferences.ContainsKey("IsAssessment") && Preferences.ContainsKey("IsTraining") && Preferences.ContainsKey("IsMixed"))
            {
                String Chisassessment = Preferences.Get("IsAssessment", "");
                String ChIstraining = Preferences.Get("IsTraining", "");
                string WIsMixed = Preferences.Get("IsMixed", "");
                IsAssessment = Boolean.Parse(Chisassessment);
                IsTraining = Boolean.Parse(ChIstraining);
                IsMixed = Boolean.Parse(WIsMixed);
            }
            else
            {
                IsTraining = true;
                Preferences.Set("IsTraining", "true");
            }
            // Sets the field directly, without notification; PopupTraining is assigned again from
            // IsTraining at the end of the constructor.
            popupTraining = true;

            if (Preferences.ContainsKey("VisibleD"))
            {
                String chVisibleD = Preferences.Get("VisibleD", "");
                VisibleD = Boolean.Parse(chVisibleD);
            }
            else
            {
                VisibleD = true;
                Preferences.Set("VisibleD", "true");
            }

            if (Preferences.ContainsKey("VisibleH"))
            {
                String chVisibleH = Preferences.Get("VisibleH", "");
                VisibleH = Boolean.Parse(chVisibleH);
            }
            else
            {
                VisibleH = true;
                Preferences.Set("VisibleH", "true");
            }
            if (Preferences.ContainsKey("VisibleF"))
            {
                String chVisibleF = Preferences.Get("VisibleF", "");
                VisibleF = Boolean.Parse(chVisibleF);
            }
            else
            {
                VisibleF = true;
                Preferences.Set("VisibleF", "true");
            }
            if (Preferences.ContainsKey("VisibleI"))
            {
                String chVisibleI = Preferences.Get("VisibleI", "");
                VisibleI = Boolean.Parse(chVisibleI);
            }
            else
            {
                VisibleI = true;
                Preferences.Set("VisibleI", "true");
            }
            if (Preferences.ContainsKey("VisibleP"))
            {
                String chVisibleP = Preferences.Get("VisibleP", "");
                VisibleP = Boolean.Parse(chVisibleP);
            }
            else
            {
                VisibleP = true;
                Preferences.Set("VisibleP", "true");
            }
            if (Preferences.ContainsKey("VisibleS"))
            {
                String chVisibleS = Preferences.Get("VisibleS", "");
                VisibleS = Boolean.Parse(chVisibleS);
            }
            else
            {
                VisibleS = true;
                Preferences.Set("VisibleS", "true");
            }
            if (Preferences.ContainsKey("VisibleV"))
            {
                String chVisibleV = Preferences.Get("VisibleV", "");
                VisibleV = Boolean.Parse(chVisibleV);
            }
            else
            {
                VisibleV = true;
                Preferences.Set("VisibleV", "true");
            }
            // A stored value shorter than three characters, such as an empty string, is replaced
            // by the current year both in memory and in Preferences.
            if (Preferences.ContainsKey("YearsSel"))
            {
                YearsSel = Preferences.Get("YearsSel", "");
                if (yearsSel.Length < 3)
                {
                    YearsSel = DateTime.Now.Year.ToString();
                    Preferences.Set("YearsSel", DateTime.Now.Year.ToString());
                }
            }
            else
            {
                YearsSel = DateTime.Now.Year.ToString();
                Preferences.Set("YearsSel", DateTime.Now.Year.ToString());
            }
          
            if (Preferences.ContainsKey("IsTraining"))
            {
                String Chistraining = Preferences.Get("IsTraining", "");
                IsTraining = Boolean.Parse(Chistraining);
            }
            else
            {
                IsTraining = true;
                Preferences.Set("IsTraining", "true");
            }
            if (Preferences.ContainsKey("IsAssessment"))
            {
                String Chisassessment = Preferences.Get("IsAssessment", "");
                IsAssessment = Boolean.Parse(Chisassessment);
            }
            else
            {
                IsAssessment = true;
                Preferences.Set("IsAssessment", "true");
            }
            if (Preferences.ContainsKey("IsMixed"))
            {
                string WIsMixed = Preferences.Get("IsMixed", "");
                IsMixed = Boolean.Parse(WIsMixed);
            }
            else
            {
                IsMixed = true;
                Preferences.Set("IsMixed", "true");
            }

            if (Preferences.ContainsKey("EntryProtocol"))
            {
                EntryProtocol = Preferences.Get("EntryProtocol", "");

            }
            if (Preferences.ContainsKey("EntryNumber"))
            {

                EntryNumber = Preferences.Get("EntryNumber", "");
            }

            // Seeds the popup checkboxes from the restored filters, so the popup opens showing the
            // active state.
            PopupTraining = IsTraining;
            PopupAssessment = IsAssessment;
            PopupMixed = IsMixed;
            if (IsAssessment && IsTraining && IsMixed && ((EntryProtocol == null || EntryProtocol.Length == 0) && (EntryNumber == null || EntryNumber.Length == 0)))
            {
                FilterIcon = "ic_filter_off.png";
            }
            else
            {
                FilterIcon = "ic_filter_s.png"; ;
            }
            // Started without await: the constructor returns before the gallery permission check
            // and its dialog finish, and exceptions from it are not observed here.
            GetPerGal();

        }
        #endregion
        /// <summary>
        /// Asks the platform service whether the app has full photo library access and, when it
        /// doesn't, offers to open the app's system settings. Does nothing when the service isn't
        /// registered.
        /// </summary>
        public async Task GetPerGal()
        {
            ICustomPlatformService platformService = ServiceHelper.GetService<ICustomPlatformService>();
            if (platformService != null)
            {
                if (!await platformService.HasGalleryFullAccess())
                {
                    var mens = await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Allow access to your photos", "App need full access to the library, the Application will only access the photos taken from the App. Please go to your settings, tap \"Photos\" and enable full access.", "Open Settings", "Not now");
                    if (mens)
                    {
                        platformService.OpenSystemAppSettings();
                    }
                }
            }

        }
        #region Methods
        /// <summary>
        /// Teams come first because LoadTrialFromAPI builds its teams query from the enabled teams
        /// stored by DataService, which GetTeams refreshes.
        /// </summary>
        public async Task GetTeamsAndTrials()
        {
            await GetTeams();
            await LoadTrials(false);
        }


        /// <summary>
        /// Works only when online. If the shared MainViewModel has no cookies, it logs in with the
        /// last user name and the password from SecureStorage, and returns silently if that still
        /// yields none. It then fetches '/info/user/' and passes the user value to
        /// DataService.UpdateAllTeams. Offline it returns without a message; any exception is
        /// recorded and shown as a generic alert.
        /// </summary>
        public async Task GetTeams()
        {
            try
            {
                var url = Application.Current.Resources["UrlAPI"].ToString();
                var connection = await apiService.CheckConnectionAsync(url);

                if (connection)
                {
                    var mainViewModel = MainViewModel.GetInstance();

                    // The session cookies live on the shared MainViewModel; login is attempted
                    // only when that container is missing or empty.
                    if (mainViewModel.cookies == null || mainViewModel.cookies.Count < 1)
                    {
                        string prefi = Application.Current.Resources["PrefAPI"].ToString();

                        var userLastN = Preferences.Get("LastUserName", "");
                        var passLasT = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
                        await mainViewModel.Login.GetCookiesAsync(url, prefi, "/auth/login/", userLastN, passLasT);
                        var uri = new Uri(url + prefi + "/auth/login/");
                        var cookies = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();

                        if (mainViewModel.cookies == null || mainViewModel.cookies.Count < 1)
                        {
                            return;
                        }
                    }
                    string controller = "/info/user/";

                    HttpResponse<UserResponse> response = await _restClientService.GetAsync<UserResponse>(controller);

                    await dataService.UpdateAllTeams(response.Entity.UserValue);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await App.Current.MainPage.DisplayAlert("Load Teams", "Error getting teams", "ACCEPT");
            }

        }
        /// <summary>
        /// Ignored while LoadTrials runs. Opening the search bar clears the Search text; closing it
        /// leaves the text as it is.
        /// </summary>
        public void goSeeSearch()
        {
            if (IconFind == "")
            {
                return;
            }
            IsVisibleSearch = !this.IsVisibleSearch;
            if (isVisibleSearch)
            {
                Search = "";
            }
        }

        /// <summary>
        /// Seeds the popup flags from the live Visible flags. It contains no await, so it completes
        /// synchronously.
        /// </summary>
        public async Task FilterTrial()
        {
            PopupD = VisibleD;
            PopupH = VisibleH;
            PopupF = VisibleF;
            PopupI = VisibleI;
            PopupP = VisibleP;
            PopupS = VisibleS;
            PopupV = VisibleV;
        }
        /// <summary>
        /// Ignored while LoadTrials runs. Starts one PopAsync for each popup counted on the stack,
        /// then pushes PopupFilterTypeTrial; none of these calls are awaited.
        /// </summary>
        public void goFilterType()
        {
            if(IconFilter == "")
            {
                return;
            }
            var popups = MopupService.Instance.PopupStack;
            if (popups.Count > 0)
            {
                for (int i = 0; i < popups.Count; i++)
                {
#pragma warning disable CS4014
                    MopupService.Instance.PopAsync();
#pragma warning restore CS4014
                }
            }
#pragma warning disable CS4014
            MopupService.Instance.PushAsync(new Views.PopupFilterTypeTrial());
#pragma warning restore CS4014
        }
        /// <summary>
        /// Pops only the topmost popup, and does nothing when the stack is empty.
        /// </summary>
        private async Task TryPopAsyncMopupService()
        {
            if (MopupService.Instance.PopupStack.Any())
            {
                await MopupService.Instance.PopAsync();
            }
        }
        public ICommand ConfirmSelectionCommand { get; set; }

        public void GoSearchTrials()
        {
        }
        /// <summary>
        /// Reads VersionName from the Android package info of the running app and shows it. The
        /// alert is not awaited, so the method returns before the user dismisses it.
        /// </summary>
        public void SeeVersion()
        {

            var version = Android.App.Application.Context;
            PackageManager packageManager = version.PackageManager;
            PackageInfo verionInfo = packageManager.GetPackageInfo(version.PackageName, 0);
            App.Current.MainPage.DisplayAlert("SelraVan Field version:", verionInfo.VersionName, "Accept");
        }
        /// <summary>
        /// After confirmation, clears the 'UserName' preference and the 'Password' secure entry,
        /// resets the shared login state and replaces the main page with a new login navigation
        /// page. 'LastUserName' and 'LastPassword' are not removed; GetTeams and LoadTrials use
        /// them for automatic login.
        /// </summary>
        public async Task GoLogout()
        {
            if (await App.Current.MainPage.DisplayAlert("Logout", "Are you sure to want to logout?", "Yes", "No"))
            {
                MainViewModel mainViewModel = MainViewModel.GetInstance();
                Preferences.Set("UserName", "");
                SecureStorage.Default.Remove("Password");
                mainViewModel.Login.Password = "";
                mainViewModel.Login.IsRemember = false;
                App.Current.MainPage = new NavigationPage(new Views.LoginPage())
                {
                    BarBackgroundColor = ResourceHelper.GetResource<Color>("PrimarySelravanColor")
                };

            }
        }
        /// <summary>
        /// For every trial in the full Trials list, not only the filtered Training, asks
        /// DataService to delete that trial's general images and videos. The closing alert appears
        /// only when no call returned 'Delete'.
        /// </summary>
        public async Task GoDeleteGenearlView()
        {
            //Comprobo si existen Trials con imagenes generales
            bool delVideo = false;

            foreach (var itemTrial in Trials)
            {
                var resp = await dataService.DeleteImagesVideosGenTrial(itemTrial.Id, "Do you want to delete also the General Images and Videos of all the Assessments of the Trial?", true);
                if (resp == "Delete")
                {
                    delVideo = true;
                }
            }
            if (!delVideo)
            {
                await App.Current.MainPage.DisplayAlert("Delete All General Views", "There are no General Images or Videos to delete", "Accept");
            }

        }

        /// <summary>
        /// Ignored while LoadTrials runs. Works on the filtered Training list in two passes, first
        /// sample images per trial and then sample evaluations per assessment of each trial, and
        /// finishes with the general views. 'NoDelete' in the first pass or 'Cancel' in the second
        /// stops everything that remains.
        /// </summary>
        public async Task GoDelete()
        {
            if (IconFind == "")
            {
                return;
            }
            bool delImage = false;
            // Each flag starts true and turns false after the first 'Delete' reply in its pass. It
            // is passed to the later calls of that pass, and if both flags are still true at the
            // end, the 'no samples' alert is shown.
            bool bMenssageImg = true;
            bool bMenssageCom = true;
            foreach (var itemTrial in Training)
            {
                var resp = await dataService.DeleteImagesTrial(itemTrial.Id, "Are you sure you want to delete all Sample images? (Already uploaded images will still be shown in the carrussel) (Be aware that not uploaded images will be lost)", bMenssageImg);

                if (resp == "NoDelete")
                {
                    IsRefreshing = false;
                    return;
                }
                if (resp == "Delete")
                {
                    bMenssageImg = false;
                    delImage = true;
                }
            }
           foreach (var itemTrial in Training)
            {
                // All assessments are read again for each trial and narrowed to those with this
                // TrialId; the OrderBy does not change which ones are kept.
                var assm = await dataService.GetAllAssessments();
                assm = assm.OrderBy(n => n.TrialId).ToList().FindAll(i => i.TrialId == itemTrial.Id);
                var resp = "";
                foreach (var item in assm)
                {
                    resp = await dataService.DeleteCombinationsNoImageTrial(item.Id, "Are you sure you want to delete all Sample evaluations?", bMenssageCom);
                    if (resp == "Delete")
                    {
                        bMenssageCom = false;
                    }
                    if (resp == "Cancel")
                    {
                        IsRefreshing = false;
                        return;
                    }
                }
                if (resp == "Delete")
                {
                    bMenssageCom = false;
                }
            }
            IsRefreshing = false;
            if (bMenssageImg && bMenssageCom)
            {
                await App.Current.MainPage.DisplayAlert("Delete All Samples", "There are no Samples to delete", "Accept");
            }
            IsRefreshing = false;
            // The general views step runs after both passes even when nothing was deleted, but not
            // after an abort.
            await GoDeleteGenearlView();
        }

        

        /// <summary>
        /// Needs a connection. Uploading goes through the shared EditAssessment view model. When
        /// none exists, one is created for the first assessment by TrialId, together with its
        /// trial; with no assessments the method only reports that there is nothing to upload.
        /// </summary>
        public async Task GoUploadGeneralViews()
        {
            var url = Application.Current.Resources["UrlAPI"].ToString();
            var connection = await apiService.CheckConnectionAsync(url);

            if (!connection)
            {
                await App.Current.MainPage.DisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan serve", "Accept");

                return;

            }
            var mainViewModel = MainViewModel.GetInstance();
            // An existing EditAssessment on the shared MainViewModel is reused as it is, whichever
            // assessment it was created for.
            if (mainViewModel.EditAssessment == null)
            {
                var AllListAssessment = await dataService.GetAllAssessments();
                AllListAssessment = AllListAssessment.OrderBy(n => n.TrialId).ToList();

                if (AllListAssessment != null && AllListAssessment.Count() > 0)
                {
                    var tri = await dataService.GetTrailId(AllListAssessment[0].TrialId);
                    mainViewModel.EditAssessment = new EditAssessmentViewModel(AllListAssessment[0], tri);
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("Upload General Views", "There are no General Images or Videos to upload", "Accept");

                    return;
                }
            }
            if (mainViewModel.EditAssessment != null)
            {
                await mainViewModel.EditAssessment.UploadAllGeneralViews("ALL", 0, 0, null);
            }
        }

        /// <summary>
        /// Same steps as GoUploadGeneralViews; commUploadGeneralViews runs this one.
        /// </summary>
        public async Task GoUploadGeneralViews2()
        {
            var url = Application.Current.Resources["UrlAPI"].ToString();
            var connection = await apiService.CheckConnectionAsync(url);

           
            if (!connection)
            {
                await App.Current.MainPage.DisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan serve", "Accept");

                return;

            }
            var mainViewModel = MainViewModel.GetInstance();
            if (mainViewModel.EditAssessment == null)
            {
                var AllListAssessment = await dataService.GetAllAssessments();
                AllListAssessment = AllListAssessment.OrderBy(n => n.TrialId).ToList();
                if (AllListAssessment != null && AllListAssessment.Count() > 0)
                {
                    var tri = await dataService.GetTrailId(AllListAssessment[0].TrialId);
                    mainViewModel.EditAssessment = new EditAssessmentViewModel(AllListAssessment[0], tri);
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("Upload General Views", "There are no General Images or Videos to upload", "Accept");

                    return;
                }
            }
            if (mainViewModel.EditAssessment != null)
            {
                await mainViewModel.EditAssessment.UploadAllGeneralViews("ALL", 0, 0, null);
            }
        }
        /// <summary>
        /// Ignored while LoadTrials runs. Sets up EditAssessment the same way as
        /// GoUploadGeneralViews, but uploads samples and passes the filtered Training list to
        /// UploadAllSamples.
        /// </summary>
        public async Task GoUpload()
        {
            if (IconFind == "")
            {
                return;
            }
            var url = Application.Current.Resources["UrlAPI"].ToString();
            var connection = await apiService.CheckConnectionAsync(url);

            if (!connection)
            {
                await App.Current.MainPage.DisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan serve", "Accept");

                return;

            }
            var mainViewModel = MainViewModel.GetInstance();
            if (mainViewModel.EditAssessment == null)
            {
                var AllListAssessment = await dataService.GetAllAssessments();
                AllListAssessment = AllListAssessment.OrderBy(n => n.TrialId).ToList();

                if (AllListAssessment != null && AllListAssessment.Count() > 0)
                {
                    var tri = await dataService.GetTrailId(AllListAssessment[0].TrialId);
                    mainViewModel.EditAssessment = new EditAssessmentViewModel(AllListAssessment[0], tri);
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("Upload All Samples", "There are no Samples to upload", "Accept");
                    return;
                }
            }
            if (mainViewModel.EditAssessment != null)
            {
                await mainViewModel.EditAssessment.UploadAllSamples("ALL", 0, 0, null, Training);
            }
        }

        /// <summary>
        /// Skipped while refreshing. Seeds the popup flags, then on the main thread creates a new
        /// RemoteFilterViewModel on the shared MainViewModel, waits for its teams and only then
        /// pushes the page. The outer method does not wait for that lambda to finish.
        /// </summary>
        public async Task GoRemoteFilter()
        {
            if(IsRefreshing)
            {
                return;
            }
            await FilterTrial();
            MainViewModel mainViewModel = MainViewModel.GetInstance();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                mainViewModel.RemoteFilter = new RemoteFilterViewModel();
                await mainViewModel.RemoteFilter.GetTeams();
                await App.Current.MainPage.Navigation.PushAsync(new Views.RemoteFilterView());

            });
        }
        /// <summary>
        /// Replaces the shared Setting view model with a new one through the main thread, then
        /// pushes the settings view.
        /// </summary>
        public async Task GoSetting()
        {
            MainViewModel mainViewModel = MainViewModel.GetInstance();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                mainViewModel.Setting = new SettingViewModel();
            });
            await App.Current.MainPage.Navigation.PushAsync(new Views.SettingView());
        }

        /// <summary>
        /// Copies every file whose name contains ".db3" from the app data folder to the public
        /// Downloads folder, inserting a timestamp before the extension. Example: "selravan.db3"
        /// copied on 3 March at 14:05 becomes "selravan_03-03-14_05.db3". Errors are only recorded,
        /// with no message.
        /// </summary>
        public async Task goDonwloadBD()
        {

            try
            {
                string fileToSavePath = "";
                // The destination depends on the platform string; on any other platform it stays
                // empty, and Path.Combine then yields just the file name.
                if (Device.RuntimePlatform == "Android")
                {
                    fileToSavePath = Android.OS.Environment.GetExternalStoragePublicDirectory(
                                 Android.OS.Environment.DirectoryDownloads).AbsolutePath;


                }
                else if (Device.RuntimePlatform == "iOS")
                {
                    fileToSavePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "..", "Library", "Downloads");
                }

                // On Android the database files are looked for in the parent of the personal
                // folder; on iOS, in Library/Database beside it.
                string dbPath = System.IO.Directory.GetParent(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments)).FullName;
                if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                {
                    dbPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "..", "Library", "Database");
                }


                string strNomDBFinales = "";
                int numFilesD = 0;
                // Only the top level of dbPath is listed, and a file matches when its name
                // contains '.db3' anywhere.
                string[] foldersVecD = Directory.GetFiles(dbPath);

                foreach (string nomFileAux in foldersVecD)
                {
                    string nomFile = Path.GetFileName(nomFileAux);

                    if (nomFile.Contains(".db3"))
                    {

                        // On iOS only the first matching file is copied, under a fixed prefix plus
                        // the timestamp into the personal folder, overwriting any existing file,
                        // and the method returns after its alert.
                        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                        {
                            string fileFrom = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                            string nomDB = "SELRAVAN_admin_" + DateTime.Now.ToString("MM-dd-HH_mm") + ".db3";
                            var pathO = System.IO.Path.Combine(dbPath, nomFile);
                            var pathV = System.IO.Path.Combine(fileFrom, nomDB);
                            File.Copy(pathO, pathV, true);
                            await App.Current.MainPage.DisplayAlert("Download database", "The file: " + nomDB + " has been downloaded in the Selravan Field directory", "Accept");
                            return;
                        }

                        // The last four characters are treated as the extension. For
                        // 'data.db3-shm', which also contains '.db3', this gives 'data.db3_' plus
                        // the stamp plus '-shm'.
                        string nomDBFinal = nomFile.Substring(0, nomFile.Length - 4) + "_" + DateTime.Now.ToString("MM-dd-HH_mm") + nomFile.Substring(nomFile.Length - 4, 4);
                        var sourceDB = System.IO.Path.Combine(dbPath, nomFile);
                        string destinationFile = System.IO.Path.Combine(fileToSavePath, nomDBFinal);
                        // Copies without overwrite: a second export within the same minute
                        // produces the same name and throws, which ends in the catch with no
                        // alert.
                        File.Copy(sourceDB, destinationFile);
                        // Each name is added with a leading space and, after the first, a
                        // preceding ', ', building the list shown in the alert.
                        if (strNomDBFinales.Length > 1)
                        {
                            strNomDBFinales = strNomDBFinales + ", ";
                        }
                        strNomDBFinales = strNomDBFinales + " " + nomDBFinal;
                        numFilesD++;
                    }

                }
                // Zero, one or several copied files choose between the three alert texts.
                if (numFilesD == 0)
                {
                    await App.Current.MainPage.DisplayAlert("Download database", "There were no database files to download", "Accept");

                    return;
                }
                if (numFilesD == 1)
                {
                    await App.Current.MainPage.DisplayAlert("Download database", "The file: " + strNomDBFinales + " has been downloaded in the DOWNLOAD directory", "Accept");
                    return;
                }
                await App.Current.MainPage.DisplayAlert("Download database", "The files: " + strNomDBFinales + " has been downloaded in the DOWNLOAD directory", "Accept");


            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Does its work only when the 'PredefinedEvaluation' preference key is absent. For
        /// indications 1, 2 and 3 in turn, it fetches predefined evaluations, organism types and
        /// organism codes and stores each as JSON in Preferences under the key strings used below;
        /// code that reads them must use those keys exactly as spelled. Connectivity is checked
        /// once, before the first request. An exception part way through is only recorded, so keys
        /// written before it stay.
        /// </summary>
        public async Task GetPredefinedEvaluations()
        {
            try
            {
                //Insecticides(INDICATION:1)
                if (!Preferences.ContainsKey("PredefinedEvaluation"))
                {
                    var url = Application.Current.Resources["UrlAPI"].ToString();

                    var connection = await apiService.CheckConnectionAsync(url);
                    if (!connection)
                    {
                        await App.Current.MainPage.DisplayAlert("App is working offline", "Predefined evaluations not updated", "Accept");

                        return;
                    }
                    string controller = "/info/predefined_evaluations/";
                    controller += "?indication=1";
                    HttpResponse<ResponsePredefinedEvaluations> response = await _restClientService.GetAsync<ResponsePredefinedEvaluations>(controller);
                    ResponsePredefinedEvaluations aux = response.Entity;

                    var responsePhysio = new Response
                    {
                        IsSuccess = true,
                        Result = aux,

                    };
                    if (responsePhysio.IsSuccess)
                    {
                        var responsePhys = responsePhysio.Result;
                        Preferences.Set("Insecticides", JsonConvert.SerializeObject(responsePhys));
                        string controller2 = "/info/organism_types_by_indication/";
                        controller2 += "?indication=1";

                        HttpResponse<ResponsePredefinedOrganismType> response2 = await _restClientService.GetAsync<ResponsePredefinedOrganismType>(controller2);
                        ResponsePredefinedOrganismType aux2 = response2.Entity;

                        var responsePhysio2 = new Response
                        {
                            IsSuccess = true,
                            Result = aux2,


                        };
                        if (responsePhysio2.IsSuccess)
                        {
                            var responsePhys2 = responsePhysio2.Result;
                            Preferences.Set("InsecticidesOrganismType", JsonConvert.SerializeObject(responsePhys2));
                        }


                        string controller3 = "/info/organism_codes/";
                        controller3 += "?indication=1";
                        HttpResponse<OrganismResponse> response3 = await _restClientService.GetAsync<OrganismResponse>(controller3);
                        OrganismResponse aux3 = response3.Entity;
                        var responsePhysio3 = new Response
                        {
                            IsSuccess = true,
                            Result = aux3,

                        };
                        if (!responsePhysio3.IsSuccess)
                        {
                            await App.Current.MainPage.DisplayAlert("Error", responsePhysio.Message, "Accept");
                            return;

                        }
                        Preferences.Set("InsecticidesOrganismCode", JsonConvert.SerializeObject(responsePhysio3.Result));
                    }
                    //Herbicides (INDICATION:2)
                    string controller4 = "/info/predefined_evaluations/";
                    controller4 += "?indication=2";
                    HttpResponse<ResponsePredefinedEvaluations> response4 = await _restClientService.GetAsync<ResponsePredefinedEvaluations>(controller4);
                    ResponsePredefinedEvaluations aux4 = response4.Entity;

                    var responsePhysio4 = new Response
                    {
                        IsSuccess = true,
                        Result = aux4,

                    };
                    if (responsePhysio4.IsSuccess)
                    {
                        var responsePhys4 = responsePhysio4.Result;
                        Preferences.Set("Hervicides", JsonConvert.SerializeObject(responsePhys4));
                        string controller5 = "/info/organism_types_by_indication/";
                        controller5 += "?indication=2";
                        HttpResponse<ResponsePredefinedOrganismType> response5 = await _restClientService.GetAsync<ResponsePredefinedOrganismType>(controller5);
                        ResponsePredefinedOrganismType aux5 = response5.Entity;

                        var responsePhysio5 = new Response
                        {
                            IsSuccess = true,
                            Result = aux5,


                        };
                        if (responsePhysio5.IsSuccess)
                        {
                            var responsePhys5 = responsePhysio5.Result;
                            Preferences.Set("HervicidesOrganismType", JsonConvert.SerializeObject(responsePhys5));
                        }


                        string controller6 = "/info/organism_codes/";
                        controller6 += "?indication=2";
                        HttpResponse<OrganismResponse> response6 = await _restClientService.GetAsync<OrganismResponse>(controller6);
                        OrganismResponse aux6 = response6.Entity;
                        var responsePhysio6 = new Response
                        {
                            IsSuccess = true,
                            Result = aux6,

                        };
                        if (!responsePhysio6.IsSuccess)
                        {
                            await App.Current.MainPage.DisplayAlert("Error", responsePhysio.Message, "Accept");
                            return;

                        }
                        Preferences.Set("HevicidesOrganismCode", JsonConvert.SerializeObject(responsePhysio6.Result));
                    }
                    //Fungicides(INDICATION:3)
                    string controller7 = "/info/predefined_evaluations/";
                    controller7 += "?indication=3";
                    HttpResponse<ResponsePredefinedEvaluations> response7 = await _restClientService.GetAsync<ResponsePredefinedEvaluations>(controller7);
                    ResponsePredefinedEvaluations aux7 = response7.Entity;

                    var responsePhysio7 = new Response
                    {
                        IsSuccess = true,
                        Result = aux7,

                    };
                    if (responsePhysio7.IsSuccess)
                    {
                        var responsePhys7 = responsePhysio7.Result;
                        Preferences.Set("Fungicides", JsonConvert.SerializeObject(responsePhys7));
                        string controller8 = "/info/organism_types_by_indication/";
                        controller8 += "?indication=3";
                        HttpResponse<ResponsePredefinedOrganismType> response8 = await _restClientService.GetAsync<ResponsePredefinedOrganismType>(controller8);
                        ResponsePredefinedOrganismType aux8 = response8.Entity;

                        var responsePhysio8 = new Response
                        {
                            IsSuccess = true,
                            Result = aux8,


                        };
                        if (responsePhysio8.IsSuccess)
                        {
                            var responsePhys8 = responsePhysio8.Result;
                            Preferences.Set("FungicidesOrganismType", JsonConvert.SerializeObject(responsePhys8));
                        }


                        string controller9 = "/info/organism_codes/";
                        controller9 += "?indication=3";
                        HttpResponse<OrganismResponse> response9 = await _restClientService.GetAsync<OrganismResponse>(controller9);
                        OrganismResponse aux9 = response9.Entity;
                        var responsePhysio9 = new Response
                        {
                            IsSuccess = true,
                            Result = aux9,

                        };
                        if (!responsePhysio9.IsSuccess)
                        {
                            await App.Current.MainPage.DisplayAlert("Error", responsePhysio.Message, "Accept");
                            return;

                        }
                        Preferences.Set("FungicidesOrganismCode", JsonConvert.SerializeObject(responsePhysio9.Result));
                    }

                    // This confirmation appears only after all nine responses have been stored.
                    await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Predefined evaluations", "Predefined evaluations updated", "Accept");

                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #region Commands

        /// <summary>
        /// Refreshes the teams, then the trials. With the default true, LoadTrials goes to the API
        /// when online and shows an offline alert otherwise.
        /// </summary>
        public async Task GoRefresh(bool forceReload = true)
        {
            await GetTeams();
            await LoadTrials(forceReload);
            var userName = Preferences.Get("LastUserName", "");
            var lastPassword = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

        }

        /// <summary>
        /// Clears the search text, then on the main thread sets a new TrialAssessmentsViewModel for
        /// the trial on MainViewModel before pushing the page; PushAsync is not awaited.
        /// </summary>
        public async Task GoTrialSheet(Trial trial)
        {
            try
            {
                Search = "";
                MainViewModel mainViewModel = MainViewModel.GetInstance();
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    mainViewModel.TrialAssessments = new TrialAssessmentsViewModel(trial);
                    App.Current.MainPage.Navigation.PushAsync(new Views.TrialAssessmentsPage());
                });


            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

        #endregion

        #region Properties
        /// <summary>
        /// Write-only binding target: each set starts GoTrialSheet without awaiting it.
        /// </summary>
        public Trial SelectedItemTrial
        {
            set
            {
                GoTrialSheet(value);
            }
        }
        public NavigationPage MainPage { get; private set; }
        #endregion

        /// <summary>
        /// Central load path. bReflex forces an API reload; when it is false, the API is used only
        /// while Trials is still null, and the database otherwise. Offline, a forced reload shows
        /// an alert and keeps the current list, while an unforced one reads the database. The
        /// loaded Trials are then filtered into Training: favourites always stay, and other trials
        /// must match the protocol and number entries and an enabled Use type.
        /// </summary>
        public async Task LoadTrials(bool bReflex)
        {
            try
            {
                // Emptying the icons marks the load as busy; goSeeSearch, goFilterType, GoDelete
                // and GoUpload check for this and return early.
                IconFind = "";
                IconFilter = "";
                IsVisibleSearch = false;
                Search = "";
                IsRefreshing = true;
                var url = Application.Current.Resources["UrlAPI"].ToString();
                var connection = await apiService.CheckConnectionAsync(url);

                if (!connection)
                {
                    if (bReflex)
                    {
                        await App.Current.MainPage.DisplayAlert("App is working offline", "Trials list cannot be updated when there is no connection with the SelraVan server", "Accept");
                        IsRefreshing = false;
                        IconFind = "ic_search.png";
                        IconFilter = "ic_filter.png";
                        return;
                    }
                    await LoadTrialsFromBD();
                }
                else
                {
                    // Comprobamos si tenemos cookies
                    var mainViewModel = MainViewModel.GetInstance();
                    // Without cookies, it logs in again with the last stored credentials; if that
                    // still produces none, the load stops here.
                    if (mainViewModel.cookies == null || mainViewModel.cookies.Count < 1)
                    {
                        string prefi = Application.Current.Resources["PrefAPI"].ToString();

                        var userLastN = Preferences.Get("LastUserName", "");
                        var passLasT = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
                        await mainViewModel.Login.GetCookiesAsync(url, prefi, "/auth/login/", userLastN, passLasT);
                        var uri = new Uri(url + prefi + "/auth/login/");
                        var cookies = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();

                        if (mainViewModel.cookies == null || mainViewModel.cookies.Count < 1)
                        {
                            return;
                        }
                    }

                    // The non-short-circuit | on two bools gives the same result as ||. API data
                    // is written to the database only when LoadTrialFromAPI reports success,
                    // replacing the stored trials.
                    if (Trials == null |bReflex)
                    {
                        if (await LoadTrialFromAPI())
                        {
                            await SaveTrialToDB();
                        }
                    }
                    else
                    {
                        await LoadTrialsFromBD();
                    }
                }
                // An empty result sets Training to null, but the empty auxList assigned at the end
                // replaces it, so the title ends with a count of 0.
                if (Trials == null || Trials.Count == 0)
                {
                    Training = null;
                }
                List<Trial> auxList = new List<Trial>();
                if (Trials != null)
                {
                    foreach (Trial item in Trials)
                    {
                        bool isfirst = true;
                        // The display strings are built only once per trial, while StringOrganisms
                        // or StringCrops is still null. Organism names are de-duplicated in
                        // first-seen order: Aphid, Mite, Aphid gives 'Aphid, Mite'.
                        if (item.Organism_codes != null && item.StringOrganisms == null)
                        {
                            List<string> lStringOrganisms = new List<string>();
                            foreach (OrganismCodes itemO in item.Organism_codes)
                            {
                                if (lStringOrganisms != null)
                                {
                                    bool exist = false;
                                    foreach (var itS in lStringOrganisms)
                                    {
                                        if (itS == itemO.Name)
                                        {
                                            exist = true;
                                        }
                                    }
                                    if (!exist)
                                    {
                                        lStringOrganisms.Add(itemO.Name);
                                    }
                                }
                                else
                                {
                                    lStringOrganisms.Add(itemO.Name);

                                }

                            }
                            foreach (string cr in lStringOrganisms)
                            {
                                if (isfirst)
                                {
                                    isfirst = false;
                                }
                                else if (cr != null)
                                {
                                    item.StringOrganisms += ", ";
                                }
                                item.StringOrganisms += cr;
                            }
                        }
                        if (item.Crops != null && item.StringCrops == null)
                        {
                            isfirst = true;
                            // A null entry adds nothing and no separator: crops Wheat, null, Maize
                            // give 'Wheat, Maize'. A null first entry still uses up the first
                            // slot, so null, Maize gives ', Maize'.
                            foreach (string cr in item.Crops)
                            {
                                if (isfirst)
                                {
                                    isfirst = false;
                                }
                                else if (cr != null)
                                {
                                    item.StringCrops += ", ";
                                }
                                item.StringCrops += cr;
                            }
                        }
                        // The favourite command is attached again on every load, so trials from
                        // both the database and the API get it.
                        item.FavoriteTappedCommand = new Command<Trial>(OnImageTapped);

                        if (item.Latest_assessment_date_ignoring_samples_until_today == DateTime.Now.Date)
                        {
                            item.ColorBorder = "#ffffbf";
                        }
                        else
                        {
                            item.ColorBorder = "#ffffff";
                        }
                        // Favourites are added before any filter, so they show regardless of the
                        // entries and the Use type.
                        if (item.IsFavorite)
                        {
                            auxList.Add(item);
                            continue;
                        }
                        if (EntryNumber != null || EntryProtocol != null)
                        {
                            // Code is split on '-'. Part 4 is compared with each protocol group
                            // and the last part with each number group, ignoring case. With Code
                            // 'AA-BB-CC-DD-101-007' and protocol '101 205', the trial passes the
                            // protocol test. When the protocol entry is set, a code with fewer
                            // than five parts makes lStrCode[4] throw, which ends in the catch
                            // below.
                            string[] lStrCode = item.Code.Split('-');
                            if (EntryProtocol != null && EntryProtocol.Length > 0)
                            {
                                string[] lProtocol = EntryProtocol.Split(' ');
                                bool exist = false; ;
                                foreach (var group in lProtocol)
                                {
                                    if (lStrCode[4].ToLower() == group.ToLower())
                                    {
                                        exist = true;
                                    }

                                }
                                if (!exist)
                                {
                                    continue;
                                }

                            }
                            if (EntryNumber != null && EntryNumber.Length > 0)
                            {
                                string[] lnumber = EntryNumber.Split(' ');
                                bool exist = false; ;
                                foreach (var group in lnumber)
                                {
                                    lStrCode[lStrCode.Length - 1].ToLower();
                                    if (lStrCode[lStrCode.Length - 1].ToLower() == group.ToLower())
                                    {
                                        exist = true;
                                    }

                                }
                                if (!exist)
                                {
                                    continue;
                                }
                            }
                        }
                        if (item.IconFavorite == null)
                        {
                            item.IconFavorite = "favorite_off.png";
                        }

                        if (item.Latest_assessment_date_ignoring_samples_until_today == DateTime.Now.Date)
                        {
                            item.ColorBorder = "#ffffbf";
                        }
                        else
                        {
                            item.ColorBorder = "#ffffff";
                        }
                        // Only the three known Use values can enter the list; a trial with any
                        // other value is dropped.
                        if (item.Use == "TRAINING")
                        {
                            if (IsTraining)
                            {
                                auxList.Add(item);
                            }
                        }
                        else if (item.Use == "ASSESSMENT")
                        {
                            if (IsAssessment)
                            {
                                auxList.Add(item);
                            }

                        }
                        else if (item.Use == "MIXED")
                        {
                            if (IsMixed)
                            {
                                auxList.Add(item);
                            }

                        }

                    }
                }
                // Setting IsRefreshing to false starts the delayed notification in Refreshing; the
                // icons are restored at once, which ends the busy state.
                Training = auxList;
                
                IsRefreshing = false;

                IconFind = "ic_search.png";
                IconFilter = "ic_filter.png";
            }
            catch (Exception ex)
            {
                // Any failure restores the refresh flag and the icons so the commands work again,
                // records the exception and shows a generic alert.
                IsRefreshing = false;
                IconFind = "ic_search.png";
                IconFilter = "ic_filter.png";
                Crashes.TrackError(ex);
                await App.Current.MainPage.DisplayAlert("Load Trials", "Error getting the trials", "ACCEPT");

            }
        }
        /// <summary>
        /// Rebuilds Training synchronously from the trials already in memory, with no API or
        /// database access. Favourites, display strings, the borders and the Use types are handled
        /// as in LoadTrials.
        /// </summary>
        public void ReflexTraining()
        {
            List<Trial> auxList;
            if (Trials == null || Trials.Count == 0)
            {
                Training = null;
            }
            else
            {
                auxList = Trials;
                Trials = new List<Trial>();

                // Tuples compare element by element, so descending order puts favourites first
                // (true above false), then later latest-assessment dates, then higher Ids. For
                // example, a non-favourite always follows every favourite, and two trials on the
                // same day are ordered Id 12 before Id 7. Using Date.Ticks ignores the time of
                // day.
                Trials = auxList.OrderByDescending(or => (or.IsFavorite,
                                            or.Latest_assessment_date_ignoring_samples.Date.Ticks,
                                            or.Id)).ToList();
            }

            auxList = new List<Trial>();

            if (Trials != null)
            {
                foreach (Trial item in Trials)
                {
                    bool isfirst = true;

                    if (item.Organism_codes != null && item.StringOrganisms == null)
                    {
                        List<string> lStringOrganisms = new List<string>();
                        foreach (OrganismCodes itemO in item.Organism_codes)
                        {
                            if (lStringOrganisms != null)
                            {
                                bool exist = false;
                                foreach (var itS in lStringOrganisms)
                                {
                                    if (itS == itemO.Name)
                                    {
                                        exist = true;
                                    }
                                }
                                if (!exist)
                                {
                                    lStringOrganisms.Add(itemO.Name);
                                }
                            }
                            else
                            {
                                lStringOrganisms.Add(itemO.Name);

                            }

                        }
                        foreach (string cr in lStringOrganisms)
                        {
                            if (isfirst)
                            {
                                isfirst = false;
                            }
                            else if (cr != null)
                            {
                                item.StringOrganisms += ", ";
                            }
                            item.StringOrganisms += cr;
                        }
                    }
                    if (item.Crops != null && item.StringCrops == null)
                    {
                        isfirst = true;
                        foreach (string cr in item.Crops)
                        {
                            if (isfirst)
                            {
                                isfirst = false;
                            }
                            else if (cr != null)
                            {
                                item.StringCrops += ", ";
                            }
                            item.StringCrops += cr;
                        }
                    }
                    item.FavoriteTappedCommand = new Command<Trial>(OnImageTapped);

                    if (item.Latest_assessment_date_ignoring_samples_until_today == DateTime.Now.Date)
                    {
                        item.ColorBorder = "#ffffbf";
                    }
                    else
                    {
                        item.ColorBorder = "#ffffff";
                    }
                    if (item.IsFavorite == true)
                    {
                        auxList.Add(item);
                        continue;
                    }
                    if (EntryNumber != null || EntryProtocol != null)
                    {

                        string[] lStrCode = item.Code.Split('-');
                        // Unlike LoadTrials, each non-empty entry is compared as a whole with the
                        // code part, not split into groups. Protocol '101' matches part '101',
                        // while '101 205' would need a part equal to that whole text.
                        if ((EntryProtocol != null && EntryProtocol.Length > 0 && lStrCode[4].ToLower() != EntryProtocol.ToLower()) || (EntryNumber != null && EntryNumber.Length > 0 && lStrCode[lStrCode.Length - 1].ToLower() != EntryNumber.ToLower()))
                        {
                            continue;

                        }
                    }

                    if (item.IconFavorite == null)
                    {
                        item.IconFavorite = "favorite_off.png";
                    }

                    if (item.Latest_assessment_date_ignoring_samples_until_today == DateTime.Now.Date)
                    {
                        item.ColorBorder = "#ffffbf";
                    }
                    else
                    {
                        item.ColorBorder = "#ffffff";
                    }
                    if (item.Use == "TRAINING")
                    {
                        if (IsTraining)
                        {
                            auxList.Add(item);
                        }
                    }
                    else if (item.Use == "ASSESSMENT")
                    {
                        if (IsAssessment)
                        {
                            auxList.Add(item);
                        }

                    }
                    else if (item.Use == "MIXED")
                    {
                        if (IsMixed)
                        {
                            auxList.Add(item);
                        }

                    }
                }
            }
            Training = auxList;
            IsRefreshing = false;
            IconFind = "ic_search.png";
            IconFilter = "ic_filter.png";
        }

        /// <summary>
        /// Removes the same trial and reinserts it at its index in the current Training list, then
        /// raises a Training change so bound views refresh that row. The trial must be in Training:
        /// otherwise IndexOf returns -1 and RemoveAt throws.
        /// </summary>
        public void UpdateList(Trial item)
        {
            var aux = Training.IndexOf(item);
            Training.RemoveAt(aux);
            Training.Insert(aux, item);
            Training[aux].IconFavorite = item.IconFavorite;
            Training[aux].ColorBorder = item.ColorBorder;
            PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(Training)));
        }
        /// <summary>
        /// Toggles the favourite, updates its icon and border, and stores the new state through
        /// DataService without awaiting. Trials is re-sorted so favourites lead. LoadTrials(false)
        /// then starts without await and runs up to its first await before UpdateList refreshes the
        /// tapped row; the reload later rebuilds Training.
        /// </summary>
        void OnImageTapped(Trial trial)
        {
            if (trial != null)
            {
                trial.IsFavorite = !trial.IsFavorite;
                if (trial.IsFavorite)
                {
                    trial.IconFavorite = "favorite_on.png";
                }
                else
                {
                    trial.IconFavorite = "favorite_off.png";

                }
                if (trial.Latest_assessment_date_ignoring_samples_until_today == DateTime.Now.Date)
                {
                    trial.ColorBorder = "#ffffbf";
                }
                else
                {
                    trial.ColorBorder = "#ffffff";
                }
                // Only the Id, the favourite flag and the icon are saved, keyed by IdTrial;
                // LoadTrialsFromBD and LoadTrialFromAPI read them back onto loaded trials.
                FavoriteTrialBD favoriteTr = new FavoriteTrialBD() { IdTrial = trial.Id, IsFavorite = trial.IsFavorite, IconFavorite = trial.IconFavorite };
                _ = dataService.UpdateFavoriteTrial(favoriteTr);
                Trials = Trials.OrderByDescending(or => (or.IsFavorite,
                                        or.Latest_assessment_date_ignoring_samples.Date.Ticks,
                                        or.Id)).ToList();
#pragma warning disable CS4014
                LoadTrials(false);
#pragma warning restore CS4014
                UpdateList(trial);
            }

        }

        /// <summary>
        /// Keeps the stored trials whose Owner_group_id is an enabled team of the current user,
        /// applies the saved favourite state and sorts them as the API path does. TeamsSel is
        /// rebuilt from the enabled teams: an enabled North alone gives 'North', while enabled
        /// North and South give 'Teams (2)'.
        /// </summary>
        private async Task LoadTrialsFromBD()
        {
            List<Trial> allTrialUser = await dataService.GetAllTrails();
            Trials = new List<Trial>();

            List<Teams> lTeams = new List<Teams>();
            var userName = MainViewModel.GetInstance().Usarname;
            lTeams = await dataService.GetAllTeamsUser(userName);
            TeamsSel = "";
            List<FavoriteTrialBD> lFavoriteTrials = await dataService.GetFavoriteTrialsBD();
            int cont = 0;
            foreach (Trial trial in allTrialUser)
            {
                foreach (Teams team in lTeams)
                {
                    if (trial.Owner_group_id == team.Id && team.IsEnable == true)
                    {
                        // Find returns the first saved entry for this trial, or null when none
                        // exists, which leaves the trial's current favourite state unchanged.
                        FavoriteTrialBD favorieTrial = lFavoriteTrials.Find(t => t.IdTrial == trial.Id);
                        if (favorieTrial != null)
                        {
                            trial.IconFavorite = favorieTrial.IconFavorite;
                            trial.IsFavorite = favorieTrial.IsFavorite;

                        }
                        if (trial.Latest_assessment_date_ignoring_samples_until_today == DateTime.Now.Date)
                        {
                            trial.ColorBorder = "#ffffbf";
                        }
                        else
                        {
                            trial.ColorBorder = "#ffffff";
                        }
                        
                        Trials.Add(trial);

                    }
                }
            }
            // cont counts the enabled teams; a name is appended only if the label does not already
            // contain it.
            foreach (Teams team in lTeams)
            {
                if (team.IsEnable == true)
                {
                    cont++;
                    if (!teamsSel.Contains(team.Name))
                    {
                        if (TeamsSel != "")
                        {
                            TeamsSel += ", ";
                        }
                        TeamsSel += team.Name;
                    }
                }
            }
            if (cont > 1)
            {
                TeamsSel = "Teams (" + cont.ToString() + ")";
            }
            Trials = Trials.OrderByDescending(or => (or.IsFavorite,
                                       or.Latest_assessment_date_ignoring_samples.Date.Ticks,
                                       or.Id)).ToList();


            IsRefreshing = false;
        }

        /// <summary>
        /// The delete runs before the insert, so the stored set is replaced by the current Trials
        /// rather than merged with it.
        /// </summary>
        public async Task SaveTrialToDB()
        {
            //Borramos los trials que hay actualmente
            await dataService.DeleteAllTrials();
            //Introducimos los trials nuevos.
            await dataService.InsertTrial(Trials);

        }

        /// <summary>
        /// Fetches the server's last update time for predefined evaluations and compares its Ticks
        /// with the value saved under 'LastUpdate'. For example, saved ticks 100 and server ticks
        /// 150 trigger GetPredefinedEvaluations, while equal ticks do nothing. On the first run the
        /// new ticks are saved before the fetch; otherwise they are saved after it. Any exception,
        /// including a saved value that Int64.Parse cannot read, is written to the console and
        /// yields false.
        /// </summary>
        private async Task<Boolean> LoadLastUpdate()
        {
            try
            {
                string controller = "/info/predefined_evaluations/last_update/";
                HttpResponse<LastUpateResponse> response = await _restClientService.GetAsync<LastUpateResponse>(controller);

                var responsePhysio = new Response
                {
                    IsSuccess = true,
                    Result = response.Entity,

                };
                if (!responsePhysio.IsSuccess)
                {
                    await App.Current.MainPage.DisplayAlert("Error", responsePhysio.Message, "Accept");
                    IsRefreshing = false;

                    return false;
                }
                LastUpateResponse lastUpdateRes = (LastUpateResponse)responsePhysio.Result;
                if (Preferences.ContainsKey("LastUpdate"))
                {
                    string lastUpdateP = Preferences.Get("LastUpdate", null);
                    if (lastUpdateRes.Last_update.Ticks > Int64.Parse(lastUpdateP))
                    {
                        IsRefreshing = true;
                        await GetPredefinedEvaluations();
                        Preferences.Set("LastUpdate", lastUpdateRes.Last_update.Ticks.ToString());
                        IsRefreshing = false;

                    }
                }
                else
                {
                    IsRefreshing = true;
                    Preferences.Set("LastUpdate", lastUpdateRes.Last_update.Ticks.ToString());
                    await GetPredefinedEvaluations();
                    IsRefreshing = false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                IsRefreshing = false;
                return false;
            }
        }

        /// <summary>
        /// Builds the trials query from the enabled teams, the visible indications and YearsSel,
        /// fetches it, copies the saved favourite state onto matching trials, sorts them and
        /// replaces Trials. It then checks for newer predefined evaluations, ignores that result
        /// and returns true.
        /// </summary>
        private async Task<Boolean> LoadTrialFromAPI()
        {
            HttpResponse<TrialResponse> response;
            string idsTeams = "";
            TeamsSel = "";
            List<Teams> teamsUser = await dataService.GetAllTeamsUser(MainViewModel.GetInstance().Usarname);
            int cont = 0;
            // Team Ids are joined with commas, so enabled teams 4 and 9 give '4,9'; TeamsSel
            // follows the same label rule as in LoadTrialsFromBD.
            foreach (Teams team in teamsUser)
            {
                if (team.IsEnable)
                {
                    if (idsTeams != "")
                    {
                        idsTeams += ",";
                    }
                    cont++;
                    idsTeams += team.Id.ToString();
                    if (!teamsSel.Contains(team.Name))
                    {
                        if (TeamsSel != "")
                        {
                            TeamsSel += ", ";
                        }
                        TeamsSel += team.Name;
                    }
                }
            }
            if (cont > 1)
            {
                TeamsSel = "Teams (" + cont.ToString() + ")";
            }

            // Indications are the int values of the State members whose Visible flag is set,
            // joined with commas in D, H, F, I, P, S, V order; when none is set, the parameter is
            // left out.
            string indications = "";
            if (VisibleD)
            {
                indications += ((int)State.Disease).ToString();
            }
            if (VisibleH)
            {
                if (indications != "")
                {
                    indications += ",";
                }
                indications += ((int)State.Herbicide).ToString();
            }
            if (VisibleF)
            {
                if (indications != "")
                {
                    indications += ",";
                }
                indications += ((int)State.Fungicide).ToString();
            }
            if (VisibleI)
            {
                if (indications != "")
                {
                    indications += ",";
                }
                indications += ((int)State.Insecticide).ToString();
            }
            if (VisibleP)
            {
                if (indications != "")
                {
                    indications += ",";
                }
                indications += ((int)State.PGR).ToString();
            }
            if (VisibleS)
            {
                if (indications != "")
                {
                    indications += ",";
                }
                indications += ((int)State.SeedTreatment).ToString();
            }
            if (VisibleV)
            {
                if (indications != "")
                {
                    indications += ",";
                }
                indications += ((int)State.Variety).ToString();
            }
            // The first parameter present gets '?' and the others '&'. With YearsSel set and teams
            // 4 and 9, the path is '/info/trials/?years=' plus YearsSel plus
            // '&teams=4,9&indications=...'. With no years, teams or indications, the bare path is
            // requested.
            string controller = "/info/trials/";
            if (YearsSel != null && yearsSel != "")
            {
                controller = controller + "?years=" + YearsSel;
                if (idsTeams != "")
                {
                    controller = controller + "&teams=" + idsTeams;
                }
                if (indications != "")
                {

                    controller = controller + "&indications=" + indications;
                }

            }
            else if (idsTeams != "")
            {
                controller = controller + "?teams=" + idsTeams;
                if (indications != "")
                {

                    controller = controller + "&indications=" + indications;
                }
            }
            else if (indications != "")
            {
                controller = controller + "?indications=" + indications;
            }
            response = await _restClientService.GetAsync<TrialResponse>(controller);

            var responsePhysio = new Response
            {
                IsSuccess = true,
                Result = response.Entity,

            };
            if (!responsePhysio.IsSuccess)
            {
                await App.Current.MainPage.DisplayAlert("Error", responsePhysio.Message, "Accept");
                IsRefreshing = false;

                return false;
            }
            TrialResponse myTrials = (TrialResponse)responsePhysio.Result;
            List<FavoriteTrialBD> lFavoriteTrials = await dataService.GetFavoriteTrialsBD();
            // Favourite state comes from the local table, so it carries over across API reloads;
            // saved entries for trials missing from the response are ignored.
            foreach (FavoriteTrialBD favorieTrial in lFavoriteTrials)
            {
                var trial = myTrials.Trials.Find(t => t.Id == favorieTrial.IdTrial);
                if (trial != null)
                {
                    trial.IconFavorite = favorieTrial.IconFavorite;
                    trial.IsFavorite = favorieTrial.IsFavorite;

                }
            }

            IsRefreshing = false;
            myTrials.Trials = myTrials.Trials.OrderByDescending(or => (or.IsFavorite,
                                        or.Latest_assessment_date_ignoring_samples.Date.Ticks,
                                        or.Id)).ToList();
            Trials = new List<Trial>();
            Trials = myTrials.Trials;
            await LoadLastUpdate();
            return true;
        }
        #endregion
    }
}
