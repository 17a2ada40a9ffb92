using System.Collections.ObjectModel;
using System.Windows.Input;
using MiroLix.Interfaces.Managers;
using MiroLix.Interfaces.Speech;
using MiroLix.Models.Speech.Enum;
using MiroLix.Models.Speech.Settings;
using Microsoft.AppCenter.Crashes;
#if ANDROID
using Android.Content;
#endif

namespace MiroLix.ViewModels.Speech
{
    public class SpeechCommandEditionViewModel : BaseViewModel
    {
        private readonly ISpeechSettingsService _speechSettingsService;
        private readonly ISpeechRecognitionManager _speechRecognitionManager;

        private VisualElement _ellipseSpeech;
        private SpeechCommandItemModel _navigationParameter;
        private bool _scaleAnimationInProgress;
        private SpeechStatusTypeEnum _speechStatus;

        private Command _playPauseSpeechCommand;
        private Command _addNewWordCommand;
        private Command _deteleActionCommand;
        private Command _goBackCommand;

        private string _speechRecognitionText = string.Empty;
        private string _pageTitle = string.Empty;

        private ObservableCollection<string> _defaultCommands = new ObservableCollection<string>();
        private ObservableCollection<string> _userCommands = new ObservableCollection<string>();

        public SpeechCommandEditionViewModel(
            ISpeechSettingsService speechSettingsService,
            ISpeechRecognitionManager speechRecognitionManager)
        {
            _speechSettingsService = speechSettingsService;
            _speechRecognitionManager = speechRecognitionManager;
        }

        #region Properties

        public SpeechStatusTypeEnum SpeechStatus
        {
            get => _speechStatus;
            set
            {
                _speechStatus = value;
                OnPropertyChanged(nameof(SpeechStatus));
            }
        }

        public string SpeechRecognitionText
        {
            get => _speechRecognitionText;
            set
            {
                _speechRecognitionText = value;
                OnPropertyChanged(nameof(SpeechRecognitionText));
            }
        }

        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                _pageTitle = value;
                OnPropertyChanged(nameof(PageTitle));
            }
        }

        public ObservableCollection<string> DefaultCommands
        {
            get => _defaultCommands;
            set
            {
                _defaultCommands = value;
                OnPropertyChanged(nameof(DefaultCommands));
            }
        }

        public ObservableCollection<string> UserCommands
        {
            get => _userCommands;
            set
            {
                _userCommands = value;
                OnPropertyChanged(nameof(UserCommands));
            }
        }

        #endregion

        #region Commands

        public ICommand PlayPauseSpeechCommand => _playPauseSpeechCommand ??= new Command(PlayPauseSpeechCommandExecute);
        public ICommand AddNewWordCommand => _addNewWordCommand ??= new Command(AddNewWordCommandExecute);
        public ICommand DeteleActionCommand => _deteleActionCommand ??= new Command<string>(DeteleActionCommandExecute);
        public ICommand GoBackCommand => _goBackCommand ??= new Command(GoBackCommandExecute);

        #endregion

        public override async void Init()
        {
            try
            {
                IsBusy = true;
                _navigationParameter = NavigationParameter as SpeechCommandItemModel;

                SetPageTitle();

                await ReloadCommandsData();
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region Methods

        private void SetPageTitle()
        {
            try
            {
                var title = _speechRecognitionManager.GetCommandDescription(_navigationParameter);

                PageTitle = $"\"{title}\" commands";
            }
            catch (Exception error)
            {
                Console.WriteLine(error.ToString());
                Crashes.TrackError(error);
            }
        }

        private async Task ReloadCommandsData()
        {
            var defaultCommands = new List<string>();
            var userCommands = new List<string>();

            switch (_navigationParameter.CommandType)
            {
                case SpeechCommandTypeEnum.Action:

                    var actionDictionaries = await _speechRecognitionManager.GetSpeechActionsDictionaries();
                    var speechActionFound = actionDictionaries.FirstOrDefault(c => c.ActionType == _navigationParameter.CommandActionData.ActionType);
                    if (speechActionFound != null)
                    {
                        defaultCommands = speechActionFound.InternalWordsList;
                        userCommands = speechActionFound.UserWordsList;
                    }
                    break;
                case SpeechCommandTypeEnum.Navigate:

                    var actionNavigationDictionaries = await _speechRecognitionManager.GetSpeechActionsNavigationDictionaries();
                    var speechActionNavigationFound = actionNavigationDictionaries.FirstOrDefault(c => c.ActionType == _navigationParameter.CommandNavigationData.ActionType);
                    if (speechActionNavigationFound != null)
                    {
                        defaultCommands = speechActionNavigationFound.InternalWordsList;
                        userCommands = speechActionNavigationFound.UserWordsList;
                    }
                    break;
                case SpeechCommandTypeEnum.Value:

                    var valueDictionaries = await _speechRecognitionManager.GetSpeechValuesDictionaries();
                    var speechValueFound = valueDictionaries.FirstOrDefault(c => c.ActionType == _navigationParameter.CommandValueData.ActionType);
                    if (speechValueFound != null)
                    {
                        defaultCommands = speechValueFound.InternalWordsList;
                        userCommands = speechValueFound.UserWordsList;
                    }
                    break;
            }

            DefaultCommands = new ObservableCollection<string>(defaultCommands);
            UserCommands = new ObservableCollection<string>(userCommands);
        }

        #endregion

        #region Execute Commands

        private async void AddNewWordCommandExecute()
        {
            try
            {
                IsBusy = true;

                if (!string.IsNullOrWhiteSpace(SpeechRecognitionText))
                {
                    var textFormatted = SpeechRecognitionText.ToLower();

                    var commandsList = await _speechRecognitionManager.GetSpeechCommands();
                    var commandFound = commandsList.FirstOrDefault(c => c.CommandWords.Any(w => w == textFormatted));
                    if (commandFound != null)
                    {
                        var foundCommandDescription = _speechRecognitionManager.GetCommandDescription(commandFound);
                        await Application.Current.MainPage.DisplayAlert("Command already exist", $"Command already exist on \"{foundCommandDescription}\"", "Accept");
                        return;
                    }
                    else
                    {
                        var addCommandResult = await _speechRecognitionManager.AddNewCommand(_navigationParameter, textFormatted);
                        if (!addCommandResult)
                            await Application.Current.MainPage.DisplayAlert("Error", "Error saving new command", "Accept");
                    }

                    await ReloadCommandsData();
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error.ToString());
                Crashes.TrackError(error);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void DeteleActionCommandExecute(string commandWord)
        {
            try
            {
                IsBusy = true;

                if (!string.IsNullOrWhiteSpace(commandWord))
                {
                    if (await Application.Current.MainPage.DisplayAlert("Remove command", $"Do you want to remove \"{commandWord}\" command?", "Yes", "No"))
                    {
                        var textFormatted = commandWord.ToLower();

                        var removeResult = await _speechRecognitionManager.RemoveCommand(_navigationParameter, textFormatted);
                        if (!removeResult)
                            await Application.Current.MainPage.DisplayAlert("Error", "Error trying to remove command", "Accept");

                        await ReloadCommandsData();
                    }
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error.ToString());
                Crashes.TrackError(error);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void PlayPauseSpeechCommandExecute()
        {
            try
            {
                switch (SpeechStatus)
                {
                    case SpeechStatusTypeEnum.NotDefined:

                        await StartSpeechRecognition();
                        break;
                    case SpeechStatusTypeEnum.Listening:
                    case SpeechStatusTypeEnum.Paused:

                        await PauseSpeechRecognition();
                        break;
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error.ToString());
                Crashes.TrackError(error);
            }
        }

        private async Task StartSpeechRecognition()
        {
            try
            {
                var strDeviceLanguage = _speechRecognitionManager.GetDeviceLanguage();
                if (string.IsNullOrEmpty(strDeviceLanguage) || !strDeviceLanguage.Contains("en"))
                {
                    await Application.Current.MainPage.DisplayAlert("English language need to be as default", "Please, set English language as default language", "Accept");
#if ANDROID
                    var mIntent = new Intent("android.settings.LOCALE_SETTINGS");
                    mIntent.AddFlags(ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(mIntent);
#endif
                }

                _speechRecognitionManager.InitSpeechRecognition(OnSpeechRecognitionResult, OnSpeechVolumeDetected);

                SpeechStatus = SpeechStatusTypeEnum.Listening;
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
                Console.WriteLine(error);

                SpeechStatus = SpeechStatusTypeEnum.NotDefined;
            }
        }

        public async Task PauseSpeechRecognition()
        {
            try
            {
                _speechRecognitionManager.StopSpeechRecognition();
                SpeechStatus = SpeechStatusTypeEnum.NotDefined;
            }
            catch (Exception error)
            {
                Console.WriteLine(error.ToString());
                Crashes.TrackError(error);
            }
        }

        #endregion

        #region Events

        private void OnSpeechRecognitionResult(SpeechRecognitionResult speechRecognitionResult)
        {
            try
            {
                SpeechRecognitionText = speechRecognitionResult.TextRecognition;
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
                Console.WriteLine(error);
            }
        }

        private async void OnSpeechVolumeDetected(SpeechVolumeEnum volumeType)
        {
            try
            {
                if (!_scaleAnimationInProgress)
                {
                    if (_ellipseSpeech != null)
                    {
                        _scaleAnimationInProgress = true;
                        var newEllipseSize = 1.0;
                        switch (volumeType)
                        {
                            case SpeechVolumeEnum.Low:
                                newEllipseSize *= 1.1;
                                break;
                            case SpeechVolumeEnum.Medium:
                                newEllipseSize *= 1.2;
                                break;
                            case SpeechVolumeEnum.High:
                                newEllipseSize *= 1.3;
                                break;
                        }

                        await _ellipseSpeech.ScaleTo(newEllipseSize, 100, Easing.BounceOut);
                        await _ellipseSpeech.ScaleTo(1, 100, Easing.BounceIn);
                    }
                }
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
                Console.WriteLine(error);
            }
            finally
            {
                _scaleAnimationInProgress = false;
            }
        }

        private async void GoBackCommandExecute()
        {
            try
            {
                await PauseSpeechRecognition();

                await Application.Current.MainPage.Navigation.PopAsync(false);
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
                Console.WriteLine(error);
            }
        }

        public void SetViewElements(VisualElement microphoneEllipses)
        {
            _ellipseSpeech = microphoneEllipses;
        }

        #endregion
    }
}
