/*
 * Turns spoken input into typed commands for a data-entry screen and reads feedback aloud.
 * Recognition starts through a platform speech-to-text service after a permission check. Each
 * complete transcript is lowercased, trimmed and matched in a fixed order: action phrases, then
 * "word plus number" navigation phrases, then value words, then spoken or written numbers. The
 * outcome goes to the callback saved at initialisation, and a separate camera mode matches
 * transcripts only against a camera phrase list. Text-to-speech runs one utterance at a time under
 * a semaphore and, with barge-in off, stops recognition before speaking and restarts it afterwards
 * with the same callbacks.
 */
using MiroLix.Interfaces;
using MiroLix.Interfaces.Managers;
using MiroLix.Interfaces.Speech;
using MiroLix.Models.Speech.Enum;
using MiroLix.Models.Speech.Settings;
using Microsoft.Maui.Media;
using System.Globalization;
using System.Text.RegularExpressions;

namespace MiroLix.Services.Speech;

public class SpeechRecognitionManager : ISpeechRecognitionManager
{
    private readonly ISpeechSettingsService _speechSettingsService;
    private readonly ICustomTextToSpeechPlatformService _customTextToSpeechPlatformService;
    private readonly ISpeechPlatformService _speechPlatformService;
    private readonly ICustomSpeechToTextPlatformService _customSpeechToTextPlatformService;
    private readonly IAppSettingsService _appSettingsService;

    /// <summary>
    /// Result callback shared by both recognition modes; set on each Init call and reused by
    /// SpeechText when it restarts listening.
    /// </summary>
    private Action<SpeechRecognitionResult> _actionOnSpeechRecognitionResult;
    /// <summary>
    /// Capacity one, so concurrent SpeechText calls queue and only one utterance runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Volume callback, set only by InitSpeechRecognition; the camera Init leaves whatever value
    /// was stored before.
    /// </summary>
    private Action<SpeechVolumeEnum> _onSpeechVolumeDetected;

    /// <summary>
    /// Replaced with a fresh source on every Init call and cancelled by StopSpeechRecognition; both
    /// result handlers read it to drop transcripts that arrive after a stop.
    /// </summary>
    private CancellationTokenSource _speechCancellationTokenSource;

    public SpeechRecognitionManager(
        ISpeechSettingsService speechSettingsService,
        ICustomTextToSpeechPlatformService customTextToSpeechPlatformService,
        ISpeechPlatformService speechPlatformService,
        ICustomSpeechToTextPlatformService customSpeechToTextPlatformService,
        IAppSettingsService appSettingsService)
    {
        _speechSettingsService = speechSettingsService;
        _customTextToSpeechPlatformService = customTextToSpeechPlatformService;
        _speechPlatformService = speechPlatformService;
        _customSpeechToTextPlatformService = customSpeechToTextPlatformService;
        _appSettingsService = appSettingsService;
    }

    #region IListenerManager

    /// <summary>
    /// Returns at once, because the permission request and the start of listening continue in an
    /// async void method. Failures reach the caller only through onSpeechRecognitionResult, never
    /// as exceptions. Calling it again overwrites both callbacks and the token source.
    /// </summary>
    public void InitSpeechRecognition(Action<SpeechRecognitionResult> onSpeechRecognitionResult, Action<SpeechVolumeEnum> onSpeechVolumeDetected)
    {
        _actionOnSpeechRecognitionResult = onSpeechRecognitionResult;
        _onSpeechVolumeDetected = onSpeechVolumeDetected;
        _speechCancellationTokenSource = new CancellationTokenSource();
        InternalInitSpeechRecognition(_speechCancellationTokenSource.Token);
    }

    /// <summary>
    /// Camera variant: same permission flow and token handling, but only the result callback is
    /// stored and only camera phrases are matched.
    /// </summary>
    public void InitSpeechRecognitionCamera(Action<SpeechRecognitionResult> onSpeechRecognitionResult)
    {
        _actionOnSpeechRecognitionResult = onSpeechRecognitionResult;
        _speechCancellationTokenSource = new CancellationTokenSource();
        InternalInitSpeechRecognitionCamera(_speechCancellationTokenSource.Token);
    }

    /// <summary>
    /// Before any Init the token source is null, so only the platform stop runs. After the cancel,
    /// the result handlers ignore any transcript that still arrives.
    /// </summary>
    public void StopSpeechRecognition()
    {
        _customSpeechToTextPlatformService.StopSpeechRecognition();
        if (_speechCancellationTokenSource != null)
        {
            _speechCancellationTokenSource.Cancel();
        }
    }

    /// <summary>
    /// The result starts as NotDefined and is reported from here only on failure; successful
    /// recognitions are delivered later through OnCompleteResult.
    /// </summary>
    private async void InternalInitSpeechRecognition(CancellationToken cancellationToken)
    {
        var resultSpeech = new SpeechRecognitionResult { ResultType = SpeechResultTypeEnum.NotDefined };

        try
        {
            // A denied permission produces a single ErrorPermissions result, and listening is
            // never started.
            var permissionStatus = await _customSpeechToTextPlatformService.RequestPermissions();
            if (!permissionStatus)
            {
                resultSpeech.ResultType = SpeechResultTypeEnum.ErrorPermissions;
                _actionOnSpeechRecognitionResult?.Invoke(resultSpeech);
                return;
            }

            // The recognition language is fixed to en-US whatever the device language; the
            // partial, complete and volume handlers are all wired here.
            _customSpeechToTextPlatformService.StartListenTask(CultureInfo.GetCultureInfo("en-US"), OnPartialResult, OnCompleteResult, OnSpeechVolumeDetected, cancellationToken);
        }
        catch (Exception ex)
        {
			// Any exception is logged to crash reporting and the console, then surfaced to the
			// caller as an Error result carrying the exception message.
			Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
			Console.WriteLine(ex);

            resultSpeech.ResultType = SpeechResultTypeEnum.Error;
            resultSpeech.ErrorText = ex.Message;
            _actionOnSpeechRecognitionResult?.Invoke(resultSpeech);
        }
    }

    /// <summary>
    /// Mirrors InternalInitSpeechRecognition step for step, differing only in the handlers passed
    /// to StartListenTask.
    /// </summary>
    private async void InternalInitSpeechRecognitionCamera(CancellationToken cancellationToken)
    {
        var resultSpeech = new SpeechRecognitionResult { ResultType = SpeechResultTypeEnum.NotDefined };

        try
        {
            var permissionStatus = await _customSpeechToTextPlatformService.RequestPermissions();

            if (!permissionStatus)
            {
                resultSpeech.ResultType = SpeechResultTypeEnum.ErrorPermissions;
                _actionOnSpeechRecognitionResult?.Invoke(resultSpeech);
                return;
            }

            // No partial or volume handlers are passed, so only complete transcripts arrive, at
            // OnCompleteResultCamera.
            _customSpeechToTextPlatformService.StartListenTask(CultureInfo.GetCultureInfo("en-US"), null, OnCompleteResultCamera, null, cancellationToken);
        }
        catch (Exception ex)
        {
			Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
			Console.WriteLine(ex);

			resultSpeech.ResultType = SpeechResultTypeEnum.Error;
            resultSpeech.ErrorText = ex.Message;
            _actionOnSpeechRecognitionResult?.Invoke(resultSpeech);
        }
    }

    /// <summary>
    /// Forwards volume levels to the caller; the null-conditional call covers a callback that was
    /// never set.
    /// </summary>
    private void OnSpeechVolumeDetected(SpeechVolumeEnum volumeType)
    {
        _onSpeechVolumeDetected?.Invoke(volumeType);
    }

    /// <summary>
    /// Partial transcripts are accepted and discarded; matching runs only on complete ones.
    /// </summary>
    private void OnPartialResult(string partialResult)
    {
    }

    private void OnCompleteResultCamera(string currentRecognitionText)
    {
        try
        {
			// Empty transcripts and transcripts arriving before any Init are ignored without
			// invoking the callback.
			if (!string.IsNullOrEmpty(currentRecognitionText) && (_speechCancellationTokenSource != null))
            {
                // Transcripts that arrive after StopSpeechRecognition cancelled the current source
                // are dropped.
                if (_speechCancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                currentRecognitionText = currentRecognitionText.ToLower().Trim();

                var resultSpeech = new SpeechRecognitionResult
                {
                    ResultType = SpeechResultTypeEnum.NotDefined,
                    TextRecognition = currentRecognitionText
                };

                // After lowercasing and trimming, the whole transcript must equal one list entry;
                // a transcript with any extra word matches nothing and stays NotDefined.
                var actionText = _speechSettingsService.GetSpeechActionCameraDictionary().FirstOrDefault(d => d == currentRecognitionText);
                if (!string.IsNullOrEmpty(actionText))
                {
                    resultSpeech.ResultType = SpeechResultTypeEnum.ActionCamera;
                }

                // Unmatched phrases are still delivered to the callback as NotDefined, and their
                // text is also recorded in crash reporting.
                if (resultSpeech.ResultType == SpeechResultTypeEnum.NotDefined)
                {
					Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("SpeechCamera_CommandNotDefined: " + resultSpeech.TextRecognition));
                }

                _actionOnSpeechRecognitionResult?.Invoke(resultSpeech);
            }
        }
        catch (Exception ex)
        {
			Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
			Console.WriteLine(ex);
		}
    }

    /// <summary>
    /// Awaits the full matching chain before invoking the callback, so the callback always sees the
    /// final ResultType and filled fields.
    /// </summary>
    private async void OnCompleteResult(string currentRecognitionText)
    {
        if (!string.IsNullOrEmpty(currentRecognitionText) && (_speechCancellationTokenSource != null))
        {
            if (_speechCancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            // Normalisation, e.g. " Next " becomes "next"; every dictionary lookup further down
            // compares against this lowercase, trimmed form.
            currentRecognitionText = currentRecognitionText.ToLower().Trim();

            var resultSpeech = new SpeechRecognitionResult
            {
                ResultType = SpeechResultTypeEnum.NotDefined,
                TextRecognition = currentRecognitionText
            };

            await ProcessRecognitionText(resultSpeech, currentRecognitionText);

            if (resultSpeech.ResultType == SpeechResultTypeEnum.NotDefined)
            {
				Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("Speech_CommandNotDefined: " + resultSpeech.TextRecognition));
            }

            _actionOnSpeechRecognitionResult?.Invoke(resultSpeech);
        }
    }

    /// <summary>
    /// Tries four interpretations in a fixed order and stops at the first that sets ResultType:
    /// exact action phrase, navigation word with number, value phrase, then a number. Because
    /// actions are checked first, a phrase listed both as an action and as a value resolves to the
    /// action.
    /// </summary>
    private async Task ProcessRecognitionText(SpeechRecognitionResult resultSpeech, string recognitionText)
    {
        // Contains compares the whole transcript with each list entry, so "next" can match an
        // entry "next" but "next please" cannot.
        var actionText = (await _speechSettingsService.GetSpeechActionsDictionaries()).FirstOrDefault(d => d.AllWordsList.Contains(recognitionText));
        if (actionText != null)
        {
            resultSpeech.ResultType = SpeechResultTypeEnum.Action;
            resultSpeech.ActionType = actionText.ActionType;
        }

        if (resultSpeech.ResultType == SpeechResultTypeEnum.NotDefined)
        {
            await TryProcessActionNavigation(resultSpeech, recognitionText);
        }

        if (resultSpeech.ResultType == SpeechResultTypeEnum.NotDefined)
        {
            var valueText = (await _speechSettingsService.GetSpeechValuesDictionaries()).FirstOrDefault(d => d.AllWordsList.Contains(recognitionText));
            if (valueText != null)
            {
                resultSpeech.ResultType = SpeechResultTypeEnum.Value;
                resultSpeech.ValueType = valueText.ActionType;
            }
            else
            {
                try
                {
                    // Number fallback: the result becomes ValueNumber with NumberValue set only
                    // when ConvertToDecimal reports success; otherwise it stays NotDefined.
                    var valueTextConvert = await ConvertToDecimal(recognitionText);
                    if (valueTextConvert.IsDecimalValue)
                    {
                        resultSpeech.ResultType = SpeechResultTypeEnum.Value;
                        resultSpeech.ValueType = SpeechValueTypeEnum.ValueNumber;
                        resultSpeech.NumberValue = valueTextConvert.DecimalValue;
                    }
                }
                catch (Exception ex)
                {
					Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
					Console.WriteLine(ex);
                }
            }
        }
    }

    /// <summary>
    /// Recognises phrases of the form "&lt;navigation word&gt; &lt;number&gt;". For "column twelve"
    /// the first word is "column". If a navigation entry lists that word, the remainder " twelve"
    /// is converted, giving NavigationValue 12 and that entry's ActionType. Failures leave the
    /// result unchanged.
    /// </summary>
    private async Task TryProcessActionNavigation(SpeechRecognitionResult resultSpeech, string recognitionText)
    {
        try
        {
            var workingText = recognitionText.Trim();
            // Splits on single spaces; the text was already trimmed, so the first element is the
            // first word.
            var workingTextList = workingText.Trim().Split(" ");
            var navigationWord = workingTextList.FirstOrDefault();

            if (!string.IsNullOrEmpty(navigationWord))
            {
                var navigationAction = (await _speechSettingsService.GetSpeechActionsNavigationDictionaries()).FirstOrDefault(d => d.AllWordsList.Contains(navigationWord));

                if (navigationAction != null)
                {
                    // string.Replace removes every occurrence of the word, not just the first. The
                    // leftover spaces are harmless because ConvertToDecimal strips or splits them
                    // away.
                    var navigationValue = workingText.Replace(navigationWord, "");

                    var navigationValueConvert = await ConvertToDecimal(navigationValue);
                    if (navigationValueConvert.IsDecimalValue)
                    {
                        resultSpeech.ResultType = SpeechResultTypeEnum.ActionNavigation;
                        resultSpeech.ActionNavigationType = navigationAction.ActionType;
                        // Convert.ToInt32 rounds a fractional value to the nearest integer with
                        // halves going to even, so 2.5 gives 2 and 3.5 gives 4. Values outside the
                        // int range throw and are caught below, leaving the result NotDefined.
                        resultSpeech.NavigationValue = Convert.ToInt32(navigationValueConvert.DecimalValue);
                    }
                }
            }
        }
        catch (Exception ex)
        {
			Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
			Console.WriteLine(ex);
        }
    }

    #endregion IListenerManager

    #region ISpeechManager

    /// <summary>
    /// isSpeechRecognitionRunning tells the method whether listening must be paused around the
    /// utterance. The stored callbacks are reused when listening restarts.
    /// </summary>
    public async Task SpeechText(string textToSpeech, bool isSpeechRecognitionRunning = true)
    {
        // Waits for any utterance already in progress to finish before starting this one.
        await _semaphore.WaitAsync();

        var settings = await _appSettingsService.GetAppSettings();

        try
        {
            // With barge-in disabled, listening is halted for the length of the utterance and
            // restarted in the finally block. With barge-in enabled, recognition keeps running
            // while speaking.
            if (!settings.SpeechSettings.BargeInEnabled && isSpeechRecognitionRunning)
            {
                StopSpeechRecognition();
            }

            // Picks the first installed locale whose lowercased language contains "en", and falls
            // back to the first locale of any language. If the device lists none, nothing is
            // spoken and no error is raised.
            var speechLocales = await TextToSpeech.Default.GetLocalesAsync();
            var speechLocale = speechLocales.FirstOrDefault(l => l.Language.ToLower().Contains("en"));
            speechLocale ??= speechLocales.FirstOrDefault();

            if (speechLocale != null)
            {
                // Pitch and volume are fixed at 1; only the locale varies between calls.
                var speechOption = new SpeechOptions() { Locale = speechLocale, Pitch = 1, Volume = 1 };

                await _customTextToSpeechPlatformService.PlatformSpeakAsync(textToSpeech, speechOption);
            }
        }
        catch (Exception ex)
        {
			Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
			Console.WriteLine(ex);
        }
        finally
        {
            // The semaphore is released before listening restarts. The restart creates a new token
            // source and passes the stored callbacks, which are null if InitSpeechRecognition was
            // never called.
            _semaphore.Release();
            if (!settings.SpeechSettings.BargeInEnabled && isSpeechRecognitionRunning)
            {
                InitSpeechRecognition(_actionOnSpeechRecognitionResult, _onSpeechVolumeDetected);
            }
        }
    }

    public void OpenLanguageSettings()
    {
        _customSpeechToTextPlatformService.OpenLanguageSettings();
    }

    /// <summary>
    /// With DisplayData "A/B" and plot 7 this speaks "Combination A B, Plot number 7.". A null item
    /// speaks the apology text instead, and in both cases recognition is treated as running.
    /// </summary>
    public async Task SpeechCurrentPositionItem(SpeechItemsAndBc currentSelectedItem)
    {
        var textToSpeech = "Sorry, can't get current position";
        if (currentSelectedItem != null)
        {
            textToSpeech = $"{"Combination"} {currentSelectedItem.ItemBc.CombinationData.Combination.DisplayData.Replace("/", " ") }, {"Plot number"} {currentSelectedItem.ItemBc.PlotData.Number}.";
        }

        await SpeechText(textToSpeech);
    }

    /// <summary>
    /// Same text as the single-argument overload with ", Sample number" and nSample appended after
    /// the plot number.
    /// </summary>
    public async Task SpeechCurrentPositionItem(SpeechItemsAndBc currentSelectedItem, string nSample)
    {
        var textToSpeech = "Sorry, can't get current position";
        if (currentSelectedItem != null)
        {
            textToSpeech = $"{"Combination"} {currentSelectedItem.ItemBc.CombinationData.Combination.DisplayData.Replace("/", " ") }, {"Plot number"} {currentSelectedItem.ItemBc.PlotData.Number}., {"Sample number"} {nSample}";
        }

        await SpeechText(textToSpeech);
    }

    /// <summary>
    /// Speaks the position only when PositionOn is set; otherwise nothing plays, not even a beep.
    /// </summary>
    public async Task TrySpeechCurrentPositionItem(SpeechItemsAndBc currentSelectedItem)
    {
        var appSettings = await _appSettingsService.GetAppSettings();
        if (appSettings.SpeechSettings.PositionOn)
        {
            await SpeechCurrentPositionItem(currentSelectedItem);
        }
    }

    /// <summary>
    /// With echo on, the spoken text is "missing" for a missing value. Otherwise it is the item's
    /// stored number when it has one, falling back to the raw transcript. With echo off a beep
    /// plays instead.
    /// </summary>
    public async Task TrySpeechCurrentValueItem(SpeechRecognitionResult speechRecognitionResult, SpeechItemsAndBc currentSelectedItem, bool isMissingValue = false)
    {
        var appSettings = await _appSettingsService.GetAppSettings();

        if (appSettings.SpeechSettings.EchoValuesOn)
        {
            var textToSpeech = "missing";
            if (!isMissingValue)
            {
                textToSpeech = speechRecognitionResult.TextRecognition;
                // Requires a non-null currentSelectedItem whenever echo is on and the value is not
                // missing.
                if (currentSelectedItem.ItemBc.ItemDoubleValue.HasValue)
                {
                    // InvariantCulture keeps a dot as the decimal separator, so 3.5 is spoken from
                    // "3.5", never "3,5".
                    textToSpeech = currentSelectedItem.ItemBc.ItemDoubleValue.Value.ToString(CultureInfo.InvariantCulture);
                }
            }

            await SpeechText(textToSpeech);
        }
        else
        {
            await _speechPlatformService.PlayBeep();
        }
    }

    public bool GetIfHeadsetsAreConnected()
    {
        return _speechPlatformService.GetIfHeadsetsAreConnected();
    }

    public string GetDeviceLanguage()
    {
        return _speechPlatformService.GetCurrentDeviceLanguage();
    }

    /// <summary>
    /// Converts text to a number in one of two ways: a parse of digit text fixed to en-US rules, or
    /// a word-by-word build using the decimal dictionaries. IsDecimalValue reports success, while
    /// DecimalValue is filled even on failure.
    /// </summary>
    public async Task<ConvertToDecimalResultModel> ConvertToDecimal(string numberText)
    {
        var convertDecimalResult = new ConvertToDecimalResultModel
        {
            DecimalValue = 0,
            IsDecimalValue = false
        };

        // Keeps only letters, digits, underscore, comma and dot, so spaces and minus signs vanish.
        // "1,250.5" parses as 1250.5 with en-US grouping, and "12 5" becomes "125". Negative
        // numbers cannot come out of this branch.
        var cleanedInput = Regex.Replace(numberText, @"[^\w,.]", "");

        decimal result = 0;

        // Only text that parses completely takes this branch; anything with a letter, such as
        // "twelve" or "12a", falls through to the word path.
        if (decimal.TryParse(cleanedInput, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, new CultureInfo("en-US"), out var _))
        {
            if (decimal.TryParse(cleanedInput, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, new CultureInfo("en-US"), out var decimalValue))
            {
                result = decimalValue;
                convertDecimalResult.IsDecimalValue = true;
                convertDecimalResult.DecimalValue = decimalValue;
            }
        }
        else
        {
            // currentResult builds the group below a thousand, while result collects groups
            // already closed by a thousand-or-larger word.
            decimal currentResult = 0;
            var isDecimal = false;
            // vaD is the place value given to the next fractional word, starting at tenths.
            var vaD = 0.1M;

            // Splits the original text rather than the cleaned one, on spaces and hyphens, so
            // "twenty-five" yields "twenty" and "five".
            var words = numberText.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
            var speechDecimalItems = await _speechSettingsService.GetSpeechDecimalDictionaries();

            foreach (var word in words)
            {
                var dictionaryItem = speechDecimalItems.FirstOrDefault(d => d.WordsList.Contains(word));

                if (dictionaryItem != null)
                {
                    // The success flag is set by each matched word and cleared again by the first
                    // unknown word.
                    convertDecimalResult.IsDecimalValue = true;
                    var valueToAdd = dictionaryItem.DecimalValue;

                    if (isDecimal)
                    {
                        // Decimal ToString keeps trailing scale digits, so an entry stored as 5.0
                        // has length 3 here, not 1.
                        var trydecimalValue = dictionaryItem.DecimalValue.ToString();

                        // The place value is chosen from the digit count of the first fractional
                        // word's value, and each single-digit word moves it one place down. With
                        // "twenty" mapped to 20, the sequence point, twenty, five gives
                        // 20 × 0.01 + 5 × 0.01 = 0.25, and point, two, five gives 2 × 0.1 + 5 × 0.01.
                        if (vaD == 0.1M)
                        {
                            var valueLenght = trydecimalValue.Length;
                            vaD = 0.1M;
                            if (valueLenght == 2) vaD = 0.01M;
                            if (valueLenght == 3) vaD = 0.001M;
                            if (valueLenght == 4) vaD = 0.0001M;
                        }

                        currentResult += (valueToAdd * vaD);
                        if (trydecimalValue.Length == 1)
                        {
                            vaD /= 10;
                        }
                    }
                    else if (valueToAdd >= 1000)
                    {
                        result += (currentResult * valueToAdd);
                        currentResult = 0;
                    }
                    else if (valueToAdd >= 100)
                    {
                        currentResult *= valueToAdd;
                    }
                    else if (currentResult != valueToAdd)
                    {
                        currentResult += valueToAdd;
                    }
                    else
                    {
                        currentResult = valueToAdd;
                    }

                    // The switch word is compared case-insensitively here, but it must also be in
                    // a dictionary to reach this line, and its own entry value has already passed
                    // through the branches above.
                    if (word.ToLower() == "point")
                    {
                        isDecimal = true;
                    }
                }
                else
                {
                    // An unknown word stops the loop, but the sum built so far is still added and
                    // stored. "two apples" returns IsDecimalValue false with DecimalValue 2.
                    convertDecimalResult.IsDecimalValue = false;
                    break;
                }
            }

            // Folds the last open group into the total; empty input yields 0 with IsDecimalValue
            // false.
            result += currentResult;
        }

        convertDecimalResult.DecimalValue = result;

        return convertDecimalResult;
    }

    #endregion ISpeechManager

    #region SpeechCommand

    /// <summary>
    /// Builds one flat list in the order actions, navigation, values. An exception partway through
    /// returns the items gathered so far instead of throwing.
    /// </summary>
    public async Task<IEnumerable<SpeechCommandItemModel>> GetSpeechCommands()
    {
        var items = new List<SpeechCommandItemModel>();

        try
        {

            var speechActionItems = await _speechSettingsService.GetSpeechActionsDictionaries();
            foreach (var item in speechActionItems)
            {
                items.Add(new SpeechCommandItemModel
                {
                    CommandType = SpeechCommandTypeEnum.Action,
                    CommandWords = item.AllWordsList,
                    DefaultWords = item.InternalWordsList,
                    UserWords = item.UserWordsList,
                    CommandActionData = item
                });
            }

            var speechActionNavigationItems = await _speechSettingsService.GetSpeechActionsNavigationDictionaries();
            foreach (var item in speechActionNavigationItems)
            {
                items.Add(new SpeechCommandItemModel
                {
                    CommandType = SpeechCommandTypeEnum.Navigate,
                    CommandWords = item.AllWordsList,
                    DefaultWords = item.InternalWordsList,
                    UserWords = item.UserWordsList,
                    CommandNavigationData = item
                });
            }

            var speechValueActionItems = await _speechSettingsService.GetSpeechValuesDictionaries();
            foreach (var item in speechValueActionItems)
            {
                items.Add(new SpeechCommandItemModel
                {
                    CommandType = SpeechCommandTypeEnum.Value,
                    CommandWords = item.AllWordsList,
                    DefaultWords = item.InternalWordsList,
                    UserWords = item.UserWordsList,
                    CommandValueData = item
                });
            }
        }
        catch (Exception ex)
        {
			Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
			Console.WriteLine(ex);
        }

        return items;
    }

    public async Task<IEnumerable<SpeechActionItemModel>> GetSpeechActionsDictionaries()
    {
        return await _speechSettingsService.GetSpeechActionsDictionaries();
    }

    public async Task<IEnumerable<SpeechActionNavigationItemModel>> GetSpeechActionsNavigationDictionaries()
    {
        return await _speechSettingsService.GetSpeechActionsNavigationDictionaries();
    }

    public async Task<IEnumerable<SpeechValueItemModel>> GetSpeechValuesDictionaries()
    {
        return await _speechSettingsService.GetSpeechValuesDictionaries();
    }

    public async Task<IEnumerable<SpeechDecimalModel>> GetSpeechDecimalDictionaries()
    {
        return await _speechSettingsService.GetSpeechDecimalDictionaries();
    }

    /// <summary>
    /// Adds the lowercased phrase to the user word list of the entry whose ActionType matches,
    /// creating the entry if there is none; duplicates are skipped. Settings are saved and the save
    /// result returned in every case, even when the command's data is null and nothing changed.
    /// </summary>
    public async Task<bool> AddNewCommand(SpeechCommandItemModel commandTypeData, string speechRecognitionText)
    {
        var commandSetting = await _speechSettingsService.GetSpeechActionUserDictionariesSettings();
        var commandText = speechRecognitionText.ToLower();

        switch (commandTypeData.CommandType)
        {
            case SpeechCommandTypeEnum.Action:
                if (commandTypeData.CommandActionData != null)
                {
                    // The lookup by ActionType means the first matching entry is edited, so each
                    // type's user words collect in one entry.
                    var listTypeAction = commandSetting.ListTypeAction.FirstOrDefault(a => a.ActionType == commandTypeData.CommandActionData.ActionType);

                    if (listTypeAction != null)
                    {
                        if (!listTypeAction.UserWordsList.Contains(commandText))
                        {
                            listTypeAction.UserWordsList.Add(commandText);
                        }
                    }
                    else
                    {
                        listTypeAction = new()
                        {
                            ActionType = commandTypeData.CommandActionData.ActionType,
                            UserWordsList = new() { commandText }
                        };
                        commandSetting.ListTypeAction.Add(listTypeAction);
                    }
                }
                break;

            case SpeechCommandTypeEnum.Navigate:
                if (commandTypeData.CommandNavigationData != null)
                {
                    var listTypeActionNavigation = commandSetting.ListTypeActionNavigation.FirstOrDefault(a => a.ActionType == commandTypeData.CommandNavigationData.ActionType);

                    if (listTypeActionNavigation != null)
                    {
                        if (!listTypeActionNavigation.UserWordsList.Contains(commandText))
                        {
                            listTypeActionNavigation.UserWordsList.Add(commandText);
                        }
                    }
                    else
                    {
                        listTypeActionNavigation = new()
                        {
                            ActionType = commandTypeData.CommandNavigationData.ActionType,
                            UserWordsList = new() { commandText }
                        };
                        commandSetting.ListTypeActionNavigation.Add(listTypeActionNavigation);
                    }
                }
                break;

            case SpeechCommandTypeEnum.Value:
                if (commandTypeData.CommandValueData != null)
                {
                    var listTypeActionValue = commandSetting.ListTypeValues.FirstOrDefault(a => a.ActionType == commandTypeData.CommandValueData.ActionType);

                    if (listTypeActionValue != null)
                    {
                        if (!listTypeActionValue.UserWordsList.Contains(commandText))
                        {
                            listTypeActionValue.UserWordsList.Add(commandText);
                        }
                    }
                    else
                    {
                        listTypeActionValue = new()
                        {
                            ActionType = commandTypeData.CommandValueData.ActionType,
                            UserWordsList = new() { commandText }
                        };
                        commandSetting.ListTypeValues.Add(listTypeActionValue);
                    }
                }
                break;
        }

        return await _speechSettingsService.SaveSpeechActionUserDictionariesSettings(commandSetting);
    }

    /// <summary>
    /// Removes the lowercased word only from the user word list of the matching entry, so default
    /// words are untouched. A missing word or entry changes nothing but still triggers a save.
    /// Entries emptied this way stay in the list.
    /// </summary>
    public async Task<bool> RemoveCommand(SpeechCommandItemModel commandTypeData, string commandWord)
    {
        var commandSetting = await _speechSettingsService.GetSpeechActionUserDictionariesSettings();
        var commandText = commandWord.ToLower();

        switch (commandTypeData.CommandType)
        {
            case SpeechCommandTypeEnum.Action:
                if (commandTypeData.CommandActionData != null)
                {
                    var listTypeAction = commandSetting.ListTypeAction.FirstOrDefault(a => a.ActionType == commandTypeData.CommandActionData.ActionType);

                    if (listTypeAction != null)
                    {
                        listTypeAction.UserWordsList.Remove(commandText);
                    }
                }
                break;

            case SpeechCommandTypeEnum.Navigate:
                if (commandTypeData.CommandNavigationData != null)
                {
                    var listTypeActionNavigation = commandSetting.ListTypeActionNavigation.FirstOrDefault(a => a.ActionType == commandTypeData.CommandNavigationData.ActionType);

                    if (listTypeActionNavigation != null)
                    {
                        listTypeActionNavigation.UserWordsList.Remove(commandText);
                    }
                }
                break;

            case SpeechCommandTypeEnum.Value:
                if (commandTypeData.CommandValueData != null)
                {
                    var listTypeActionValue = commandSetting.ListTypeValues.FirstOrDefault(a => a.ActionType == commandTypeData.CommandValueData.ActionType);

                    if (listTypeActionValue != null)
                    {
                        listTypeActionValue.UserWordsList.Remove(commandText);
                    }
                }
                break;
        }

        return await _speechSettingsService.SaveSpeechActionUserDictionariesSettings(commandSetting);
    }

    /// <summary>
    /// Maps each command type to a fixed English label, with 'X' standing for the number spoken
    /// after a navigation word. Null data or a type without a case returns "-".
    /// </summary>
    public string GetCommandDescription(SpeechCommandItemModel existingCommand)
    {
        string description = "-";
        switch (existingCommand.CommandType)
        {
            case SpeechCommandTypeEnum.Action:
                if (existingCommand.CommandActionData != null)
                {
                    switch (existingCommand.CommandActionData.ActionType)
                    {
                        case SpeechActionTypeEnum.ActionListen:
                            description = "Start listening";
                            break;
                        case SpeechActionTypeEnum.ActionPause:
                            description = "Pause listening";
                            break;
                        case SpeechActionTypeEnum.ActionExit:
                            description = "Get out of listening";
                            break;
                        case SpeechActionTypeEnum.ActionNext:
                            description = "Move to next cell";
                            break;
                        case SpeechActionTypeEnum.ActionPrevious:
                            description = "Move to previous cell";
                            break;
                        case SpeechActionTypeEnum.ActionNextColumn:
                            description = "Move to next column";
                            break;
                        case SpeechActionTypeEnum.ActionNextRow:
                            description = "Move to next row";
                            break;
                        case SpeechActionTypeEnum.ActionWhereAmI:
                            description = "Where am I?";
                            break;
                    }
                }
                break;

            case SpeechCommandTypeEnum.Navigate:
                if (existingCommand.CommandNavigationData != null)
                {
                    switch (existingCommand.CommandNavigationData.ActionType)
                    {
                        case SpeechActionNavigationTypeEnum.ActionColumnNavigation:
                            description = "Go to column \'X\'";
                            break;
                        case SpeechActionNavigationTypeEnum.ActionRowNavigation:
                            description = "Go to row \'X\'";
                            break;
                    }
                }
                break;

            case SpeechCommandTypeEnum.Value:
                if (existingCommand.CommandValueData != null)
                {
                    switch (existingCommand.CommandValueData.ActionType)
                    {
                        case SpeechValueTypeEnum.ValueMissing:
                            description = "Add missing value";
                            break;
                    }
                }
                break;
        }

        return description;
    }

    #endregion SpeechCommand
}
