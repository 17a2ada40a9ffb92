/*
 * Shows an informational popup about message commands and lets the user opt out of seeing it
 * again. Init reads a stored show flag and exposes its inverse as NotShowAgain for binding. The
 * accept command writes the inverse of that checkbox back under the same key, then closes the
 * topmost popup.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AppCenter.Analytics;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Speech;
using System.Linq;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Mopups.Services;
using Mopups.Pages;
using Microsoft.Maui.Controls;
using MiroLix.Models.Speech.Settings;
using MiroLix.Models.Speech.Enum;

namespace MiroLix.ViewModels.Speech;

public class AssessmentMessageCommandsPopupViewModel : BaseViewModel
{
    private readonly ISpeechSettingsService _speechSettingsService;
    private readonly IPreferencesService _preferencesService;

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

    public AssessmentMessageCommandsPopupViewModel(ISpeechSettingsService speechSettingsService, IPreferencesService preferencesService)
    {
        _speechSettingsService = speechSettingsService;
        _preferencesService = preferencesService;
    }
    public override async void Init()
    {
        try
        {
            IsBusy = true;

            // The default of true means a user who has never answered sees the popup, so
            // NotShowAgain starts unchecked.
            bool preferencesShowMessageCommandGet = _preferencesService.GetPreferenceBasicType<bool>("PreferenceShowMessageCommands", true);
            NotShowAgain = !preferencesShowMessageCommandGet;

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
            // The stored value is the negation, so a checked box (true) saves false. Saving comes
            // before the pop, so the choice is already stored when the close runs.
            _preferencesService.SetPreferenceBasicType("PreferenceShowMessageCommands", !NotShowAgain);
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
        // Popping only when the stack has entries keeps PopAsync from running after the popup has
        // already been closed.
        if (MopupService.Instance.PopupStack.Any())
        {
            await MopupService.Instance.PopAsync();
        }
    }
}
