/*
 * Backs the popup that explains how to start listening, listing the trigger words and offering a
 * "don't show again" option. Init inverts the stored show flag into NotShowAgain, then fills Words
 * from the speech settings service. The accept command stores the inverted checkbox under the same
 * key and closes the topmost popup.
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

public class AssessmentMessageInitListenPopupViewModel : BaseViewModel
{
    private readonly ISpeechSettingsService _speechSettingsService;
    private readonly IPreferencesService _preferencesService;

    /// <summary>
    /// Starts empty rather than null, so the bound list has a collection before Init runs.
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

    public AssessmentMessageInitListenPopupViewModel(ISpeechSettingsService speechSettingsService, IPreferencesService preferencesService)
    {
        _speechSettingsService = speechSettingsService;
        _preferencesService = preferencesService;
    }
    public override async void Init()
    {
        try
        {
            IsBusy = true;

            bool preferencesShowMessageInitListenGet = _preferencesService.GetPreferenceBasicType<bool>("PreferenceShowMessageInitListen", true);
            NotShowAgain = !preferencesShowMessageInitListenGet;

            // The fallback words are set before the awaited lookup. If the service call throws,
            // the catch leaves this list in place, so the popup still shows "listen" and "start".
            this.Words = new ObservableCollection<string>() { "listen", "start" };

            // Whatever WordsList holds replaces the fallback list entirely rather than adding to
            // it.
            SpeechActionItemModel wordsList = await _speechSettingsService.GetSpeechActionTypeDictionary(SpeechActionTypeEnum.ActionListen);
            Words = new ObservableCollection<string>(wordsList.WordsList);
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
            // A checked box saves false under the key read in Init, and that stored false is what
            // later suppresses the popup.
            _preferencesService.SetPreferenceBasicType("PreferenceShowMessageInitListen", !NotShowAgain);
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
        // Guarding on PopupStack.Any() keeps PopAsync from running when no popup is open.
        if (MopupService.Instance.PopupStack.Any())
        {
            await MopupService.Instance.PopAsync();
        }
    }
}
