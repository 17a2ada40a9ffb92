/*
 * Runs the speech-controlled side of an assessment screen in a .NET MAUI Android app. It starts,
 * pauses and restores speech recognition, reacts to recognized results and microphone volume, and
 * opens the help, settings and selection screens from a secondary menu. Results arrive through the
 * two callbacks handed to the recognition manager in StartSpeechRecognition, and spoken values are
 * written into the selected grid item only while the status is Listening. Each screen that can
 * change speech settings gets the current status and ResetSpeeechStatus as a callback, and
 * recognition is paused just after that screen is pushed. SpeechStatus is the state shared by the
 * play/pause command, the result handler and that restore callback.
 */
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Models;
using MiroLix.Models.Enum;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using MiroLix.Views;
using Plugin.Maui.Calendar.Models;
using System.Linq;
using MiroLix.Interfaces;
using MiroLix.Models.Speech.Settings;
using System.Threading.Tasks;
using MiroLix.Common;
using Microsoft.AppCenter.Crashes;
using Mopups.Services;
using MiroLix.ViewModels.Settings;
using MiroLix.Models.Speech;
using MiroLix.Interfaces.Managers;
using MiroLix.Views.Speech;
using MiroLix.ViewModels.Speech;
using MiroLix.Interfaces.Rest;
using MiroLix.Interfaces.Speech;
using MiroLix.Models.Speech.Enum;
using MiroLix.Views.Settings;
using MiroLix.Models.AssCombination;
using MiroLix.Models.Base;
using Android.Content;
using Application = Microsoft.Maui.Controls.Application;

namespace MiroLix.ViewModels
{
    public partial class AssessmentAnalysisViewModel : NotifyModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every instance of this view model shares the same reference.
        /// </summary>
        private static ApiService apiService;
        private Trial trial;
        private List<Assesment> assesments;
        /// <summary>
        /// Static like apiService, so it is shared across instances.
        /// </summary>
        private static DataService dataService;

        private long numImagsPlot;
        private long numTotalSamples;

        /// <summary>
        /// Element pulsed by OnSpeechVolumeDetected; while it is null, volume events cause no
        /// animation.
        /// </summary>
        private VisualElement _ellipseSpeech;
        private ScrollView _dataScrollView;
        /// <summary>
        /// Set while a volume pulse is running, so volume events that arrive during a pulse are
        /// ignored rather than queued.
        /// </summary>
        private bool _scaleAnimationInProgress = false;

        #region Speech

        /// <summary>
        /// Hides the base class event; because the class lists INotifyPropertyChanged itself, the
        /// interface maps to this event, and the speech setters below raise their notifications on
        /// it.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Central speech state: NotDefined means recognition is off or failed, Waiting means it is
        /// initialised but values are ignored, Listening means spoken values are applied to the
        /// selected item.
        /// </summary>
        private SpeechStatusTypeEnum _speechStatus;
        private string _speechRecognitionText;
        private bool _showSpeechInfo;

        public SpeechStatusTypeEnum SpeechStatus
        {
            get { return _speechStatus; }
            set
            {
                _speechStatus = value;
                // The setter always raises the notification, even when the new value equals the
                // old one.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SpeechStatus)));
            }
        }

        public string SpeechRecognitionText
        {
            get { return _speechRecognitionText; }
            set
            {
                _speechRecognitionText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SpeechRecognitionText)));
            }
        }

        public bool ShowSpeechInfo
        {
            get { return _showSpeechInfo; }
            set
            {
                _showSpeechInfo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowSpeechInfo)));
                // A change to this flag also raises a change for IsSelectOrder, so anything bound
                // to that property is re-read whenever speech info is shown or hidden.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelectOrder)));

            }
        }
        public bool bValueServer = false;

        /// <summary>
        /// Each command is created on first access with ??= and cached in its backing field, so
        /// bindings always get the same instance.
        /// </summary>
        public ICommand SpeechHelpCommand
        {
            get
            {
                return _speechHelpCommand ??= new Command(SpeechHelpCommandExecute);
            }
        }

        public ICommand SpeechSettingsCommand
        {
            get
            {
                return _speechSettingsCommand ??= new Command(SpeechSettingsCommandExecute);
            }
        }

        public ICommand SpeechConfigActionsCommand
        {
            get
            {
                return _speechConfigActionsCommand ??= new Command(SpeechConfigActionsCommandExecute);
            }
        }

        public ICommand PlayPauseSpeechCommand
        {
            get
            {
                return _playPauseSpeechCommand ??= new Command(PlayPauseSpeechCommandExecute);
            }
        }

        public ICommand KeyboardSettingsCommand
        {
            get
            {
                return _keyboardSettingsCommand ??= new Command(KeyboardSettingsCommandExecute);
            }
        }

        public ICommand SettingsCommand
        {
            get
            {
                return _settingsCommand ??= new Command(SettingsCommandExecute);
            }
        }

        public ICommand SecondaryMenuCommand
        {
            get
            {
                return _secondaryMenuCommand ??= new Command(SecondaryMenuCommandExecute);
            }
        }

        public ICommand FilterSettingsCommand
        {
            get
            {
                return _filterSettingsCommand ??= new Command(FilterSettingsCommandExecute);
            }
        }

        private async void SecondaryMenuCommandExecute()
        {
            try
            {
                // Without speech info the menu offers selection/ordering and settings; with speech
                // info the selection entry is replaced by the two speech entries.
                var lSecondaryOptions = new List<string>
                {
                    "Select and order",
                    "Settings"
                };
                if (ShowSpeechInfo)
                {
                    lSecondaryOptions = new List<string>
                    {
                        "Speech help",
                        "Speech commands",
                        "Settings"
                    };
                }

                // The sheet has no title and no destructive button; only the option strings and
                // "Cancel" are shown.
                var option = await Microsoft.Maui.Controls.Application.Current.MainPage.CustomDisplayActionSheet(
                null,
                "Cancel",
                null,
                lSecondaryOptions.ToArray());

                // Dismissing the sheet can yield null as well as the "Cancel" text, so both end
                // the command.
                if (option == null || option == "Cancel")
                {
                    return;
                }

                // The case labels must match the option strings above exactly, or a choice
                // silently falls to the default branch and does nothing.
                switch (option)
                {
                    case "Speech help":
                        SpeechHelpCommandExecute();
                        break;
                    case "Speech commands":
                        SpeechConfigActionsCommandExecute();
                        break;
                    case "Select and order":
                        FilterSettingsCommandExecute();
                        break;
                    case "Settings":
                        SettingsCommandExecute();
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // Errors from the sheet or from the chosen command are written to the console and
                // reported to App Center Crashes rather than rethrown, because an async void
                // method has no caller to receive them.
                System.Console.WriteLine(ex.ToString());
                Crashes.TrackError(ex);
            }
        }

        private void SettingsCommandExecute()
        {
            try
            {
                var settingsView = ServiceHelper.GetService<AppSettingsView>();
                var settingsViewModel = ServiceHelper.GetService<AppSettingsViewModel>();

                // Navigation only happens when both view and view model resolve from the service
                // container; otherwise the command quietly does nothing.
                if (settingsView != null && settingsViewModel != null)
                {
                    // Init runs before the view model is bound, so the settings page sees
                    // initialised data from its first binding pass.
                    settingsViewModel.Init();
                    settingsView.BindingContext = settingsViewModel;
                    Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushAsync(settingsView);
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void FilterSettingsCommandExecute()
        {
            try
            {
                // The popup reads this static step when it opens, so it must be set before the
                // push to make the popup start at the part-rated selector step.
                AssCombinationSelectorData.PopupAssCombinationStep = PopupAssCombinationStepEnum.PartRatedSelector;
                await MopupService.Instance.PushAsync(new PopupAssCombination(), true);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                Crashes.TrackError(ex);
            }


        }

        private async void SpeechHelpCommandExecute()
        {
            try
            {
                var speechHelpViewModel = ServiceHelper.GetService<SpeechHelpViewModel>();

                if (speechHelpViewModel != null)
                {
                    // The view is bound even when the view model failed to resolve; Init only runs
                    // on a resolved instance.
                    speechHelpViewModel.Init();
                }

                var speechHelpView = ServiceHelper.GetService<SpeechHelpView>();
                speechHelpView.BindingContext = speechHelpViewModel;

                await Application.Current.MainPage.Navigation.PushAsync(speechHelpView);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                Crashes.TrackError(ex);
            }
        }

        private async void SpeechConfigActionsCommandExecute()
        {
            try
            {
                var speechConfigActionsViewModel = ServiceHelper.GetService<SpeechConfigActionsViewModel>();
                if (speechConfigActionsViewModel != null)
                {
                    // The screen gets the current status plus ResetSpeeechStatus, so it can hand
                    // the saved status back when it finishes.
                    speechConfigActionsViewModel.NavigationParameter = new SpeechResetStatusModel()
                    {
                        SpeechStatus = SpeechStatus,
                        ActionResetSpeechStatus = ResetSpeeechStatus
                    };

                    speechConfigActionsViewModel.Init();
                }

                var speechConfigActionsView = ServiceHelper.GetService<SpeechConfigActionsView>();
                speechConfigActionsView.BindingContext = speechConfigActionsViewModel;

                await Application.Current.MainPage.Navigation.PushAsync(speechConfigActionsView);

                // Recognition is paused only after the push, so the status captured above is the
                // one from before leaving, while the status here drops to Waiting.
                await PauseSpeechRecognition();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                Crashes.TrackError(ex);
            }
        }

        private async void SpeechSettingsCommandExecute()
        {
            try
            {
                var speechSettingsViewModel = ServiceHelper.GetService<SpeechSettingsViewModel>();

                if (speechSettingsViewModel != null)
                {
                    // Same hand-off as the speech commands screen: the captured status and the
                    // restore callback travel with the navigation parameter.
                    speechSettingsViewModel.NavigationParameter = new SpeechResetStatusModel()
                    {
                        SpeechStatus = SpeechStatus,
                        ActionResetSpeechStatus = ResetSpeeechStatus
                    };
                    speechSettingsViewModel.Init();
                }

                var speechSettingsView = ServiceHelper.GetService<SpeechSettingsView>();
                speechSettingsView.BindingContext = speechSettingsViewModel;

                await Application.Current.MainPage.Navigation.PushAsync(speechSettingsView);

                await PauseSpeechRecognition();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                Crashes.TrackError(ex);
            }
        }

        private async void KeyboardSettingsCommandExecute()
        {
            try
            {
                var keyboardSettingsViewModel = ServiceHelper.GetService<KeyboardSettingsViewModel>();
                if (keyboardSettingsViewModel != null)
                {
                    // The keyboard settings screen uses the same status and callback pair, so
                    // speech can be restored after returning from it.
                    keyboardSettingsViewModel.NavigationParameter = new SpeechResetStatusModel()
                    {
                        SpeechStatus = SpeechStatus,
                        ActionResetSpeechStatus = ResetSpeeechStatus
                    };

                    keyboardSettingsViewModel.Init();
                }

                var keyboardSettingsView = ServiceHelper.GetService<KeyboardSettingsView>();
                keyboardSettingsView.BindingContext = keyboardSettingsViewModel;

                await Application.Current.MainPage.Navigation.PushAsync(keyboardSettingsView);

                await PauseSpeechRecognition();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                Crashes.TrackError(ex);
            }
        }

        private async void PlayPauseSpeechCommandExecute()
        {
            try
            {
                // Play/pause acts as a toggle on SpeechStatus: Waiting starts recognition,
                // Listening or NavigationNameCommand pauses it back to Waiting, and any other
                // status (such as NotDefined) makes the command do nothing.
                switch (SpeechStatus)
                {
                    case SpeechStatusTypeEnum.Waiting:
                        // The listening-intro popup appears only while the
                        // "PreferenceShowMessageInitListen" preference is true, which is also the
                        // default when it has never been stored.
                        if (_preferencesService.GetPreferenceBasicType<bool>("PreferenceShowMessageInitListen", true))
                        {
                            var assessmentMessageInitListenPopup = ServiceHelper.GetService<AssessmentMessageInitListenPopup>();
                            var assessmentMessageInitListenPopupViewModel = ServiceHelper.GetService<AssessmentMessageInitListenPopupViewModel>();
                            if (assessmentMessageInitListenPopup != null && assessmentMessageInitListenPopupViewModel != null)
                            {
                                assessmentMessageInitListenPopupViewModel.Init();
                                assessmentMessageInitListenPopup.BindingContext = assessmentMessageInitListenPopupViewModel;
                            }

                            await MopupService.Instance.PushAsync(assessmentMessageInitListenPopup);
                        }
                        // Start runs with the full checks (device language and headset) because
                        // the user triggered it directly.
                        await StartSpeechRecognition();
                        break;
                    case SpeechStatusTypeEnum.Listening:
                        await PauseSpeechRecognition();
                        break;
                    case SpeechStatusTypeEnum.NavigationNameCommand:
                        await PauseSpeechRecognition();
                        break;
                    default:
                        return;
                }

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Restore callback passed to the settings screens. Those screens pause recognition after
        /// opening, so the current status is usually Waiting on return. Example: saved Listening
        /// and current Waiting restarts recognition without checks and then forces Listening; saved
        /// Waiting and current Waiting leaves things as they are.
        /// </summary>
        private async void ResetSpeeechStatus(SpeechResetStatusModel speechResetStatusModel)
        {
            try
            {
                // NotDefined and unknown saved statuses leave recognition untouched.
                switch (speechResetStatusModel.SpeechStatus)
                {
                    case SpeechStatusTypeEnum.NotDefined:
                        break;
                    case SpeechStatusTypeEnum.Waiting:
                        if (SpeechStatus != SpeechStatusTypeEnum.Waiting)
                        {
                            // Restarting skips the language and headset checks so returning from a
                            // settings page shows no alerts and does not open system settings.
                            await StartSpeechRecognition(false);
                        }
                        break;
                    case SpeechStatusTypeEnum.Listening:
                        if (SpeechStatus == SpeechStatusTypeEnum.Waiting)
                        {
                            await StartSpeechRecognition(false);
                        }
                        // Listening is set after the restart because StartSpeechRecognition itself
                        // leaves the status at Waiting.
                        SpeechStatus = SpeechStatusTypeEnum.Listening;
                        // Hiding the key display is part of restoring Listening mode.
                        VisibleKey = false;
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                Crashes.TrackError(ex);
            }
        }

        private async Task StartSpeechRecognition(bool performChecks = true)
        {
            try
            {
                // Checks run only on a user-initiated start; restores from ResetSpeeechStatus pass
                // false.
                if (performChecks)
                {
                    // Voice speech recognition needs English as device language
                    string language = _speechRecognitionManager.GetDeviceLanguage();
                    // The test is a case-sensitive substring match: "en-US" passes, "es-ES" fails,
                    // and an empty or null language also fails.
                    if (string.IsNullOrEmpty(language) || !language.Contains("en"))
                    {
                        // After the alert the locale settings are opened, but initialisation below
                        // still continues.
                        await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("English language need to be as default", "Please, set English language as default language", "Accept");

                        Intent intentSettings = new Intent("android.settings.LOCALE_SETTINGS");
                        // NewTask is needed because the activity is started from the application
                        // context rather than from an activity.
                        intentSettings.AddFlags(ActivityFlags.NewTask);
                        Android.App.Application.Context.StartActivity(intentSettings);
                    }
                }

                // The two lambdas route every recognition result and volume event from the manager
                // back into this view model.
                _speechRecognitionManager.InitSpeechRecognition(
                    speechResult => OnSpeechRecognitionResult(speechResult),
                    speechVolumen => OnSpeechVolumeDetected(speechVolumen));

                // Startup ends at Waiting, not Listening, so spoken values are ignored until the
                // status is raised elsewhere.
                SpeechStatus = SpeechStatusTypeEnum.Waiting;

                // Init first position
                InitFirstPosition();

                // The single & evaluates the headset query on every start; only the spoken warning
                // depends on performChecks.
                if (!_speechRecognitionManager.GetIfHeadsetsAreConnected() & performChecks)
                {
                    _speechRecognitionManager.SpeechText("Please, connect a headset to improve voice recognition performance", true);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                System.Console.WriteLine(ex);
                // Any failure during start leaves recognition marked as off.
                SpeechStatus = SpeechStatusTypeEnum.NotDefined;
            }
        }

        /// <summary>
        /// Stops recognition. By default the status goes back to Waiting, so play starts it again;
        /// with false (leaving the page, the Exit command) recognition is switched off (NotDefined).
        /// </summary>
        public async Task PauseSpeechRecognition(bool keepWaiting = true)
        {
            try
            {
                // The manager is stopped before the status changes, so the status never reports
                // Waiting while recognition is still running.
                _speechRecognitionManager.StopSpeechRecognition();
                SpeechStatus = keepWaiting ? SpeechStatusTypeEnum.Waiting : SpeechStatusTypeEnum.NotDefined;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                System.Console.WriteLine(ex);
            }
        }

        private void InitFirstPosition()
        {
            try
            {
                // Runs only when the grid has items and nothing is selected, so it never overrides
                // a selection the user made.
                if (_speechItemsModel.ListGridItems.Any() && _speechItemsModel.CurrentSelectedItem == null)
                {
                    // Get min row
                    int minRowPosition = _speechItemsModel.ListGridItems
                        .Where(i => i.IsEditTemplate)
                        .Min(i => i.ItemBc.RowPosition);

                    // Get items with min row position
                    var rowItems = _speechItemsModel.ListGridItems
                        .Where(i => i.ItemBc.RowPosition == minRowPosition);

                    // Check if there are items with the min row position
                    if (rowItems.Any())
                    {
                        // Get min column from this row
                        int minColumnPosition = rowItems
                            .Where(i => i.IsEditTemplate)
                            .Min(i => i.ItemBc.ColumnPosition);

                        // Get item with min column position from min row results
                        var item = rowItems
                            .FirstOrDefault(i => i.ItemBc.ColumnPosition == minColumnPosition);

                        // Simulate a click item to init method and visualize this like a selected
                        if (item != null)
                        {
                            // Selecting through SelectNewItem with true runs the same path as a
                            // tap, so the cell also shows as selected.
                            SelectNewItem(item, true);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
                System.Console.WriteLine(ex);
            }
        }

        private async void OnSpeechVolumeDetected(SpeechVolumeEnum volumeType)
        {
            try
            {

                if (!_scaleAnimationInProgress && _ellipseSpeech != null)
                {
                    // The flag is raised before the first await, so volume events arriving during
                    // the pulse see it and are skipped.
                    _scaleAnimationInProgress = true;

                    // Scale axes Width and Height according to volume
                    double currentScale = 1.0;
                    // Low, Medium and High scale the ellipse to 1.1, 1.2 and 1.3; any other volume
                    // value keeps 1.0, so the pulse has no visible size change.
                    switch (volumeType)
                    {
                        case SpeechVolumeEnum.Low:
                            currentScale *= 1.1;
                            break;
                        case SpeechVolumeEnum.Medium:
                            currentScale *= 1.2;
                            break;
                        case SpeechVolumeEnum.High:
                            currentScale *= 1.3;
                            break;
                        default:
                            break;
                    }

                    // Each pulse grows over 100 ms and shrinks back to scale 1 over another 100
                    // ms, so one pulse lasts about 200 ms.
                    await _ellipseSpeech.ScaleTo(currentScale, 100, Easing.BounceOut);
                    await _ellipseSpeech.ScaleTo(1, 100, Easing.BounceIn);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                System.Console.WriteLine(ex);
            }
            finally
            {
                // Clearing in finally means a failed animation cannot leave the flag stuck and
                // block later pulses.
                _scaleAnimationInProgress = false;
            }
        }

        private void OnSpeechRecognitionResult(SpeechRecognitionResult speechRecognitionResult)
        {
            try
            {
                // The recognised text is shown for every result type, errors included, before the
                // type is handled.
                SpeechRecognitionText = speechRecognitionResult.TextRecognition;
                switch (speechRecognitionResult.ResultType)
                {
                    case SpeechResultTypeEnum.Error:
                        // Both error kinds mark recognition as off, so play/pause stops reacting
                        // until recognition is started again another way.
                        SpeechStatus = SpeechStatusTypeEnum.NotDefined;
                        break;
                    case SpeechResultTypeEnum.ErrorPermissions:
                        SpeechStatus = SpeechStatusTypeEnum.NotDefined;
                        break;
                    case SpeechResultTypeEnum.Action:
                        ApplyAction(speechRecognitionResult);
                        break;
                    case SpeechResultTypeEnum.Value:
                        // Spoken values are dropped unless the status is Listening; in Waiting
                        // only actions and navigation are handled.
                        if (SpeechStatus == SpeechStatusTypeEnum.Listening)
                        {
                            SetValueToItem(speechRecognitionResult);
                        }
                        break;
                    case SpeechResultTypeEnum.ActionNavigation:
                        ApplyActionNavigation(speechRecognitionResult);
                        break;
                    case SpeechResultTypeEnum.NotDefined:
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                System.Console.WriteLine(ex);
            }
        }

        private async void SetValueToItem(SpeechRecognitionResult speechRecognitionResult)
        {
            try
            {
                // With no selected item the value is discarded and auto-advance is skipped.
                if (_speechItemsModel.CurrentSelectedItem != null)
                {
                    bool valueUpdated = false;
                    // Value types other than number and missing leave valueUpdated false, so they
                    // never trigger auto-advance.
                    switch (speechRecognitionResult.ValueType)
                    {
                        case SpeechValueTypeEnum.ValueNumber:
                            valueUpdated = await SetValueNumber(speechRecognitionResult, _speechItemsModel.CurrentSelectedItem);
                            break;
                        case SpeechValueTypeEnum.ValueMissing:
                            valueUpdated = await SetValueMissing(speechRecognitionResult, _speechItemsModel.CurrentSelectedItem);
                            break;
                    }

                    // Settings are fetched on every value, so a change to automatic progress
                    // applies to the next spoken value.
                    var appSettings = await _appSettingsService.GetAppSettings();
                    // Moves to the next item only when automatic progress is on and the value was
                    // actually stored; both sides are evaluated because of the single &.
                    if (appSettings.SpeechSettings.AutomaticProgress & valueUpdated)
                    {
                        GoNextItem();
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                System.Console.WriteLine(ex);
            }
        }

        #endregion Speech

        /// <summary>
        /// Lazily filled backing fields for the speech and menu commands exposed above.
        /// </summary>
        private Command _speechHelpCommand;
        private Command _speechSettingsCommand;
        private Command _speechConfigActionsCommand;
        private Command _playPauseSpeechCommand;
        private Command _keyboardSettingsCommand;
        private Command _settingsCommand;
        private Command _secondaryMenuCommand;
        private Command _filterSettingsCommand;
        /// <summary>
        /// Backing fields for commands that move the combination popup back or forward a step.
        /// </summary>
        private Command _popupAssCombinationBackStepCommand;
        private Command _popupAssCombinationNextStepCommand;
        int oldFila;
        int oldColum;

        /// <summary>
        /// Injected services; readonly, so each stays fixed for the lifetime of the view model.
        /// </summary>
        private readonly IRestClientService _restClientService;
        /// <summary>
        /// Used for starting, stopping and querying recognition, the language and headset checks,
        /// and speaking prompts.
        /// </summary>
        private readonly ISpeechRecognitionManager _speechRecognitionManager;
        private readonly ISpeechSettingsService _speechSettingsService;
        private readonly IKeyboardSettingsService _keyboardSettingsService;
        /// <summary>
        /// Read by play/pause to decide whether to show the listening-intro popup.
        /// </summary>
        private readonly IPreferencesService _preferencesService;
        private readonly ITrialPositionService _trialPositionService;
        /// <summary>
        /// Read on every spoken value to check the automatic progress setting.
        /// </summary>
        private readonly IAppSettingsService _appSettingsService;

        /// <summary>
        /// Layout containers created once with the view model and reused rather than rebuilt.
        /// </summary>
        private Grid gridEditPopup = new Grid();
        private Grid allPlotTrainGrid = new Grid();
        private Grid allCabeceraGrid = new Grid();
        private Grid allRowGrid = new Grid();
        /// <summary>
        /// Plain backing field with no change notification of its own.
        /// </summary>
        bool visibleKey = false;
        public bool isWaiting = false;
        public bool isWaiting2 = false;
        public bool isVisibleAccept = false;

        public List<Assesment> listAssessDateaSel;
        public List<TrialAssessmentsViewModel.AssessmentSel> lAssDay;
        bool mensSavedTrue = false;
        bool mensSavedFalse = false;
        bool isOrderAssess = false;
        bool isOrderCombi = false;

        /// <summary>
        /// Null until a date is selected.
        /// </summary>
        DateTime? _selectedDate = null;
        public bool IsChangeValues = false;

        string _iconSumAve, _iconEditVal,  _iconOrdList, _iconCamera;
        bool _visibleTable;

        string _textPST;
        private int _widthTable;

        bool _visibleCalendar;

        bool isRunning = false;

        private readonly bool bInit = false;
        bool _loadingSettings = false;
        private Assesment assesment;
        /// <summary>
        /// Command&lt;T&gt; backing fields for moving and dragging combination entries; each acts
        /// on an AssCombinationOrderCombinationModel.
        /// </summary>
        private Command<AssCombinationOrderCombinationModel> _assCombinationOrderUpCommand;
        private Command<AssCombinationOrderCombinationModel> _assCombinationOrderDownCommand;
        private Command<AssCombinationOrderCombinationModel> _popupAssCombinationItemDraggedCommand;
        private Command<AssCombinationOrderCombinationModel> _popupAssCombinationItemDraggedOverCommand;
        private Command<AssCombinationOrderCombinationModel> _popupAssCombinationItemDragLeaveCommand;
        private Command<AssCombinationOrderCombinationModel> _popupAssCombinationItemDroppedCommand;

        /// <summary>
        /// Hex colour strings for the two ordering options; both start with the same value.
        /// </summary>
        public string colorOrderComb = "#B0B0B0";
        public string colorOrderAss = "#B0B0B0";

    }
}
