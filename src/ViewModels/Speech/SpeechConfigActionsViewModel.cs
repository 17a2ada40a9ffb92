/*
 * Lists every speech command from the recognition manager and lets the user open one for editing.
 * Init loads the list into SpeechCommands. The edit command gets a SpeechCommandEditionViewModel
 * and its view from the service container, hands over the chosen item as NavigationParameter,
 * starts that view model's load and pushes the page. Going back runs an optional status-reset
 * callback passed in as NavigationParameter, then pops the page.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MiroLix.Helpers;
using MiroLix.Interfaces.Managers;
using MiroLix.Interfaces.Speech;
using MiroLix.Models.Speech;
using MiroLix.Models.Speech.Settings;
using MiroLix.Views.Speech;
using Microsoft.AppCenter.Crashes;

namespace MiroLix.ViewModels.Speech
{
    public class SpeechConfigActionsViewModel : BaseViewModel
    {
        private readonly ISpeechSettingsService _speechSettingsService;
        private readonly ISpeechRecognitionManager _speechRecognitionManager;

        private Command _goBackCommand;
        private Command _editSpeechActionCommand;

        private ObservableCollection<SpeechCommandItemModel> _speechCommands = new ObservableCollection<SpeechCommandItemModel>();

        public SpeechConfigActionsViewModel(
            ISpeechSettingsService speechSettingsService,
            ISpeechRecognitionManager speechRecognitionManager)
        {
            _speechSettingsService = speechSettingsService;
            _speechRecognitionManager = speechRecognitionManager;
        }

        #region Properties

        public ObservableCollection<SpeechCommandItemModel> SpeechCommands
        {
            get => _speechCommands;
            set
            {
                _speechCommands = value;
                OnPropertyChanged(nameof(SpeechCommands));
            }
        }

        #endregion

        #region Commands

        public ICommand GoBackCommand => _goBackCommand ??= new Command(GoBackCommandExecute);

        public ICommand EditSpeechActionCommand =>
            _editSpeechActionCommand ??= new Command<SpeechCommandItemModel>(EditSpeechActionCommandExecute);

        #endregion

        /// <summary>
        /// The whole collection is replaced rather than refilled, so bindings see a single
        /// SpeechCommands change. IsBusy is cleared in finally even when loading throws.
        /// </summary>
        public override async void Init()
        {
            try
            {
                IsBusy = true;

                var speechCommandsList = await _speechRecognitionManager.GetSpeechCommands();
                SpeechCommands = new ObservableCollection<SpeechCommandItemModel>(speechCommandsList);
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

        #region Execute Commands

        /// <summary>
        /// NavigationParameter has to be set before Init, because the edit view model reads it
        /// there to build its title and word lists. Init returns void, so its loading keeps running
        /// while the page is being pushed.
        /// </summary>
        private async void EditSpeechActionCommandExecute(SpeechCommandItemModel model)
        {
            try
            {
                var speechCommandEditionViewModel = ServiceHelper.GetService<SpeechCommandEditionViewModel>();
                if (speechCommandEditionViewModel != null)
                {
                    speechCommandEditionViewModel.NavigationParameter = model;
                    speechCommandEditionViewModel.Init();
                }

                // The view is given its BindingContext here, so it shows the same instance that
                // was just handed the selected command.
                var speechCommandEditionView = ServiceHelper.GetService<SpeechCommandEditionView>();
                speechCommandEditionView.BindingContext = speechCommandEditionViewModel;

                await Application.Current.MainPage.Navigation.PushAsync(speechCommandEditionView);
            }
            catch (Exception error)
            {
                Console.WriteLine(error.ToString());
                Crashes.TrackError(error);
            }
        }

        private async void GoBackCommandExecute()
        {
            try
            {
                // Check if we receive as parameter the reset status action, if it is we call the action and then go back
                if (NavigationParameter is SpeechResetStatusModel model)
                    model.ActionResetSpeechStatus?.Invoke(model);

                // PopAsync(false) leaves the page without a transition animation. Navigation
                // errors are reported and logged, not rethrown.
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
