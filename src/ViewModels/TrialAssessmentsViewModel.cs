/*
 * Backs a page that lists one trial's assessments as a table, a calendar or a plot grid, and keeps
 * them in step with a REST server and a local store held by DataService. GetDataAssessment is the
 * central loader: when online it first pushes locally queued copies, edits, PartRate values and GS
 * changes, then reloads the list from the server and writes it back locally; offline it reads the
 * local store instead. The Assesments list is the shared state that the views, popup commands and
 * upload routines all read. Copy and day-pick popups report back through Entrytext, EntryDate,
 * idSel and ListAssDay, and editing is handed to MainViewModel's EditAssessment.
 */
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Models;
using MiroLix.Views;
using MiroLix.Views.Settings;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Mopups.Pages;
using Mopups.Services;
using MiroLix.Interfaces.Rest;
using System.ComponentModel;
using System.Globalization;
using Plugin.Maui.Calendar.Models;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

#nullable disable
namespace MiroLix.ViewModels;

public class TrialAssessmentsViewModel : INotifyPropertyChanged
{

    private ApiService apiService;
    private Trial trial;
	private List<Assesment> assesments;
    private DataService dataService;
    /// <summary>
    /// Calendar position state. MonthYear, Month and Year start at today and are moved to the
    /// latest assessment date by GetAssesmetAndPutCalendar.
    /// </summary>
    private DateTime _monthYear = DateTime.Now;
    private int _month = DateTime.Today.Month;
    public int _year = DateTime.Today.Year;
    /// <summary>
    /// Starts as the current culture's name for month 2. GetAssesmetAndPutCalendar replaces it with
    /// the name of the month it computes.
    /// </summary>
    private string monthST = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(2);

    public bool isPopupAssCombination = false;
    public bool isPopupCopyAssessment = false;
    /// <summary>
    /// Latch for the calendar day pick. While true, the SelectedDate setter ignores every new
    /// value. It is set once a picked day has assessments, and cleared by construction, Refesh,
    /// GoTrialAssessmentsViewModel and GoButCancelSelAssCommand.
    /// </summary>
    public bool bSelecData = false;
    Command _settingsCommand;
    bool isRunning;
    /// <summary>
    /// Id of the assessment the copy popup will duplicate. CopyAssessment sets it to the CopyId
    /// when that is positive, so copying a copy duplicates the same source assessment.
    /// </summary>
    long idSel = 0;
    public string _entrytext;
    DateTime _entryDate;

    /// <summary>
    /// Filled by the upload branch of goRefresh with every assessment dated today or earlier. It is
    /// cleared at the start of each run.
    /// </summary>
    public List<Assesment> listAssGetSer = new List<Assesment>();


    bool _visibleTable;
    bool _visibleCalendar;
    bool _visibleSpecificPath;
    bool _visiblePlotGrid;
    string txtListAnalyis;
    string iconRefreshAnalysis;

    /// <summary>
    /// These icon names are compared by value in goCalList, goCalList2 and goRefresh to tell which
    /// mode the page is in. Changing one string here changes that state test too.
    /// </summary>
    const string iconRefresh = "ic_autorenew.png";
    const string iconCalendar = "ic_calendar.png";
    const string iconCalendar2 = "ic_viewtab.png";
    string _iconCalendarList;
    string _iconCalendarList2;

    /// <summary>
    /// Assessments on the date picked in the calendar, wrapped so the selection popup can tick
    /// them. The SelectedDate setter rebuilds it.
    /// </summary>
    public List<AssessmentSel> lAssDay = null;
    public System.Diagnostics.Switch selectAssDay;

    DateTime? _selectedDate;
    private EventCollection events;

    /// <summary>
    /// Set false by construction and Refesh, and true after goRefresh has run an upload.
    /// </summary>
    bool noSave;
   

    /// <summary>
    /// Wraps an assessment with a Select flag for the day-pick popup. Only Select raises change
    /// notifications, so the other two values must be set before the item is shown.
    /// </summary>
    public class AssessmentSel : INotifyPropertyChanged
    {
        public Assesment Assessment { get; set; } // No requiere notificación

        public string EvNumber { get; set; } // No requiere notificación

        // Propiedad Select (con notificación)
        private bool _select;
        public bool Select
        {
            get => _select;
            set
            {
                if (_select != value)
                {
                    _select = value;
                    OnPropertyChanged(nameof(Select));
                }
            }
        }

        // Evento para notificar cambios
        public event PropertyChangedEventHandler PropertyChanged;

        // Método para invocar el evento
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Marker payload for the calendar. GetAssesmetAndPutCalendar adds one empty instance per
    /// distinct date so that date gets an entry in Events.
    /// </summary>
    private class EventModel
    {
    }


    public ICommand commRefresh { get; set; }
    public ICommand commCalList { get; set; }
    public ICommand commCalList2 { get; set; }
    public ICommand commUpdateImages { get; set; }
    public ICommand commUpdateGeneralViewsAssessment { get; set; }

    public ICommand comAssessAnalysis { get; set; }

    /// <summary>
    /// Expression-bodied, so each read of the property builds a new Command. Runs the same delete
    /// flow as the "Delete All" menu option.
    /// </summary>
    public ICommand commDeleteImages => new Command(async () => {
        await GoAllSamples();
    });


    /// <summary>
    /// Back is handled by GoBack, which only leaves the page when no popup is open.
    /// </summary>
    public ICommand commBack => new Command(async () => {
        await GoBack();
    });

    public ICommand comMenu => new Command(async () => {
        await MenuSecundary();
    });

    public event PropertyChangedEventHandler PropertyChanged;

    public ICommand PrevMonthCommand => new Command( async () => {
        await PrevMonthC();
    });
  

    /// <summary>
    /// Built lazily on first read and then reused, unlike the expression-bodied commands above.
    /// </summary>
    public ICommand SettingsCommand
    {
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
    /// Resolves both the settings page and its view model from ServiceHelper and navigates only
    /// when both resolve. Init runs before binding so the page binds to prepared values. PushAsync
    /// is not awaited, so the method returns before navigation finishes, and the catch only sees
    /// errors thrown before that point.
    /// </summary>
    private void SettingsCommandExecute()
    {
        try
        {
            AppSettingsView appSettingsView = ServiceHelper.GetService<AppSettingsView>();

            var appSettingsViewModel = ServiceHelper.GetService<MiroLix.ViewModels.Settings.AppSettingsViewModel>();

            if (appSettingsView != null && appSettingsViewModel != null)
            {
                appSettingsViewModel?.Init();
                appSettingsView.BindingContext = appSettingsViewModel;
                Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushAsync(appSettingsView);
            }
               
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
        }
    }

    /// <summary>
    /// While a Mopups popup is on the stack, back does nothing here, which leaves the popup to
    /// close first.
    /// </summary>
    public async Task GoBack()
    {
        if (MopupService.Instance.PopupStack.Count < 1)
        {
            await GoInit();
        }        
    }

    /// <summary>
    /// Pops this page without animation, then asks the shared MainViewModel to show the trial view.
    /// The pop comes first so the trial view is reached from the page below.
    /// </summary>
    public async Task GoInit()
    {
        var mainViewModel = MainViewModel.GetInstance();
        await Application.Current.MainPage.Navigation.PopAsync(false);
        mainViewModel.GoTrialViewModel();

    }

    /// <summary>
    /// Moves the calendar back one month. AddMonths clamps the day, so 31 March becomes 28 or 29
    /// February and 15 March becomes 15 February.
    /// </summary>
    private async Task PrevMonthC()
    {
        DateTime value = MonthYear.AddMonths(-1);
        MonthYear = value;
    }
   
    /// <summary>
    /// Shows an action sheet with three options and dispatches on the exact returned text. A null
    /// result or "Cancel" returns without doing anything.
    /// </summary>
    private async Task MenuSecundary()
    {
        string optionEmpty = null;
        string opcion = await Application.Current.MainPage.CustomDisplayActionSheet(optionEmpty, "Cancel", (string)null, new string[] { "Upload All",  "Delete All", "Settings" });
        if (opcion == null || opcion == "Cancel") { return; }
        switch (opcion)
        {
            case "Assess. list":
                await GoAssessAnalysis();
                break;
            case "Upload All":
                await GoUploadImages();
                break;
            case "Delete All":
                await GoAllSamples();
                break;            
            case "Settings":
                SettingsCommandExecute();
                break;
        }
    }
    /// <summary>
    /// Busy flag bound to the page. goRefresh also reads it as a guard so a second refresh cannot
    /// start while one is running.
    /// </summary>
    public bool IsRunning
    {
        get { return isRunning; }
        set
        {
            if (isRunning != value)
            {
                isRunning = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRunning"));
            }
        }
    }
    public string Entrytext
    {
        get { return _entrytext; }
        set
        {
            if (_entrytext != value)
            {
                _entrytext = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Entrytext"));
            }
        }
    }
    public DateTime EntryDate
    {
        get { return _entryDate; }
        set
        {
            if (_entryDate != value)
            {
                _entryDate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EntryDate"));
            }
        }
    }
    public Trial Trial
    {
        get => trial;
        set
        {
			if (trial != value)
			{
				trial = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Trial"));
			}
        }
    }
	/// <summary>
	/// Replacing the list raises a change notification, but adding to the existing list does not.
	/// That is why SaveAssessmentsToDB wraps the list in a new List after appending to it.
	/// </summary>
	public List<Assesment> Assesments
	{
		get => assesments;
		set
		{
			if (assesments != value)
			{
				assesments = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Assesments"));
			}
		}
	}

    /// <summary>
    /// VisibleTable, VisibleCalendar and VisiblePlotGrid are switched together by goCalList,
    /// goCalList2 and GoAssessAnalysis, with VisibleTable as the state those toggles fall back to.
    /// </summary>
    public bool VisibleTable
    {
        get { return _visibleTable; }
        set
        {
            if (_visibleTable != value)
            {
                _visibleTable = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VisibleTable"));
            }
        }
    }

    public bool VisibleCalendar
    {
        get { return _visibleCalendar; }
        set
        {
            if (_visibleCalendar != value)
            {
                _visibleCalendar = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VisibleCalendar"));
            }
        }
    }

    public bool VisibleSpecificPath
    {
        get { return _visibleSpecificPath; }
        set
        {
            if (_visibleSpecificPath != value)
            {
                _visibleSpecificPath = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VisibleSpecificPath"));
            }
        }
    }

    public bool VisiblePlotGrid
    {
        get { return _visiblePlotGrid; }
        set
        {
            if (_visiblePlotGrid != value)
            {
                _visiblePlotGrid = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VisiblePlotGrid"));
            }
        }
    }

    /// <summary>
    /// Also acts as state: GoAssessAnalysis reads "Assess. Analysis" as list mode and "Assess.
    /// list" as calendar mode. Both strings must stay in sync with that method.
    /// </summary>
    public string TxtListAnalyis
    {
        get { return txtListAnalyis; }
        set
        {
            if (txtListAnalyis != value)
            {
                txtListAnalyis = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TxtListAnalyis"));
            }
        }
    }

    /// <summary>
    /// goRefresh branches on this value. iconRefresh means reload the list; any other icon means
    /// run the upload check and open the analysis.
    /// </summary>
    public string IconRefreshAnalysis
    {
        get { return iconRefreshAnalysis; }
        set
        {
            if (iconRefreshAnalysis != value)
            {
                iconRefreshAnalysis = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconRefreshAnalysis"));
            }
        }
    }

    public string IconCalendarList
    {
        get { return _iconCalendarList; }
        set
        {
            if (_iconCalendarList != value)
            {
                _iconCalendarList = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconCalendarList"));
            }
        }
    }

    public string IconCalendarList2
    {
        get { return _iconCalendarList2; }
        set
        {
            if (_iconCalendarList2 != value)
            {
                _iconCalendarList2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconCalendarList2"));
            }
        }
    }

    public List<AssessmentSel> ListAssDay
    {
        get => lAssDay;
        set
        {
            if (lAssDay != value)
            {
                lAssDay = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ListAssDay"));
            }
        }
    }

    public System.Diagnostics.Switch SelectAssDay
    {
        get => selectAssDay;
        set
        {
            if (selectAssDay != value)
            {
                selectAssDay = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectAssDay"));              
            }
        }
    }
    /// <summary>
    /// Month shown by the calendar. PrevMonthC and GoButCancelSelAssCommand move it.
    /// </summary>
    public DateTime MonthYear
    {
        get { return _monthYear; }
        set
        {
            if (_monthYear != value)
            {
                _monthYear = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MonthYear"));
            }
        }
    }
    public int Month
    {
        get { return _month; }
        set
        {
            if (_month != value)
            {
                _month = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Month"));
            }
        }
    }

    public int Year
    {
        get { return _year; }
        set
        {
            if (_year != value)
            {
                _year = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Year"));
            }
        }
    }

    public string MonthST
    {
        get { return monthST; }
        set
        {
            if (monthST != value)
            {
                monthST = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MonthST"));
            }
        }
    }
    /// <summary>
    /// Latest assessment date placed on the calendar. GoButCancelSelAssCommand restores MonthYear
    /// to it when no popup is open.
    /// </summary>
    private DateTime lastDate;
    /// <summary>
    /// The setter does work only when Assesments is loaded and the latch is off. Otherwise the
    /// value is dropped without being stored. It collects the assessments dated on the picked day
    /// into ListAssDay. One match opens the editor directly; more than one opens the pick popup.
    /// GoEditAssessment and SelectAssessmentView are started without awaiting, because a setter
    /// cannot await.
    /// </summary>
    public DateTime? SelectedDate
    {
        get => _selectedDate;
        set
        {

			if (Assesments != null && !bSelecData)
			{
                _selectedDate = value;

				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedDate"));
				// A new list is assigned through the property so the popup's binding is notified.
				// Items are then added through the field.
				ListAssDay = new List<AssessmentSel>();

				foreach (Assesment assess in Assesments)
				{
					// Equals compares the full DateTime with the boxed nullable value, so the time
					// of day must match too and a null pick matches nothing. bInit keeps picks
					// made before the first calendar build from opening anything.
					if (assess.EvDate.Equals(value) && bInit)
					{
						AssessmentSel aS = new AssessmentSel();
						aS.Assessment = assess;
						aS.EvNumber = assess.EvNumber;
						aS.Select = false;
						lAssDay.Add(aS);


					}

				}

				if (lAssDay != null)
				{
					if (lAssDay.Count > 0)
					{
						// Sets the latch before navigating, so the SelectedDate reset below and
						// any further picks cannot re-enter this block while the editor or popup
						// opens.
						bSelecData = true;
						if (lAssDay.Count == 1)
						{
							GoEditAssessment(lAssDay[0].Assessment);
							SelectedDate = default(DateTime?);
						}
						else
						{
							SelectAssessmentView();
						}

					}
				}
            }
        }
    }


    /// <summary>
    /// Builds the analysis view model for one assessment and pushes its page. Everything runs on
    /// the main thread queue, so the method returns before the page exists.
    /// </summary>
    private async Task GoEditAssAnalysis(Assesment assess)
    {
        var mainViewModel = MainViewModel.GetInstance();
        MainThread.BeginInvokeOnMainThread(() =>
        {
            mainViewModel.EditAssessmentAnalysis = new EditAssessmentAnalysisViewModel(assess, Trial);
            Application.Current.MainPage.Navigation.PushAsync(new EditAssessmentAnalysisPage());
            SelectedDate = default(DateTime?);
        });

    }


    /// <summary>
    /// Opens the pick popup with animation. The pick is then finished by GoButAcceptSelAss or
    /// GoButCancelSelAssCommand.
    /// </summary>
    private async Task SelectAssessmentView()
    {
        await MopupService.Instance.PushAsync(new PopupSelectAss(), true);
    }


    /// <summary>
    /// False until GetAssesmetAndPutCalendar has completed once. The SelectedDate setter finds no
    /// matches before then.
    /// </summary>
    private bool bInit = false;
    public EventCollection Events
    {
        set
        {
			if (events != value)
			{
				events = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Events"));
			}
        }
        get
        {
            return events;
        }
    }

    /// <summary>
    /// Reload entry point used after deleting or copying. It clears the day-pick latch and loads
    /// with bReflex false, so offline it falls back to the local store without an alert.
    /// </summary>
    public async Task GoTrialAssessmentsViewModel()
    { 
        bSelecData = false;
        await GetDataAssessment(Trial.Id, false);
    }
 

    private readonly IRestClientService _restClientService;



    /// <summary>
    /// Takes the REST client from ServiceHelper and the shared DataService instance.
    /// GetDataAssessment is started without awaiting, so the rest of the constructor runs at once
    /// and Assesments stays null until that load finishes. Commands and view flags are set here so
    /// the page opens in table view.
    /// </summary>
    public TrialAssessmentsViewModel(Trial trial)
    {
        _restClientService = ServiceHelper.GetService<IRestClientService>();
        apiService = new ApiService();
        dataService = DataService.Instance;     
        Trial = trial;

        GetDataAssessment(trial.Id, false);
        commUpdateGeneralViewsAssessment = new Command(async () =>
        {
            await GoUpdateGeneralViewsAssessment();
        });

        commUpdateImages = new Command(async () =>
        {
            await GoUploadImages();
        });

        comAssessAnalysis = new Command(async () =>
        {
            await GoAssessAnalysis();
        });

        commRefresh = new Command(async () =>
        {
            await goRefresh();
        });
        commCalList = new Command(async () =>
        {
            await goCalList();
        });

        commCalList2 = new Command(async () =>
        {
            await goCalList2();
        });

        IconCalendarList2 = iconCalendar2;
        IconCalendarList = iconCalendar;
        IconRefreshAnalysis = iconRefresh;
        TxtListAnalyis = "Assess. Analysis";
        VisiblePlotGrid = false;
        VisibleCalendar = false;
        VisibleSpecificPath = false;
        VisibleTable = true;
        bSelecData = false;
        Events = new EventCollection();
        noSave = false;
    }


    /// <summary>
    /// Repeats the constructor's load and reset, but keeps the REST client, commCalList,
    /// commCalList2, the calendar icons and VisibleSpecificPath as they are. Assigning Trial its
    /// own field changes nothing and raises no notification. The load is again not awaited.
    /// </summary>
    public async Task Refesh()
    {
        apiService = new ApiService();
        dataService = DataService.Instance;
        Trial = trial;
        GetDataAssessment(trial.Id, false);
        commUpdateGeneralViewsAssessment = new Command(async () =>
        {
            await GoUpdateGeneralViewsAssessment();
        });

        commUpdateImages = new Command(async () =>
        {
            await GoUploadImages();
        });

        comAssessAnalysis = new Command(async () =>
        {
            await GoAssessAnalysis();
        });

        commRefresh = new Command(async () =>
        {
            await goRefresh();
        });


        IconRefreshAnalysis = iconRefresh;
        TxtListAnalyis = "Assess. Analysis";
        VisibleCalendar = false;
        VisiblePlotGrid = false;
        VisibleTable = true;
        bSelecData = false;

        Events = new EventCollection();
        noSave = false;
    }
    /// <summary>
    /// Optionally reloads, then rebuilds Events from Assesments, adding a date only when it differs
    /// from the previous one. This relies on the loaders sorting by date: dates 3, 3 and 7 May give
    /// entries for 3 and 7 May. The last distinct date, which is the latest, sets Month, Year,
    /// MonthYear, MonthST and lastDate. With an empty list the date stays at DateTime's default of
    /// 1 January year 1. The method also clears IsRunning and sets bInit.
    /// </summary>
    public async Task GetAssesmetAndPutCalendar( bool actAss)
    {
        if (actAss)
        {
            await GetDataAssessment(Trial.Id, false);
        }

        Events = new EventCollection();

        DateTime lDate = new DateTime();

        foreach (Assesment assess in Assesments)
        {
            // A new EventCollection starts empty, and only date changes add entries, so each date
            // is added once.
            if (assess.EvDate != lDate)
            {
                List<EventModel> ev1 = new List<EventModel>
                {
                    new EventModel()
                };
                Events.Add(assess.EvDate, ev1);

                lDate = assess.EvDate;
            }
        }
        Month = lDate.Month;
        Year = lDate.Year;

        MonthYear = lDate;

        MonthST = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Month);
        lastDate = lDate; 
        IsRunning = false;
        bInit = true;
    }


    /// <summary>
    /// Copies the trial's Code and NumPlots onto the assessment, installs a new
    /// EditAssessmentViewModel on MainViewModel and pushes the edit page. All of this is queued on
    /// the main thread, so the catch only covers getting the MainViewModel instance.
    /// </summary>
    public async Task GoEditAssessment(Assesment assesment)
    {
        MainViewModel mainViewModel;
        try
        {
            mainViewModel = MainViewModel.GetInstance();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                assesment.CodeTrial = Trial.Code;
                assesment.NumPlots = Trial.NumPlots;
                mainViewModel.EditAssessment = new EditAssessmentViewModel(assesment, Trial);
                Application.Current.MainPage.Navigation.PushAsync(new EditAssessmentPage());

            });
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            return;          

        }

    }

    /// <summary>
    /// Toggles between table and calendar. Switching to the calendar needs at least one loaded
    /// assessment and reloads from the server first. Switching back always resets to the table and
    /// restores both icons.
    /// </summary>
    public async Task goCalList()
    {
        if (IconCalendarList == iconCalendar)
        {
            if (Assesments.Count > 0)
            {
                IconCalendarList = "ic_list.png";
                IconCalendarList2 = iconCalendar2;
                VisibleCalendar = true;
                VisibleTable = false;
                VisiblePlotGrid = false;
                await GetAssesmetAndPutCalendar(true);
            }
            
        }
        else
        {
            IconCalendarList = iconCalendar;
            IconCalendarList2 = iconCalendar2;
            VisiblePlotGrid = false;
            VisibleCalendar = false;
            VisibleTable = true;
        }
    }
    /// <summary>
    /// Toggles the plot grid the same way. The calendar icon is reset in both branches so only one
    /// toggle shows the list icon at a time.
    /// </summary>
    public async Task goCalList2()
    {
        if (IconCalendarList2 == iconCalendar2)
        {
            IconCalendarList = iconCalendar;
            IconCalendarList2 = "ic_list.png";
            VisiblePlotGrid = true;
            VisibleCalendar = false;
            VisibleTable = false;
        }
        else
        {
            IconCalendarList = iconCalendar;
            IconCalendarList2 = iconCalendar2;
            VisiblePlotGrid = false;
            VisibleCalendar = false;
            VisibleTable = true;
        }
    }

   

    /// <summary>
    /// Either reloads the list or, in analysis mode, checks for unsent data and then opens the
    /// assessment analysis. The IsRunning check makes repeated taps a no-op while a run is active.
    /// Every path ends by rebuilding the calendar without reloading, which also clears IsRunning,
    /// except the early return when no list is loaded.
    /// </summary>
    public async Task goRefresh()
    {
        try
        {
            if(IsRunning) { return; }
            IsRunning = true;

            if (IconRefreshAnalysis == iconRefresh) //REFRESH
            {
                // bReflex true makes GetDataAssessment show an offline alert and keep the current
                // list instead of falling back to the local store.
                await this.GetDataAssessment(Trial.Id, true);
            }
            else //UPLOAD LIST
            {

                listAssGetSer.Clear();

                var mainViewModel = MainViewModel.GetInstance();

                string lAss = "";
                List<Assesment> assPenUp = new List<Assesment>();

                if(Assesments == null) { return; }
                    foreach (Assesment ass in Assesments)
				{
					bool bUpload = false;
					// Together with the next test, this takes assessments dated today or earlier
					// and leaves out future ones.
					if (ass.EvDate.Date < DateTime.Now.Date)
					{
						listAssGetSer.Add(ass);
						bUpload = true;
					}
					if (ass.EvDate.Date == DateTime.Now.Date)
					{
						listAssGetSer.Add(ass);
						bUpload = true;

					}
					if (bUpload)
					{

						// An assessment has unsent data if a local combination is neither uploaded
						// nor an image and is longer than 3 characters, or if a sample is marked
						// forUpload and has an image other than "noimages.png".
						List<CombinationsBD> lComb = await dataService.GetCombinationBD(ass.Id);
						CombinationsBD iSv = lComb.Find(x => x.IsUpload == false && x.IsImage == false && x.Combination.Length > 3);

						List<Sample> samNot = await dataService.GetSamplesBD(Trial.Id, ass.Id);

						// The single | evaluates both sides before combining them.
						if (samNot.Find(x => x.forUpload == true && x.ImageLocal.ToLower() != "noimages.png" && x.AssessmentId == ass.Id) != null | iSv != null)
						{
							if (lAss != "") { lAss = lAss + ","; }
							// Builds the label shown in the prompt. EvNumbers 001 and 002 give "
							// 001 , 002 ".
							lAss = lAss + " " + ass.EvNumber + " ";

							assPenUp.Add(ass);
						}
					}
				}


				// Going offline does not stop the flow. It only warns that the analysis will use
				// the samples held in the app.
				var urlValid = Application.Current.Resources["UrlAPI"].ToString();
				bool connection = await apiService.CheckConnectionAsync(urlValid);
				if (!connection)
				{
					await Application.Current.MainPage.DisplayAlert("App is working offline", "Assessment Analysis will manage only current Samples in the APP", "Accept");
				}

				// Asks only when something is pending and the server is reachable. The & evaluates
				// both operands.
				if (lAss != "" & connection)
				{
					bool sNow = await Application.Current.MainPage.DisplayAlert("There are Samples which have not been uploaded.", "Assessment " + lAss + " has Samples which have not been uploaded. Do you want to upload those Samples? \u200BUploaded Samples cannot be edited in the App afterwards.", "Yes", "No");
					if (sNow)
					{
						foreach(Assesment assUp in assPenUp)
						{
							// EditAssessment is reused when present and only created from a
							// pending assessment when missing. Each pass calls UploadAllSamples
							// with assPenUp.
							if (mainViewModel.EditAssessment == null && assUp != null)
							{
								mainViewModel.EditAssessment = new EditAssessmentViewModel(assUp, Trial);
							}

							IsRunning = true;

							mainViewModel.EditAssessment.isUploadAnalysis = true;

							await mainViewModel.EditAssessment.UploadAllSamples("TRIAL", Trial.Id, 0, assPenUp, null);

							noSave = true;
						}
						
					}
					else
					{
						// Declining the upload opens the analysis built with false as its second
						// argument. The branch below, taken when nothing is pending or the app is
						// offline, passes true and also sets bValueServer.
						mainViewModel.AssessmentAnalysis = new AssessmentAnalysisViewModel(Trial, false);
						await mainViewModel.AssessmentAnalysis.getDataAssessment(Trial.Id, false);
						mainViewModel.AssessmentAnalysis.LoadAssessmentAnalysisWithDefaultValues();
					}

				}
				else
				{
					mainViewModel.AssessmentAnalysis = new AssessmentAnalysisViewModel(Trial,true);
					await mainViewModel.AssessmentAnalysis.getDataAssessment(Trial.Id, false);
					mainViewModel.AssessmentAnalysis.bValueServer = true;
					mainViewModel.AssessmentAnalysis.LoadAssessmentAnalysisWithDefaultValues();
				}
			}

			await GetAssesmetAndPutCalendar(false);

		}
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    /// <summary>
    /// Switches between list and calendar mode, using TxtListAnalyis as the state. Entering
    /// calendar mode reloads and builds the calendar. Leaving it resets the icon and text first, so
    /// the goRefresh that follows takes its reload branch.
    /// </summary>
    public async Task GoAssessAnalysis()
    {
        try
        {
            if (TxtListAnalyis == "Assess. Analysis")
            {
                IconRefreshAnalysis = "ic_view_list.png";
                TxtListAnalyis = "Assess. list";
                VisibleCalendar = true;
                VisibleTable = false;
                await GetAssesmetAndPutCalendar(true);


            }
            else
            {
                IconRefreshAnalysis = iconRefresh;
                TxtListAnalyis = "Assess. Analysis";
                VisibleCalendar = false;
                VisibleTable = true;
                await goRefresh();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    /// <summary>
    /// Uploading needs a connection; offline it alerts and stops. It borrows MainViewModel's
    /// EditAssessment, creating one from the first assessment only when none exists, and sends
    /// every general view of the trial.
    /// </summary>
    public async Task GoUpdateGeneralViewsAssessment()
    {

        var urlValid = Application.Current.Resources["UrlAPI"].ToString();

        if (!await apiService.CheckConnectionAsync(urlValid))
        {

            await Application.Current.MainPage.DisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan server", "Accept");

            IsRunning = false;

            return;

        }

        var mainViewModel = MainViewModel.GetInstance();
        IsRunning = true;

        if (mainViewModel.EditAssessment == null && Assesments != null)
        {
           mainViewModel.EditAssessment = new EditAssessmentViewModel(Assesments[0], Trial);
        }

        await mainViewModel.EditAssessment.UploadAllGeneralViews("TRIAL", Trial.Id, 0, null);

        IsRunning = false;

    }


    /// <summary>
    /// Same flow as the general-view upload, but it calls UploadAllSamples for the whole trial with
    /// no assessment list.
    /// </summary>
    public async Task GoUploadImages()
    {
        string urlValid = Application.Current.Resources["UrlAPI"].ToString();

        if (!await apiService.CheckConnectionAsync(urlValid))
        {

            await Application.Current.MainPage.DisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan server", "Accept");
            IsRunning = false;

            return;

        }

        var mainViewModel = MainViewModel.GetInstance();

        IsRunning = true;
        

        if(mainViewModel.EditAssessment == null && Assesments != null)
        {
            mainViewModel.EditAssessment = new EditAssessmentViewModel(Assesments[0], Trial);
        }

        await mainViewModel.EditAssessment.UploadAllSamples("TRIAL", Trial.Id, 0, null, null);

        IsRunning=false;
    }

    /// <summary>
    /// DataService shows the confirmation text itself. A "NoImage" result means there was nothing
    /// to delete and is reported to the user.
    /// </summary>
    public async Task DeleteGenearlView()
    {
        string result = await dataService.DeleteImagesVideosGenTrial(Trial.Id,
                            "Are you sure you want to delete all General Images and Videos of all Assessments in this Trial? " +
                            "(Already uploaded images and videos will still be shown in the carrussel) (Be aware that not uploaded images will be lost)", true);
        if (result == "NoImage")
        {
            await Application.Current.MainPage.DisplayAlert("Delete All General Views", "There are no General Images or Videos to delete", "Accept");
        }
        IsRunning = false;
    }

    /// <summary>
    /// Runs three delete steps in order: sample images, then the evaluations of each assessment in
    /// this trial, then general views. The evaluation prompt is shown until one call returns
    /// "Delete"; after that, later assessments are processed without asking again. "Cancel" stops
    /// everything, including the general-view step. The "nothing to delete" alert is based on the
    /// last assessment's result and the image result.
    /// </summary>
    public async Task GoAllSamples()
    {
        string resultImg = await dataService.DeleteImagesTrial(Trial.Id,
                           "Are you sure you want to delete all Sample Images of all Assessments in this Trial? " +
                           "(Already uploaded images will still be shown in the carrussel) (Be aware that not uploaded images will be lost)", true);
        List<Assesment> ListAss =  Assesments.FindAll(n => n.TrialId == Trial.Id);

        string resultDel = "";

        bool sMenDelNoImage = true;

        foreach (Assesment item in ListAss)
        {
            resultDel = await dataService.DeleteCombinationsNoImageTrial(item.Id,
                "Are you sure you want to delete all Sample evaluations in this Trial?", sMenDelNoImage);

            if (resultDel == "Delete")
            {
                sMenDelNoImage = false;
            }

            if (resultDel == "Cancel")
            {
                IsRunning = false;
                return;
            }
        }


        if(resultDel=="No_Delete" && resultImg == "NoImage")
        {
            await Application.Current.MainPage.DisplayAlert("Delete All Samples", "There are no Samples to delete", "Accept");
        }
        IsRunning = false;
        await DeleteGenearlView();
        
    }

    /// <summary>
    /// Write-only so a list selection can open the editor for the chosen row. The call is not
    /// awaited.
    /// </summary>
    public Assesment SelectedItemAssessment
    {     
		set
		{
			GoEditAssessment(value);
		}
	}

    /// <summary>
    /// Offline, bReflex true alerts and leaves the list unchanged, while false loads from the local
    /// store. Online, queued local work is pushed in this order: pending copies, pending assessment
    /// edits, PartRate values, GS changes. Then the session is logged in if no cookie is held, the
    /// list is reloaded from the server, and it is saved locally if that load succeeded. Any
    /// exception clears IsRunning and shows a generic load alert.
    /// </summary>
    private async Task GetDataAssessment(long idTrial, bool bReflex)
	{
		try
		{
			IsRunning = true;

			var urlValid = Application.Current.Resources["UrlAPI"].ToString();

			if (!await apiService.CheckConnectionAsync(urlValid))
			{
				if (bReflex)
				{
					await Application.Current.MainPage.DisplayAlert("App is working offline", "Assessment list cannot be updated when there is no connection with the SelraVan server", "Accept");
					IsRunning = false;
					return;
				}
				else
				{
					await LoadAssessmentsFromBD();
					IsRunning = false;
				}

			}
			else
			{
				var assessPenCopy = await dataService.GetAssessmentPendingCopy();

				if (assessPenCopy != null)
				{
					if (assessPenCopy.Count > 0)
					{
						foreach (var assessPC in assessPenCopy)
						{

							// ExitEvalNumber makes sure the EvNumber is free on the server,
							// prompting for a new one when needed. It returns null when the user
							// deleted the local copy, and that copy is then skipped.
							var change = await ExitEvalNumber(assessPC);

							if (change != null)
							{
								assessPC.EvNumber = change.EvNumber;

								if (!assessPC.CancelAssessment)
								{

									// existBD true keeps GoCopyAssessment from reloading the list.
									// After a successful copy, the new server record is looked up
									// by trial and EvNumber, and SaveAssessChangeIdSample moves
									// local data from the temporary id to the server id.
									if (await GoCopyAssessment(assessPC.CopyId, assessPC.EvNumber, assessPC.EvDate, true))
									{
										var newAss = await GetAssessNew(assessPC.TrialId, assessPC.EvNumber);

										var resul = await dataService.SaveAssessChangeIdSample(assessPC.Id, newAss.Id, assessPC, newAss);

										// If that move fails, the method stops early. It loads
										// from the local store when a pending copy belongs to the
										// trial on screen, and from the server otherwise.
										if (!resul)
										{
											foreach (Assesment a in assessPenCopy)
											{
												if (a.TrialId == this.Trial.Id)
												{
													await this.LoadAssessmentsFromBD();
													IsRunning = false;
													return;
												}
											}

											await this.LoadAssessmentsFromAPI(idTrial);
											IsRunning = false;
											return;

										}
									}


								}


							}

						}
					}
				}

				var assess = await dataService.UpdateAssessmentPendingUpload();

				if (assess != null)
				{
					if (assess.Count > 0)
					{
						foreach (var a in assess)
						{
							// Each assessment marked as pending upload is sent through
							// goSaveAssessment, one at a time, in the order DataService returns
							// them.
							await goSaveAssessment(a.Id, a.EvNumber, a.EvDate, a.Comment, a.TrialId, a.CodeTrial);
						}
					}
				}


				var pRate = await dataService.GetAllPartRatePen();

				if (pRate != null)
				{
					if (pRate.Count > 0)
					{
						foreach (var ev in pRate)
						{
							// The result of each PartRate post is not checked here.
							await goSavePartRate(ev.IdAssessment, ev.IdPartRated, ev.Resul);
						}
					}
				}


				var gsChanges = await dataService.GetAllGSChange();

				if (gsChanges != null)
				{
					foreach (var gsChange in gsChanges)
					{
						// A queued GS change is removed only when the server call returns "true".
						// "NoConnection" and "false" leave it queued for the next online load.
						if (gsChange.Type == "Crop")
						{
							string resul = await goSaveChangeGSCrop(gsChange.AssessmentId, gsChange.CropId, gsChange.Gs_from, gsChange.Gs_to);
							if (resul == "true")
							{
								await dataService.DeleteGSChange(gsChange.AssessmentId, gsChange.CropId, 0);
							}
						}

						if (gsChange.Type == "Organism")
						{
							string resul = await goSaveChangeGSOrganism(gsChange.AssessmentId, gsChange.OrganismId, gsChange.Gs_from, gsChange.Gs_to);
							if (resul == "true")
							{
								await dataService.DeleteGSChange(gsChange.AssessmentId, 0, gsChange.OrganismId);
							}
						}
					}
				}


				// Logs in again when no cookie is held. The user name comes from Preferences and
				// the password from SecureStorage, each defaulting to an empty string.
				if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
				{
					var url = Application.Current.Resources["UrlAPI"].ToString();
					var prefix = Application.Current.Resources["PrefAPI"].ToString();
					var userName = Preferences.Get("LastUserName", "");
					var password = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

					await MainViewModel.GetInstance().Login.GetCookiesAsync(url, prefix, "/auth/login/", userName, password);

					Uri baseAddress = new Uri(url + prefix + "/auth/login/");
					CookieCollection cookieC = MainViewModel.GetInstance().cookies.GetCookies(baseAddress);

				}

				var load = await this.LoadAssessmentsFromAPI(idTrial);

				// SaveAssessmentsToDB is started without awaiting, so IsRunning is cleared before
				// the local write finishes.
				if (load)
				{
					SaveAssessmentsToDB();
				}

				IsRunning = false;
			}
		}
		catch (Exception ex)
		{
			IsRunning = false;

			await Application.Current.MainPage.DisplayAlert("Load Trials", "Error getting the trials", "ACCEPT");
			Crashes.TrackError(ex);
		}
    }
    /// <summary>
    /// Posts one PartRate value as three multipart fields. Offline it returns false without telling
    /// the user. True only when the HTTP call succeeds and the returned entity reports success.
    /// Failures show an alert, and exceptions are logged and reported to Crashes.
    /// </summary>
    public async Task<bool> goSavePartRate(long idAssessment, long idPartRate, long valuePR)
    {
        try
        {

             
            apiService = new ApiService();
            string urlValid = Application.Current.Resources["UrlAPI"].ToString();

            if (!await apiService.CheckConnectionAsync(urlValid))
            {

                return false;

            }

            if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
            {
                var url = Application.Current.Resources["UrlAPI"].ToString();
                var prefix = Application.Current.Resources["PrefAPI"].ToString();
                var userName = Preferences.Get("LastUserName", "");
                var password = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

                await MainViewModel.GetInstance().Login.GetCookiesAsync(url, prefix, "/auth/login/", userName, password);

                Uri baseAddress = new Uri(url + prefix + "/auth/login/");
                CookieCollection cookieC = MainViewModel.GetInstance().cookies.GetCookies(baseAddress);

            }

            HttpContent valueAss = new StringContent(idAssessment.ToString());
            HttpContent valuepRate = new StringContent(idPartRate.ToString());
            HttpContent textSample = new StringContent(valuePR.ToString());

            var multiContent = new MultipartFormDataContent();
            multiContent.Add(valueAss, "assessment");
            multiContent.Add(valuepRate, "part_rated");
            multiContent.Add(textSample, "value");

            var response = await _restClientService.PostAsync<Response>("/edit/assessment_subsamples/", multiContent);

            if (!response.IsSuccessful || response.Entity == null || !response.Entity.success)
            {

                await Application.Current.MainPage.DisplayAlert("Error change subsamples", "Fail in the change try again", "ACCEPT");
                return false;
            }
            else
            {

                return true;

            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);

            Crashes.TrackError(ex);
            return false;
        }

    }

    /// <summary>
    /// Offline with existBD false, it turns the matching list item itself into a local copy and
    /// reloads; offline always returns false. Online, it posts the duplicate request. An HTML body
    /// or a "Wrong parameters" error returns false, and the latter also cancels the local copy. A
    /// "already exists in the trial" error counts as success. With existBD false, a success reloads
    /// from the server and then runs the full load.
    /// </summary>
    public async Task<bool> GoCopyAssessment(long idAss, string entryText, DateTime entryDate, bool existBD)
    {

        try
        {
            apiService = new ApiService();
            string urlValid = Application.Current.Resources["UrlAPI"].ToString();

            if (!await apiService.CheckConnectionAsync(urlValid))
            {
                if (!existBD)
                {
                    foreach(var a in Assesments)
                    {
                        if(a.Id == idAss)
                        {
                            Assesment assessment = (Assesment)a;

                            assessment.EvNumber = entryText; 
                            assessment.EvDate = entryDate;
                            assessment.Comment = "";
                            // The temporary id is the clock formatted as month, day, hour, minute
                            // and second. 5 March 14:07:09 gives "0305140709", parsed as
                            // 305140709. The largest possible value, 1231235959, still fits in an
                            // int.
                            assessment.Id = int.Parse(DateTime.Now.ToString("MMddHHmmss"));
                            assessment.CopyId = idAss;
                            assessment.SaveSer = true;
                            assessment.BoolCopy = true;
                            assessment.BoolDel = true;
                            assessment.NumImages = 0;
                            assessment.NumPlotsWithImages = 0;
                            assessment.NumPlotsWithAssessments = 0;  

                            await dataService.InsertAssessment(assessment);
                            await GoTrialAssessmentsViewModel();
                        }
                    }
                }

                return false;

            }

            if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
            {
                var url = Application.Current.Resources["UrlAPI"].ToString();
                var prefix = Application.Current.Resources["PrefAPI"].ToString();
                var userName = Preferences.Get("LastUserName", "");
                var password = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

                await MainViewModel.GetInstance().Login.GetCookiesAsync(url, prefix, "/auth/login/", userName, password);

                Uri baseAddress = new Uri(url + prefix + "/auth/login/");
                CookieCollection cookieC = MainViewModel.GetInstance().cookies.GetCookies(baseAddress);

            }

            IsRunning = true;

            HttpContent valueAss = new StringContent(idAss.ToString());
            HttpContent valueEvNum = new StringContent(entryText);
            // The server receives the date as yyyy-MM-dd, so any time part of entryDate is
            // dropped.
            HttpContent valueEvDate = new StringContent(entryDate.ToString("yyyy-MM-dd"));

            var multiContent = new MultipartFormDataContent();
            multiContent.Add(valueAss, "assessment");
            multiContent.Add(valueEvNum, "ev_number");
            multiContent.Add(valueEvDate, "ev_date");

            var response = await _restClientService.PostAsync<Response>("/add/duplicate_assessment/", multiContent);

            if (!response.IsSuccessful)
            {
                return false;              
            }
            else
            {
                if(response.TextResponse.Contains("<html>"))
                {
                    return false;
                }

                if (!response.Entity.success)
                {
                    if (response.Entity.errors.Contains("Wrong parameters"))
                    {
                        await Application.Current.MainPage.DisplayAlert("Error copy assessment: " + entryText, "The assessment: " + trial.Code +
                            " - " + entryText + " couldn't be created because it is a copy of an Assessment which doesn`t exist in the server.", "ACCEPT");

                        await dataService.CancelAssessmentUpdate(idAss);

                        return false;

                    }
                    else
                    {
                        if (!response.Entity.errors.Contains("already exists in the trial"))
                        {
                            await Application.Current.MainPage.DisplayAlert("Error copy assessment: " + entryText, response.Entity.errors, "ACCEPT");

                            return false;
                        }
                    }

                }
                if (!existBD)
                {
                    await LoadAssessmentsFromAPI(Trial.Id);

                    await GetDataAssessment(Trial.Id, false);
                }

                return true;
            }

           
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Crashes.TrackError(ex);
            return false;
        }

    }

    /// <summary>
    /// Copies the GS values of an old assessment onto the new one with the given EvNumber, after
    /// reloading the list. The original is found by id and the new one by EvNumber, with the last
    /// match winning. Both start as fresh instances, so an unmatched one stays empty rather than
    /// null. When any change was queued locally, the new assessment is marked SaveSer and the list
    /// is reloaded.
    /// </summary>
    public async Task CopyGSOldAssessment(long idOldAssessment, string ev_numberNew)
    {
        try
        {
            await GetDataAssessment(Trial.Id, false);

            Assesment originalAssess = new Assesment();
            Assesment newAssess = new Assesment();

            foreach (var assessment in Assesments)
            {

                if (assessment.Id == idOldAssessment)
                {
                    originalAssess = (Assesment)assessment;
                }


                if (assessment.EvNumber == ev_numberNew)
                {
                    newAssess = assessment;
                }


            }

            if (originalAssess != null && newAssess != null && originalAssess.EvNumber != newAssess.EvNumber)
            {
                if (originalAssess.Crops != null)
                {
                    bool actu = false;
                    for (int i = 0; i < originalAssess.Crops.Length; i++)
                    {
                        // && binds tighter than ||, so the crop is copied when either GsFrom or
                        // GsTo is non-empty.
                        if (originalAssess.Crops[i].GsFrom != null && originalAssess.Crops[i].GsFrom != "" || originalAssess.Crops[i].GsTo != null && originalAssess.Crops[i].GsTo != "")
                        {

                            for (int y = 0; y < newAssess.Crops.Length; y++)
                            {
                                // Crops are matched by CropType.Name. A crop post that does not
                                // return "true" is also queued locally as a "Crop" GSChangesBD
                                // row.
                                if (originalAssess.Crops[i].CropType.Name == newAssess.Crops[y].CropType.Name)
                                {
                                    var resul = await goSaveChangeGSCrop(newAssess.Id, newAssess.Crops[y].Id, originalAssess.Crops[i].GsFrom, originalAssess.Crops[i].GsTo);

                                    if (resul != "true")
                                    {
                                        GSChangesBD gSChanges = new GSChangesBD();
                                        gSChanges.AssessmentId = newAssess.Id;
                                        gSChanges.CropId = newAssess.Crops[y].Id;
                                        gSChanges.OrganismId = 0;
                                        gSChanges.Gs_from = originalAssess.Crops[i].GsFrom;
                                        gSChanges.Gs_to = originalAssess.Crops[i].GsTo;
                                        gSChanges.Type = "Crop";

                                        await dataService.InserOrReplaceGSChange(gSChanges);
                                        actu = true;
                                    }


                                }


                            }
                        }

                        if (originalAssess.Crops[i].Organisms != null && originalAssess.Crops[i].Organisms != null)
                        {

                            for (int o = 0; o < originalAssess.Crops[i].Organisms.Length; o++)
                            {
                                if (originalAssess.Crops[i].Organisms[o].GsFrom != null && originalAssess.Crops[i].Organisms[o].GsFrom != "" || originalAssess.Crops[i].Organisms[o].GsTo != null && originalAssess.Crops[i].Organisms[o].GsTo != "")
                                {
                                    // Organisms are searched under the crop at the same index i in
                                    // the new assessment, and matched by OrganismType.Name.
                                    for (int x = 0; x < newAssess.Crops[i].Organisms.Length; x++)
                                    {
                                        if (originalAssess.Crops[i].Organisms[o].OrganismType.Name == newAssess.Crops[i].Organisms[x].OrganismType.Name)
                                        {

                                            var resul = await goSaveChangeGSOrganism(newAssess.Id, newAssess.Crops[i].Organisms[x].Id, originalAssess.Crops[i].Organisms[o].GsFrom, originalAssess.Crops[i].Organisms[o].GsTo);

                                            if (resul == "true")
                                            {

                                                GSChangesBD gSChanges = new GSChangesBD();
                                                gSChanges.AssessmentId = newAssess.Id;
                                                gSChanges.CropId = 0;
                                                gSChanges.OrganismId = newAssess.Crops[i].Organisms[x].Id;
                                                gSChanges.Gs_from = originalAssess.Crops[i].Organisms[o].GsFrom;
                                                gSChanges.Gs_to = originalAssess.Crops[i].Organisms[o].GsTo;
                                                gSChanges.Type = "Organism";

                                                await dataService.InserOrReplaceGSChange(gSChanges);
                                                actu = true;
                                            }

                                        }


                                    }
                                }

                            }


                        }
                    }

                    if (actu)
                    {
                        await dataService.UpadateSaveSerAssessment(newAssess.Id, true);
                        await GetDataAssessment(Trial.Id, false);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }

    }

    /// <summary>
    /// GETs the trial's assessments, for example "/info/assessments/?trial_id=42" for trial 42.
    /// Locally cancelled copies are added to the result, and the list is sorted by date and
    /// assigned to Assesments. Each assessment then gets its row commands: delete always, and
    /// either the cancel message or the copy command depending on CancelAssessment.
    /// </summary>
    public async Task<bool> LoadAssessmentsFromAPI(long idTrial)
    {
        try
        {
            var mainViewModelLogin = MainViewModel.GetInstance();

            var url = Application.Current.Resources["UrlAPI"].ToString();
            var prefix = Application.Current.Resources["PrefAPI"].ToString();

            if (mainViewModelLogin.cookies == null || mainViewModelLogin.cookies.Count < 1)
            {
                var userName = Preferences.Get("LastUserName", "");
                var password = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

                await MainViewModel.GetInstance().Login.GetCookiesAsync(url, prefix, "/auth/login/", userName, password);

                Uri baseAddress = new Uri(url + prefix + "/auth/login/");
                CookieCollection cookieC = MainViewModel.GetInstance().cookies.GetCookies(baseAddress);

            }
            string postUrl;

            postUrl = "/info/assessments/";
            postUrl = postUrl + "?trial_id=" + idTrial.ToString();

              
            var response = await _restClientService.GetAsync<TrialAssesment>(postUrl);


            if (response.IsSuccessful)
            {
                TrialAssesment myAssess = response.Entity;

                var lAssBD = await dataService.LoadAssessmentCancel(idTrial);

                if (lAssBD != null)
                {
                    foreach (Assesment assessBD in lAssBD)
                    {
                        // Cancelled copies held locally are shown with the server list and flagged
                        // as not deletable here, although the loop below sets BoolDel again from
                        // CopyId.
                        assessBD.SaveSer = true;
                        assessBD.BoolCopy = true;
                        assessBD.BoolDel = false;
                        myAssess.Trial_assessments.Add(assessBD);
                    }
                }

                Assesments = myAssess.Trial_assessments.OrderBy(or => or.EvDate.Date.Ticks).ToList();

                var userName = Preferences.Get("LastUserName", "");

                foreach (Assesment assess in Assesments)
                {
                    assess.ShowMessage = new Command(async () =>
                    {
                        await ShowMessageComm();
                    });
                    assess.BoolCopy = true;
                    if (assess.CopyId > 0)
                    {
                        assess.BoolDel = true;
                    }
                    else
                    {
                        assess.BoolDel = false;
                    }
                    if (assess.CancelAssessment)
                    {
                        assess.ShowMessageCancel = new Command(() =>
                        {
                            ShowMessageCancelCom(assess.EvNumber, assess.Id);
                        });
                    }
                    else
                    {
                        assess.CopyAssessment = new Command(() =>
                        {
                            CopyAssessment(assess.Id, assess.EvNumber, assess.EvDate, assess.CopyId);
                        });
                    }
                }

                foreach (Assesment assess in Assesments)
                {

                    foreach (Crop crop in assess.Crops)
                    {

                        foreach (var organism in crop.Organisms.ToList().OrderBy(o => o.Id))
                        {

                            foreach (var comb in organism.Combinations.ToList().OrderBy(r => r.InternalOrder))
                            {
                                // A combination with InternalOrder 0 takes its locally stored
                                // order if one exists. Otherwise it takes ServerOrder, or max+1
                                // when that order is already taken. With orders 1 and 2 taken and
                                // ServerOrder 2, it gets 3. New values are stored so the next load
                                // finds them.
                                if (comb.InternalOrder == 0)
                                {
                                    var order = await dataService.GetOrderCombination(comb.Id);

                                    if (order != null && order.Count > 0)
                                    {
                                        comb.InternalOrder = order[0].InternalOrder;
                                    }
                                    else
                                    {
                                        if (organism.Combinations.Any(c => c.InternalOrder == comb.ServerOrder))
                                        {
                                            long maxValue = organism.Combinations.Max(c => c.InternalOrder);

                                            comb.InternalOrder = maxValue + 1;
                                        }
                                        else
                                        {
                                            comb.InternalOrder = comb.ServerOrder;
                                        }

                                        await dataService.InserOrReplaceOrderCombination(comb.Id, assess.Id, comb.InternalOrder);

                                    }
                                }
                            }
                        }

                    }

                    assess.DeleteAssessment = new Command(() =>
                    {
                        DeleteAssessmentNotUpload(assess.Id, assess.EvNumber);

                    });


                }
            }

            return true;
        }
		catch (Exception ex)
		{
			Console.WriteLine(ex.ToString());
			Console.Write(ex.StackTrace);
            Crashes.TrackError(ex);
            return false;
		}
    }

    /// <summary>
    /// Replaces Assesments with the trial's cancelled assessments from the local store, sorted by
    /// date, when there are any. It always returns true.
    /// </summary>
    public async Task<bool> LoadAssessmentsCancelBD(long idTrial)
    {
        var assBD = await dataService.LoadAssessmentCancel(idTrial);

        if (assBD != null)
        {
            if (assBD.Count > 0)
            {
                Assesments = assBD.OrderBy(or => or.EvDate.Date.Ticks).ToList();

                var lAssBD = Assesments;
                foreach(var a in assBD)
                {
                    lAssBD.Add(a);
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Loops until the assessment's EvNumber is free on the server. Each check goes through
    /// GetAssessNew, which also replaces Assesments. The prompt limits input to 3 characters.
    /// Cancelling offers to delete the local assessment, returning null on Yes and asking again on
    /// No. A 3-character number that is free is saved locally and returned; a taken one loops, and
    /// any other length shows an alert and loops.
    /// </summary>
    public async Task<Assesment> ExitEvalNumber(Assesment assessPC)
    {

        var notExit = true;

        while (notExit)
        {

            var result = await GetAssessNew(assessPC.TrialId, assessPC.EvNumber);

            if (result != null)
            {
                string evNumberAss = await Application.Current.MainPage.DisplayPromptAsync("The Eval. number: " + assessPC.EvNumber + " exists on the server", "Enter a new Eval. number", "ACCEPT", "CANCEL", "", 3);

                if (evNumberAss == null)
                {

                    var delSer = await Application.Current.MainPage.DisplayAlert("Delete local assessment?", "The assessment and all its values will be deleted", "Yes", "No");

                    if (delSer)
                    {

                        bool resulDel = await dataService.DeleteAssessmentNotUpload(assessPC.Id, " " + assessPC.CodeTrial + " " + assessPC.EvNumber + " ");

                        if (!resulDel)
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "An error occurred while deleting the assessment", "Accept");
                        }

                        return null;
                    }

                }
                else
                {
                    if (evNumberAss.Count() == 3)
                    {
                        assessPC.EvNumber = evNumberAss;

                        var resul = await GetAssessNew(assessPC.TrialId, assessPC.EvNumber);

                        if (resul == null)
                        {
                            await dataService.SetChangeEvNumber(assessPC.Id, assessPC.EvNumber);

                            return assessPC;
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert("Incorrect length", "Eval. number must be 3 characters", "ACCEPT");
                    }
                }

            }
            else
            {
                return assessPC;
            }

        }

        return assessPC;

    }
    /// <summary>
    /// Fetches the trial's assessment list, replaces Assesments with it sorted by date, and returns
    /// the first assessment whose EvNumber matches. Returns null when there is no match, the call
    /// is unsuccessful, or an exception is caught.
    /// </summary>
    public async Task<Assesment> GetAssessNew(long idTrial, string evNumber)
    {

        try
        {

            string postUrl;

            postUrl = "/info/assessments/";
            postUrl = postUrl + "?trial_id=" + idTrial.ToString();

            var response = await _restClientService.GetAsync<TrialAssesment>(postUrl);

            if (response.IsSuccessful)
            {
                var myAssess = response.Entity;

                Assesments = myAssess.Trial_assessments.OrderBy(or => or.EvDate.Date.Ticks).ToList();

                foreach (Assesment assess in Assesments)
                {
                    if (assess.EvNumber == evNumber)
                    {
                        return assess;
                    }
                }
            }

            return null;


        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Crashes.TrackError(ex);
            return null;
        }

    }

    /// <summary>
    /// DeleteAssessment returns a pair. When its first item is false, the second is appended and
    /// the list is rebuilt so the Assesments setter notifies. Missing CodeTrial values are filled
    /// from the trial. Combination orders are completed with the same rule used by
    /// LoadAssessmentsFromAPI, and the whole list is inserted locally.
    /// </summary>
    public async Task SaveAssessmentsToDB()
    {

        var resultD = await dataService.DeleteAssessment(trial.Id, Assesments);

        if (!resultD.Item1)
        {
            Assesments.Add(resultD.Item2);
            Assesments = new List<Assesment>(Assesments);
        }


		if (Assesments != null)
		{
            foreach (var ass in assesments)
            {
                if (ass.CodeTrial == null)
                {
                    ass.CodeTrial = trial.Code;
                }

                foreach (var crop in ass.Crops)
                {

                    foreach (var organism in crop.Organisms.ToList().OrderBy(o=>o.Id))
                    {

                        foreach (var comb in organism.Combinations.ToList().OrderBy(r=>r.InternalOrder))
                        {
                            if (comb.InternalOrder == 0)
                            {
                                var order = await dataService.GetOrderCombination(comb.Id);

                                if (order != null && order.Count > 0)
                                {
                                    comb.InternalOrder = order[0].InternalOrder;
                                }
                                else
                                {
                                    if (organism.Combinations.Any(c => c.InternalOrder == comb.ServerOrder))
                                    {
                                        long maxValue = organism.Combinations.Max(c => c.InternalOrder);

                                        comb.InternalOrder = maxValue + 1;
                                    }
                                    else
                                    {
                                        comb.InternalOrder = comb.ServerOrder;
                                    }

                                    await dataService.InserOrReplaceOrderCombination(comb.Id, ass.Id, comb.InternalOrder);



                                }
                            }
                        }
                    }

                }
            }
        }

        await dataService.InsertAssessments(Assesments);
    
    }

    /// <summary>
    /// Offline loader. It reads the trial's assessments from the local store and wires the same row
    /// commands as the server loader. ChangePEval is set when a predefined evaluation references
    /// the assessment. The list is sorted by date before it is assigned.
    /// </summary>
    public async Task LoadAssessmentsFromBD()
    {

        var trials = await dataService.GetAssessmentsBD(trial.Id);

        var userName = Preferences.Get("LastUserName", "");

        var predefinesBD = await dataService.GetAllPredefinedEvaluationAss();

        foreach (Assesment assess in trials)
        {
            assess.ShowMessage = new Command(async () =>
            {
                await ShowMessageComm();
            });
            assess.BoolCopy = true;
            assess.DeleteAssessment = new Command(() =>
            {
                DeleteAssessmentNotUpload(assess.Id, assess.EvNumber);
            });
            if (assess.CancelAssessment)
            {
                assess.SaveSer = true;
                assess.ShowMessageCancel = new Command(() =>
                {
                    ShowMessageCancelCom(assess.EvNumber, assess.Id);
                });
            }
            else
            {
                assess.CopyAssessment = new Command(() =>
                {
                    CopyAssessment(assess.Id, assess.EvNumber, assess.EvDate, assess.CopyId);
                });
            }
            if (assess.CopyId > 0)
            {
                assess.BoolCopy = true;
                assess.BoolDel = true;
            }
            else
            {
                assess.BoolDel = false;
            }

            var predefine = predefinesBD.Find(x => x.AssessmentId == assess.Id);

            if (predefine != null)
            {
                assess.ChangePEval = true;
            }
            else
            {
                assess.ChangePEval = false;
            }
        }


        Assesments = trials.OrderBy(or => or.EvDate.Date.Ticks).ToList();

    }
    #region Window CopyAssessment

    public ICommand ButCommand => new Command(async () => {
        await GoButCommand();
    });
    /// <summary>
    /// Handles Accept in the copy popup. The EvNumber must not already be in the list and must be
    /// exactly 3 characters. The copy then runs with existBD false, the trial's dates are updated
    /// and the popup closes. A failed copy still runs the date update.
    /// </summary>
    public async Task GoButCommand()
    {

        foreach (var ass in Assesments)
        {
            if (Entrytext == ass.EvNumber)
            {
                await App.Current.MainPage.DisplayAlert("Eval. repeated number", "You must enter an eval. number that does not exist in the assessment", "Accept");
                return;
            }

        }
        if (Entrytext.Length == 3)
        {
            await this.GoCopyAssessment(idSel, Entrytext, EntryDate, false);
            await RefreshDates(EntryDate);
            isPopupCopyAssessment = false;
            await TryPopAsyncMopupService();
        }
        else
        {
            await App.Current.MainPage.DisplayAlert("Incorrect length", "Eval. number must be 3 characters", "ACCEPT");
        }
    }
    /// <summary>
    /// Keeps the trial's date fields in MainViewModel.Trials in step with a new copy's date. A copy
    /// dated today sets the until-today date. Otherwise a until-today date equal to today is moved
    /// to dateNew when no assessment is dated today. The latest date follows dateNew when dateNew
    /// is not earlier than the newest assessment: with a newest of 15 June, a copy on 20 June sets
    /// it to 20 June. The change is shown and written locally.
    /// </summary>
    private async Task RefreshDates(DateTime dateNew)
    {
        var mainViewModel = MainViewModel.GetInstance();

        int index = mainViewModel.Trials.Trials.FindIndex(p => p.Id == trial.Id);

        if (index != -1)
        {

            if (dateNew == DateTime.Now.Date)
            {
                mainViewModel.Trials.Trials[index].Latest_assessment_date_ignoring_samples_until_today = dateNew;
            }
            else
            {
                if (mainViewModel.TrialAssessments.Assesments.FindIndex(p => p.EvDate == DateTime.Now.Date) == -1)
                {
                    if (mainViewModel.Trials.Trials[index].Latest_assessment_date_ignoring_samples_until_today == DateTime.Now.Date)
                    {
                        mainViewModel.Trials.Trials[index].Latest_assessment_date_ignoring_samples_until_today = dateNew;
                    }

                }
            }

            if (mainViewModel.TrialAssessments.Assesments.OrderByDescending(p => p.EvDate).FirstOrDefault().EvDate <= dateNew)
            {
                mainViewModel.Trials.Trials[index].Latest_assessment_date_ignoring_samples = dateNew;
            }


            mainViewModel.Trials.UpdateList(mainViewModel.Trials.Trials[index]);
            dataService = DataService.Instance;
            await dataService.UpdateDateTrial(mainViewModel.Trials.Trials[index]);
        }
        mainViewModel.Trials.ReflexTraining();
    }

    /// <summary>
    /// Pops the top popup only when one is open, so it can be called even if the popup has already
    /// closed.
    /// </summary>
    private async Task TryPopAsyncMopupService()
    {
        if (MopupService.Instance.PopupStack.Any())
        {
            await MopupService.Instance.PopAsync(true);
        }
    }

    #endregion

    #region Window Copy Assessment Cancel
    public ICommand ButCommandCancel => new Command(async () => {
        await GoButCommandCancel();
    });
    /// <summary>
    /// Closes the copy popup and clears the busy flag without copying anything.
    /// </summary>
    public async Task GoButCommandCancel()
    {
        try
        {
            isPopupCopyAssessment = false;
            await TryPopAsyncMopupService();
            IsRunning = false;
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);

        }
    }

    #endregion

    #region Window list plot/samples
    public ICommand ButCommandSelAssCancel => new Command(async () => {
        await GoButCancelSelAssCommand();
    });

    /// <summary>
    /// With no popup open, it only moves the calendar back to lastDate and leaves the latch set.
    /// Otherwise it clears the latch before resetting SelectedDate, so the setter accepts the null,
    /// stores it and rebuilds an empty ListAssDay.
    /// </summary>
    public async Task GoButCancelSelAssCommand()
    {
        if (MopupService.Instance.PopupStack.Count < 1)
        {

            MonthYear = lastDate;
            return;
        }

        bSelecData = false;
        await MopupService.Instance.PopAsync();

        SelectedDate = default(DateTime?);

    }

    public ICommand ButCommandSelAss => new Command(async () => {
        await GoButAcceptSelAss();
    });

    /// <summary>
    /// Opens an editor for every ticked entry, so ticking two pushes two edit pages, in list order.
    /// </summary>
    public async Task GoButAcceptSelAss()
    {

        foreach (var aux in ListAssDay)
        {
            if (aux.Select)
            {
                await GoEditAssessment(aux.Assessment);
            }
        }
        await TryPopAsyncMopupService();
    }

  

    #endregion

    /// <summary>
    /// Prepares the copy popup: the number is cleared, the date defaults to the source date, and
    /// idSel points to the source assessment. The popup flag is set after the push completes.
    /// </summary>
    public async Task CopyAssessment(long id, string ev_number, DateTime evDate, long copyId)
    {
        Entrytext = "";
        EntryDate = evDate;

        if (copyId > 0)
        {
            idSel = copyId;
        }
        else
        {
            idSel = id;
        }
        await MopupService.Instance.PushAsync(new PopupCopyAssessment(), true);
        isPopupCopyAssessment = true;
    }

    public async Task ShowMessageComm()
    {
        await Application.Current.MainPage.DisplayAlert("Warning", "Updating is pending in the server", "Accept");
    }
    /// <summary>
    /// The action sheet shows the cancel reason and an "Info" option. Info lists the local
    /// combinations of the assessment, each in the form ".- Plot = 3, Sample = 1, Part Rate = …,
    /// Values = …", joined without a separator. An empty result shows "Empty".
    /// </summary>
    public async Task ShowMessageCancelCom(string evNumber, long idAss)
    {
        string result = await Application.Current.MainPage.CustomDisplayActionSheet("Error copy assessment: " + evNumber, "", "Accept", new string[] { "The assessment couldn't be created because it is a copy of an Assessment which doesn`t exist in the server.", "Info" });

        if (result == "Info")
        {
            var samweight = await dataService.GetCombinationInfo(idAss);

            if (samweight != null)
            {

                if (samweight.Count > 0)
                {
                    string sInfo = "";

                    foreach (var item in samweight)
                    {
                        sInfo = sInfo + ".- Plot = " + item.NumPlot.ToString();
                        sInfo = sInfo + ", Sample = " + item.NumSample.ToString();
                        sInfo = sInfo + ", Part Rate = " + item.PartRated;
                        sInfo = sInfo + ", Values = ";
                        sInfo = sInfo + item.Combination;

                    }

                    await Application.Current.MainPage.DisplayAlert("Visual assessments", sInfo, "ACCEPT");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Visual assessments", "Empty", "ACCEPT");
                }
            }
        }

    }

    /// <summary>
    /// After confirmation, deletes the local assessment, passing the EvNumber padded with spaces as
    /// its label, and reloads the list.
    /// </summary>
    public async Task DeleteAssessmentNotUpload(long id, string evNamber)
    {

        var action = await Application.Current.MainPage.DisplayAlert("Delete assessment: " + evNamber, "Are you sure you want to delete the assessment?", "Yes", "No");

        if (action)
        {
            await dataService.DeleteAssessmentNotUpload(id, " " + evNamber + " ");

            await GoTrialAssessmentsViewModel();
        }


    }
    /// <summary>
    /// Posts an edit of EvNumber, date and comment. The comment field is sent only when it is not
    /// null. Offline it returns silently. This method logs in only when the cookie container is
    /// null, not when it is empty.
    /// </summary>
    public async Task goSaveAssessment(long idAssess, string evNumber, DateTime evDate, string comment, long idTrail, string trialCode)
    {
        try
        {
            IsRunning = true;

            var url = Application.Current.Resources["UrlAPI"].ToString();
            if (!await apiService.CheckConnectionAsync(url))
            {
                IsRunning = false;
                return;
            }

            if (MainViewModel.GetInstance().cookies == null)
            {
                var url2 = Application.Current.Resources["UrlAPI"].ToString();
                var prefix = Application.Current.Resources["PrefAPI"].ToString();
                var userName = Preferences.Get("LastUserName", "");
                var password = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

                await MainViewModel.GetInstance().Login.GetCookiesAsync(url2, prefix, "/auth/login/", userName, password);

                Uri baseAddress = new Uri(url2 + prefix + "/auth/login/");
                CookieCollection cookieC = MainViewModel.GetInstance().cookies.GetCookies(baseAddress);

            }

            HttpContent valueAss = new StringContent(idAssess.ToString());
            HttpContent evNumberAss = new StringContent(evNumber);
            HttpContent evDateAss = new StringContent(evDate.ToString("yyyy-MM-dd"));
            HttpContent commentAss = new StringContent("");
            if (comment != null)
            {
                commentAss = new StringContent(comment);
            }

            var multiContent = new MultipartFormDataContent();
            multiContent.Add(valueAss, "assessment");
            multiContent.Add(evNumberAss, "ev_number");
            multiContent.Add(evDateAss, "ev_date");
            if (comment != null)
            {
                multiContent.Add(commentAss, "comment");
            }

            var response = await _restClientService.PostAsync<Response>("/edit/assessment/", multiContent);

            if (!response.Entity.success)
            {
                // A missing Result or a "Wrong parameters" message leads to a server lookup. If
                // the assessment is gone there, the user is told and the local assessment is
                // deleted.
                if (response.Entity.Result == null || (response.Entity.Message != null && response.Entity.Message.Contains("Wrong parameters")))
                {
                    var result = await GetAssessNew(idTrail, evNumber);
                    if (result == null)
                    {
                        await Application.Current.MainPage.DisplayAlert("Assessment doesn't exist in the server databases", "Trial " + trialCode + " Assessment " + evNumber + ":" + Environment.NewLine
                            + "This Assessment can not be updated because it doesn't exist in the server." + Environment.NewLine + "It will be removed from the app!", "Accept");
                        await dataService.DeleteAssessmentNotUpload(idAssess, " " + trialCode + " " + evNumber + " ");
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error copy Assessment ", response.Entity.errors, "Accept");
                    IsRunning = false;
                    await Application.Current.MainPage.DisplayAlert("Error edit assessment", "Fail in the update try again", "ACCEPT");
                }    
            }
            IsRunning = false;

        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Error copy Assessment ", ex.Message, "Accept");
            IsRunning = false;

            Crashes.TrackError(ex);
        }

    }
    /// <summary>
    /// Returns "true", "false" or "NoConnection" as strings, and callers compare against "true".
    /// Offline it queues the change as a "Crop" GSChangesBD row and marks the assessment SaveSer,
    /// so the next online GetDataAssessment sends it.
    /// </summary>
    public async Task<string> goSaveChangeGSCrop(long assessmentId, long cropId, string valueGSFrom, string valueGSTo)
    {
        try
        {            
            var url = Application.Current.Resources["UrlAPI"].ToString();
            if (!await apiService.CheckConnectionAsync(url))
            {             

                GSChangesBD gSChanges = new GSChangesBD();
                gSChanges.AssessmentId = assessmentId;
                gSChanges.CropId = cropId;
                gSChanges.OrganismId = 0;
                gSChanges.Gs_from = valueGSFrom;
                gSChanges.Gs_to = valueGSTo;
                gSChanges.Type = "Crop";


                await dataService.InserOrReplaceGSChange(gSChanges);
                await dataService.UpadateSaveSerAssessment(assessmentId, true);

                return "NoConnection";
            }

            if (MainViewModel.GetInstance().cookies == null)
            {
                var url2 = Application.Current.Resources["UrlAPI"].ToString();
                var prefix = Application.Current.Resources["PrefAPI"].ToString();
                var userName = Preferences.Get("LastUserName", "");
                var password = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

                await MainViewModel.GetInstance().Login.GetCookiesAsync(url2, prefix, "/auth/login/", userName, password);

                Uri baseAddress = new Uri(url2 + prefix + "/auth/login/");
                CookieCollection cookieC = MainViewModel.GetInstance().cookies.GetCookies(baseAddress);

            }

            HttpContent valueCrop = new StringContent(cropId.ToString());
            HttpContent valueGs_from = new StringContent(valueGSFrom);
            HttpContent valueGs_to = new StringContent(valueGSTo);

            var multiContent = new MultipartFormDataContent();
            multiContent.Add(valueCrop, "crop");
            multiContent.Add(valueGs_from, "gs_from");
            multiContent.Add(valueGs_to, "gs_to");

            var response = await _restClientService.PostAsync<Response>("/edit/crop_gs/", multiContent);


            if (!response.Entity.success)
            {
                await Application.Current.MainPage.DisplayAlert("Error saving Crop GSs", response.Entity.errors, "Accept");
                return "false";
            }

            return "true";

        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Exception saving Crop GSs", "Changes have not been saved in the SelraVan server", "Accept");
            return "false";

        }

    }
    /// <summary>
    /// Same contract and offline queuing as goSaveChangeGSCrop, using the organism field and a row
    /// of Type "Organism".
    /// </summary>
    public async Task<string> goSaveChangeGSOrganism(long assessmentId, long organismId, string valueGSFrom, string valueGSTo)
    {
        try
        {
            var url = Application.Current.Resources["UrlAPI"].ToString();
            if (!await apiService.CheckConnectionAsync(url))
            {
                GSChangesBD gSChanges = new GSChangesBD();
                gSChanges.AssessmentId = assessmentId;
                gSChanges.CropId = 0;
                gSChanges.OrganismId = organismId;
                gSChanges.Gs_from = valueGSFrom;
                gSChanges.Gs_to = valueGSTo;
                gSChanges.Type = "Organism";

                await dataService.InserOrReplaceGSChange(gSChanges);
                await dataService.UpadateSaveSerAssessment(assessmentId, true);

                return "NoConnection";
            }

            if (MainViewModel.GetInstance().cookies == null)
            {
                var url2 = Application.Current.Resources["UrlAPI"].ToString();
                var prefix = Application.Current.Resources["PrefAPI"].ToString();
                var userName = Preferences.Get("LastUserName", "");
                var password = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

                await MainViewModel.GetInstance().Login.GetCookiesAsync(url2, prefix, "/auth/login/", userName, password);

                Uri baseAddress = new Uri(url2 + prefix + "/auth/login/");
                CookieCollection cookieC = MainViewModel.GetInstance().cookies.GetCookies(baseAddress);

            }

            HttpContent valueOrganism = new StringContent(organismId.ToString());
            HttpContent valueGs_from = new StringContent(valueGSFrom);
            HttpContent valueGs_to = new StringContent(valueGSTo);

            var multiContent = new MultipartFormDataContent();
            multiContent.Add(valueOrganism, "organism");
            multiContent.Add(valueGs_from, "gs_from");
            multiContent.Add(valueGs_to, "gs_to");

            var response = await _restClientService.PostAsync<Response>("/edit/organism_gs/", multiContent);


            if (!response.Entity.success)
            {

                // A server error containing " herbicide" is returned as "true", so
                // GetDataAssessment removes that queued change instead of retrying it.
                if (response.Entity.errors.Contains(" herbicide"))
                {
                    return "true";
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Exception saving Organism GSs", response.Entity.errors, "Accept");

                    return "false";
                }



            }
            else
            {
                return "true";
            }

        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Exception saving Organism GSs", "Changes have not been saved in the SelraVan server", "Accept");
            Crashes.TrackError(ex);
            return "false";

        }

    }
}
