/*
 * Shows read-only help listing the speech action, value and navigation dictionaries from the
 * speech settings service. Init loads the three lists one after another into bound collections,
 * and the back command pops the page.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MiroLix.Interfaces.Speech;
using MiroLix.Models.Speech.Settings;
using Microsoft.AppCenter.Crashes;

namespace MiroLix.ViewModels.Speech
{
    public class SpeechHelpViewModel : BaseViewModel
    {
        private readonly ISpeechSettingsService _speechSettingsService;

        /// <summary>
        /// These collections stay null until Init assigns them, so bindings show no items before
        /// loading finishes.
        /// </summary>
        private ObservableCollection<SpeechActionItemModel> _speechActions;
        private ObservableCollection<SpeechValueItemModel> _speechValues;
        private ObservableCollection<SpeechActionNavigationItemModel> _speechNavigationActions;
        private Command _goBackCommand;

        public SpeechHelpViewModel(ISpeechSettingsService speechSettingsService)
        {
            _speechSettingsService = speechSettingsService;
        }

        #region Properties

        public ObservableCollection<SpeechActionItemModel> SpeechActions
        {
            get => _speechActions;
            set
            {
                _speechActions = value;
                OnPropertyChanged(nameof(SpeechActions));
            }
        }

        public ObservableCollection<SpeechValueItemModel> SpeechValues
        {
            get => _speechValues;
            set
            {
                _speechValues = value;
                OnPropertyChanged(nameof(SpeechValues));
            }
        }

        public ObservableCollection<SpeechActionNavigationItemModel> SpeechNavigationActions
        {
            get => _speechNavigationActions;
            set
            {
                _speechNavigationActions = value;
                OnPropertyChanged(nameof(SpeechNavigationActions));
            }
        }

        #endregion

        #region Commands

        public ICommand GoBackCommand => _goBackCommand ??= new Command(GoBackCommandExecute);

        #endregion

        /// <summary>
        /// All three loads sit inside one try. If an earlier call throws, the later collections are
        /// never assigned and stay null, and the error is only reported to Crashes. Each list is
        /// wrapped in a new collection, which raises one property change per list.
        /// </summary>
        public override async void Init()
        {
            try
            {
                // Each await finishes before the next request starts, so the three requests never
                // overlap.
                var speechActionsList = await _speechSettingsService.GetSpeechActionsDictionaries();
                SpeechActions = new ObservableCollection<SpeechActionItemModel>(speechActionsList);
                
                var speechValuesList = await _speechSettingsService.GetSpeechValuesDictionaries();
                SpeechValues = new ObservableCollection<SpeechValueItemModel>(speechValuesList);
                
                var speechNavigationList = await _speechSettingsService.GetSpeechActionsNavigationDictionaries();
                SpeechNavigationActions = new ObservableCollection<SpeechActionNavigationItemModel>(speechNavigationList);
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
            }
        }

        #region Execute Commands

        /// <summary>
        /// Pops the page with animation off. Any navigation error is reported and logged rather
        /// than rethrown.
        /// </summary>
        private async void GoBackCommandExecute()
        {
            try
            {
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
