/*
 * Backs the popup that explains the voice commands for taking a photo, listing those words and
 * offering a "don't show again" option. Init turns the stored show flag into NotShowAgain and
 * loads the camera words synchronously from the speech settings service. Accepting writes the
 * inverted checkbox back under the same key and closes the topmost popup.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AppCenter.Analytics;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Speech;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Mopups.Services;
using Mopups.Pages;
using Microsoft.Maui.Controls;
using MiroLix.Models.Speech.Settings;
using MiroLix.Models.Speech.Enum;

namespace MiroLix.ViewModels.Speech;

public class CameraSpeechInfoPopupViewModel : BaseViewModel
{
    private readonly ISpeechSettingsService _speechSettingsService;
    private readonly IPreferencesService _preferencesService;

    /// <summary>
    /// Initialised empty so that, if loading in Init fails, the list bound to the popup is an empty
    /// collection rather than null.
    /// </summary>
    private ObservableCollection<string> _words = new ObservableCollection<string>();
    public ObservableCollection<string> Words
    {
        get => _words;
        set
        {
            _words = value;
            OnPropertyChanged(nameof(Words));
        }
    }

    private bool _notShowAgain;
    public bool NotShowAgain
    {
        get => _notShowAgain;
        set
        {
            _notShowAgain = value;
            OnPropertyChanged(nameof(NotShowAgain));
        }
    }

    private Command _acceptCommand;

    public ICommand AcceptCommand
    {
        get
        {
            if (_acceptCommand == null)
            {
                _acceptCommand = new Command(AcceptCommandExecute);
            }

            return _acceptCommand;
        }
    }

    public CameraSpeechInfoPopupViewModel(ISpeechSettingsService speechSettingsService, IPreferencesService preferencesService)
    {
        _speechSettingsService = speechSettingsService;
        _preferencesService = preferencesService;
    }
    public override async void Init()
    {
        try
        {
            IsBusy = true;

            // Defaulting to true means the popup is shown until the user opts out, so NotShowAgain
            // starts false.
            bool preferencesShowMessageInitListenGet = _preferencesService.GetPreferenceBasicType<bool>("PreferenceShowSpeechTakePhotoInfo", true);
            NotShowAgain = !preferencesShowMessageInitListenGet;

            IEnumerable<string> wordsList = _speechSettingsService.GetSpeechActionCameraDictionary();
            // The words are copied into a new collection, and replacing the property raises a
            // single Words change notification for the whole list.
            Words = new ObservableCollection<string>(wordsList);
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async void AcceptCommandExecute()
    {
        try
        {
            // The stored value is the inverse of the checkbox: NotShowAgain true saves false, and
            // the popup is skipped afterwards.
            _preferencesService.SetPreferenceBasicType("PreferenceShowSpeechTakePhotoInfo", !NotShowAgain);
            await TryPopAsyncMopupService();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Crashes.TrackError(ex);
        }
    }

    private async Task TryPopAsyncMopupService()
    {
        // Pops only when a popup is on the stack, so accepting after the popup was already
        // dismissed does nothing.
        if (MopupService.Instance.PopupStack.Any())
        {
            await MopupService.Instance.PopAsync();
        }
    }
}
