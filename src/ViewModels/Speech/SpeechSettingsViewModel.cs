/*
 * Edits the speech part of the app settings through a working copy, SpeechSettings, and writes it
 * back on save. Init copies the stored values into the copy and seeds the barge-in flag. The
 * BargeInIsEnabled setter lets barge-in turn on only when the recognition manager reports
 * connected headsets, and mirrors the result into the copy. Saving reloads the app settings,
 * copies the six speech fields back and stores them. Leaving the page saves, runs an optional
 * status-reset callback and pops.
 */
using System.Windows.Input;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Managers;
using MiroLix.Interfaces.Speech;
using MiroLix.Models.Speech;
using MiroLix.Models.Speech.Settings;
using Microsoft.AppCenter.Crashes;

namespace MiroLix.ViewModels.Speech
{
    public class SpeechSettingsViewModel : BaseViewModel
    {
        private readonly ISpeechSettingsService _speechSettingsService;
        private readonly ISpeechRecognitionManager _speechRecognitionManager;
        private readonly IAppSettingsService _appSettingsService;

        private SpeechSettingsModel _speechSettings;
        /// <summary>
        /// Backing field that the setter mirrors into SpeechSettings.BargeInEnabled; Init writes it
        /// directly.
        /// </summary>
        private bool _bargeInIsEnabled;

        private ICommand _saveSettingsCommand;
        private Command _goBackCommand;

        public SpeechSettingsViewModel(
            ISpeechSettingsService speechSettingsService,
            ISpeechRecognitionManager speechRecognitionManager,
            IAppSettingsService appSettingsService)
        {
            _speechSettingsService = speechSettingsService;
            _speechRecognitionManager = speechRecognitionManager;
            _appSettingsService = appSettingsService;
        }

        #region Properties

        public SpeechSettingsModel SpeechSettings
        {
            get => _speechSettings;
            set
            {
                _speechSettings = value;
                OnPropertyChanged(nameof(SpeechSettings));
            }
        }

        public bool BargeInIsEnabled
        {
            get => _bargeInIsEnabled;
            set
            {
                // Turning barge-in on is gated by the headset check, while turning it off is
                // always accepted. Example: with no headsets connected, setting true leaves the
                // field false and writes false into SpeechSettings. The change is still raised, so
                // a bound switch flips back off.
                if (value)
                {
                    var canActivateBargeIn = GetIfCanActivateBargeIn();
                    if (canActivateBargeIn)
                        _bargeInIsEnabled = value;
                }
                else
                    _bargeInIsEnabled = value;
                
                ApplyValueBargeInOnSettings(_bargeInIsEnabled);

                OnPropertyChanged(nameof(BargeInIsEnabled));
            }
        }

        #endregion

        #region Commands

        public ICommand SaveSettingsCommand => _saveSettingsCommand ??= new Command(SaveSettingsCommandExecute);
        public ICommand GoBackCommand => _goBackCommand ??= new Command(GoBackCommandExecute);

        #endregion

        #region Methods

        // The speech options are part of the app settings (also edited on AppSettingsView).
        public override async void Init()
        {
            // A new model is built instead of keeping the stored object, so edits stay off the app
            // settings until save. The stored EchoValuesOn maps to EchoOn here.
            var settings = (await _appSettingsService.GetAppSettings()).SpeechSettings;
            SpeechSettings = new SpeechSettingsModel
            {
                AutomaticProgress = settings.AutomaticProgress,
                EchoCommandsOn = settings.EchoCommandsOn,
                EchoOn = settings.EchoValuesOn,
                PositionOn = settings.PositionOn,
                BargeInEnabled = settings.BargeInEnabled,
                IsNextCommandVerticalOrientation = settings.IsNextCommandVerticalOrientation
            };
            // Writing the field instead of the property skips the headset check and its spoken
            // warning, so a stored true is shown as loaded.
            _bargeInIsEnabled = settings.BargeInEnabled;
            OnPropertyChanged(nameof(BargeInIsEnabled));
        }

        private void ApplyValueBargeInOnSettings(bool bargeInIsEnabled)
        {
            // SpeechSettings is null before Init, so the barge-in setter depends on Init having
            // run.
            SpeechSettings.BargeInEnabled = bargeInIsEnabled;
        }

        private bool GetIfCanActivateBargeIn()
        {
            // Any exception from the manager is reported and leaves the result false, so barge-in
            // stays off.
            var result = false;
            try
            {
                var headsetConnected = _speechRecognitionManager.GetIfHeadsetsAreConnected();
                if (!headsetConnected)
                    _speechRecognitionManager.SpeechText("Can't enable barge in, please, connect headsets", false);
                
                result = headsetConnected;
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
                Console.WriteLine(error);
            }

            return result;
        }

        #endregion
        
        #region Execute Commands
        
        /// <summary>
        /// Fresh app settings are loaded so only the six speech fields change; everything else is
        /// saved as loaded.
        /// </summary>
        private async void SaveSettingsCommandExecute()
        {
            var appSettings = await _appSettingsService.GetAppSettings();
            appSettings.SpeechSettings.AutomaticProgress = SpeechSettings.AutomaticProgress;
            appSettings.SpeechSettings.EchoCommandsOn = SpeechSettings.EchoCommandsOn;
            appSettings.SpeechSettings.EchoValuesOn = SpeechSettings.EchoOn;
            appSettings.SpeechSettings.PositionOn = SpeechSettings.PositionOn;
            appSettings.SpeechSettings.BargeInEnabled = SpeechSettings.BargeInEnabled;
            appSettings.SpeechSettings.IsNextCommandVerticalOrientation = SpeechSettings.IsNextCommandVerticalOrientation;
            await _appSettingsService.SaveAppSettings(appSettings);
        }

        private async void GoBackCommandExecute()
        {
            try
            {
                // As on the keyboard settings: leaving saves, then speech goes back to its status.
                SaveSettingsCommand.Execute(null);
                if (NavigationParameter is SpeechResetStatusModel speechStatus)
                    speechStatus.ActionResetSpeechStatus?.Invoke(speechStatus);
                await Application.Current.MainPage.Navigation.PopAsync(false);
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
                Console.WriteLine(error);
            }
        }

        #endregion        
    }
}
