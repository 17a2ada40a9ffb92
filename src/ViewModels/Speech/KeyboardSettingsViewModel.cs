/*
 * Edits keyboard settings loaded from a settings service and writes them back. Init loads the
 * model into KeyboardSettings for binding, and the save command persists that same model. Going
 * back saves, calls a reset callback when one was supplied through the navigation parameter, and
 * then leaves the page.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AppCenter.Analytics;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Speech;
using MiroLix.Models.KeyboardSettings;
using MiroLix.Models.Speech;
using MiroLix.Models.Speech.Enum;
using Newtonsoft.Json;
using System.Windows.Input;

namespace MiroLix.ViewModels.Speech;

public class KeyboardSettingsViewModel : BaseViewModel
{
    private readonly IKeyboardSettingsService _keyboardSettingsService;

    private KeyboardSettingsModel _keyboardSettings;
    public KeyboardSettingsModel KeyboardSettings
    {
        get => _keyboardSettings;
        set
        {
            _keyboardSettings = value;
            OnPropertyChanged(nameof(KeyboardSettings));
        }
    }

    private ICommand _saveSettingsCommand;
    public ICommand SaveSettingsCommand
    {
        get
        { 
            if (_saveSettingsCommand == null)
            {
                _saveSettingsCommand = new Command(SaveSettingsCommandExecute);
            }

            return _saveSettingsCommand;
        }
    }

    private Command _goBackCommand;
    public ICommand GoBackCommand
    {
        get
        {
            if (_goBackCommand == null)
            {
                _goBackCommand = new Command(GoBackCommandExecute);
            }

            return _goBackCommand;
        }
    }

    public KeyboardSettingsViewModel(IKeyboardSettingsService keyboardSettingsService)
    {
        _keyboardSettingsService = keyboardSettingsService;
    }


    public override async void Init()
    {
        try
        {
            // If loading throws, the error is reported and KeyboardSettings keeps its previous
            // value, which is null on the first load.
            KeyboardSettings = await _keyboardSettingsService.GetKeyboardSettings();
        }
        catch (Exception ex)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }

    private void SaveSettingsCommandExecute()
    {
        try
        {
            // The bound model instance itself is passed, so the edits made through the view are
            // what get saved.
            _keyboardSettingsService.SaveKeyboardSettings(KeyboardSettings);
        }
        catch (Exception ex)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
    }

    private async void GoBackCommandExecute()
    {
        try
        {
            // Saving is awaited first, so a save that throws jumps to the catch. In that case
            // neither the callback nor the pop happens, and the user stays on the page.
            await _keyboardSettingsService.SaveKeyboardSettings(KeyboardSettings);

            // Only a SpeechResetStatusModel parameter triggers the callback, and the callback
            // receives that same model. Any other parameter, or a null callback, is skipped.
            if(NavigationParameter is SpeechResetStatusModel speechStatus)
            {
                speechStatus.ActionResetSpeechStatus?.Invoke(speechStatus);
            }
            
            // Pops the current page off the main page's navigation stack without animation.
            await Application.Current.MainPage.Navigation.PopAsync(false);
        }
        catch (Exception ex)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
    }
}
