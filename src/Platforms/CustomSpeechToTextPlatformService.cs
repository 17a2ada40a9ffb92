/*
 * Runs continuous Android speech recognition for a culture and passes partial texts, final texts
 * and a coarse loudness level to caller callbacks. StartListenTask stores the callbacks and
 * cancellation token in fields, starts the platform recognizer, and waits until cancellation or an
 * engine error completes the shared TaskCompletionSource. SpeechRecognitionListener turns platform
 * callbacks into those actions. After each final result or most errors, it calls back into
 * StartSpeechRecognizerListener, so listening restarts on its own. While listening, the
 * notification stream is muted, and StopRecording destroys the recognizer and puts the saved
 * volume back.
 */
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Speech;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using MiroLix.Interfaces.Speech;
using MiroLix.Models.Speech.Enum;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MiroLix.Platforms
{
    public class CustomSpeechToTextPlatformService : ICustomSpeechToTextPlatformService
    {
        #region Properties
        private const int RequestPermissionCode = 0;
        SpeechRecognitionListener listener;
        SpeechRecognizer _speechRecognizer;
        /// <summary>
        /// Notification volume saved before muting, where 0 means there is nothing to restore. It
        /// is only overwritten with a non-zero reading, so a restart while already muted keeps the
        /// first saved value.
        /// </summary>
        int _priorStreamVolume;
        CultureInfo _culture;
        Action<string> _onPartialResult;
        Action<string> _onCompleteResult;
        CancellationToken _cancellationToken;
        /// <summary>
        /// Completes only on cancellation or an engine error, not after a result, because
        /// recognition restarts after every result.
        /// </summary>
        TaskCompletionSource _taskResult;
        Action<SpeechVolumeEnum> _onSpeechVolumeDetected;
        #endregion

        #region Create Speech Intent Instance
        /// <summary>
        /// Built once and reused across restarts and sessions, and only the language extra is
        /// rewritten on each CreateSpeechIntent call.
        /// </summary>
        Intent _speechIntent;
        #endregion

        #region Constructor
        public CustomSpeechToTextPlatformService()
        {
        }
        #endregion

        #region Implementation Methods
        /// <summary>
        /// Callers cannot await this method, and it returns at its first await while the recognizer
        /// keeps running. Any earlier session is stopped first, and the callbacks are stored before
        /// the recognizer starts, because the listener reaches them through these fields.
        /// </summary>
        public async void StartListenTask(
            CultureInfo culture, Action<string> onPartialResult,
            Action<string> onCompleteResult, Action<SpeechVolumeEnum> onSpeechVolumeDetected,
            CancellationToken cancellationToken)
        {
            StopSpeechRecognition();
            _culture = culture;
            _onPartialResult = onPartialResult;
            _onCompleteResult = onCompleteResult;
            _onSpeechVolumeDetected = onSpeechVolumeDetected;
            _cancellationToken = cancellationToken;
            // A fresh completion source for each session; the cancel registration and the
            // listener's Error action act on whichever instance the field holds when they run.
            _taskResult = new TaskCompletionSource();
            StartSpeechRecognizerListener();
            // On cancel, the recognizer is stopped and the alert volume restored, then the task is
            // marked canceled so the await below can finish.
            var ctRegistration = cancellationToken.Register(() =>
            {
                StopSpeechRecognition();
                _taskResult.TrySetCanceled();
            });
            // The registration is kept until listening ends (cancelled or failed).
            await _taskResult.Task.ContinueWith(_ => { });
            // The ContinueWith above absorbs the canceled or faulted state, so neither await
            // throws into this method. Disposing the registration keeps a later cancel of this
            // token from acting on a newer session's fields.
            await ctRegistration.DisposeAsync();
        }

        public void OpenLanguageSettings()
        {
            var settingsIntent = new Intent(Settings.ActionLocaleSettings);
            // Opens the system locale settings from the current activity, with request code 0, and
            // does nothing when no activity is current.
            Platform.CurrentActivity?.StartActivityForResult(settingsIntent, RequestPermissionCode);
        }

        public void StopSpeechRecognition()
        {
            StopRecording();
        }

        /// <summary>
        /// Pausing is the same as stopping: the recognizer is destroyed, and the next
        /// StartListenTask creates a new one.
        /// </summary>
        public void PauseSpeechRecognition()
        {
            StopRecording();
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Also serves as the listener's restart hook, so it runs again after each result and most
        /// errors, using whatever callbacks and token the fields hold at that moment.
        /// </summary>
        void StartSpeechRecognizerListener()
        {
            try
            {
                // A restart that arrives after cancellation stops the recognizer instead of
                // listening again.
                if (!_cancellationToken.IsCancellationRequested)
                {
                    TryMuteSpeechRecognitionAlert();
                    // The recognizer is reused across restarts and only created again after
                    // StopRecording has set it to null.
                    if (_speechRecognizer == null)
                    {
                        _speechRecognizer = SpeechRecognizer.CreateSpeechRecognizer(global::Android.App.Application.Context);
                    }
                    Intent intent = CreateSpeechIntent();
                    // The listener object outlives sessions, so on reuse its actions are
                    // reassigned. The result lambdas read the fields when called, but
                    // OnSpeechVolumeChange holds the delegate value itself and would keep the old
                    // session's callback without this step.
                    if (listener == null)
                    {
                        listener = new SpeechRecognitionListener
                        {
                            Error = ex =>
                            {
                                // Faults the session task; OnError separately decides whether to
                                // restart listening.
                                _taskResult.TrySetException(new System.Exception("Failure in speech engine - " + ex));
                            },
                            PartialResults = sentence =>
                            {
                                _onPartialResult?.Invoke(sentence);
                            },
                            Results = sentence =>
                            {
                                _onCompleteResult?.Invoke(sentence);
                            },
                            StartListenerAgain = StartSpeechRecognizerListener,
                            OnSpeechVolumeChange = _onSpeechVolumeDetected,
                        };
                    }
                    else
                    {
                        listener.Error = ex =>
                        {
                            _taskResult.TrySetException(new System.Exception("Failure in speech engine - " + ex));
                        };
                        listener.PartialResults = sentence =>
                        {
                            _onPartialResult?.Invoke(sentence);
                        };
                        listener.Results = sentence =>
                        {
                            _onCompleteResult?.Invoke(sentence);
                        };
                        listener.StartListenerAgain = StartSpeechRecognizerListener;
                        listener.OnSpeechVolumeChange = _onSpeechVolumeDetected;
                    }

                    // The listener is attached before StartListening so callbacks from this
                    // attempt reach it.
                    _speechRecognizer.SetRecognitionListener(listener);
                    _speechRecognizer.StartListening(intent);
                }
                else
                {
                    StopSpeechRecognition();
                }
            }
            catch (System.Exception ex)
            {
                // Failures are reported to crash tracking and the console but not rethrown, since
                // this method also runs from listener callbacks.
                Crashes.TrackError(ex);
                System.Console.WriteLine(ex);
            }

        }

        void TryMuteSpeechRecognitionAlert()
        {
            try
            {
                if (global::Android.App.Application.Context.GetSystemService(Context.AudioService) is AudioManager audioManager)
                {
                    var currentVolume = audioManager.GetStreamVolume(global::Android.Media.Stream.Notification);
                    // Only a non-zero notification volume is saved and muted. Example: volume 5
                    // saves 5 and sets 0; a restart then reads 0 and leaves the saved 5 untouched.
                    if (currentVolume != 0)
                    {
                        _priorStreamVolume = currentVolume;
                        audioManager.SetStreamVolume(global::Android.Media.Stream.Notification, 0, 0);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
                System.Console.WriteLine(ex);
            }

        }

        void TryRestoreSpeechRecognitionAlert()
        {
            try
            {
                if (global::Android.App.Application.Context.GetSystemService(Context.AudioService) is AudioManager audioManager)
                {
                    audioManager.SetStreamVolume(global::Android.Media.Stream.Notification, _priorStreamVolume, 0);
                    // Resetting to 0 marks the saved volume as used, so StopRecording will not
                    // restore it again.
                    _priorStreamVolume = 0;
                }
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// With no recognizer, the null-conditional calls do nothing; the field is cleared so the
        /// next start builds a fresh recognizer.
        /// </summary>
        void StopRecording()
        {
            _speechRecognizer?.StopListening();
            _speechRecognizer?.Destroy();
            _speechRecognizer = null;
            // Restores only when a non-zero volume was saved by TryMuteSpeechRecognitionAlert.
            if (_priorStreamVolume != 0)
            {
                TryRestoreSpeechRecognitionAlert();
            }
        }

        Intent CreateSpeechIntent()
        {
            // Converts the .NET culture name to Java's locale string form; for example en-US
            // becomes en_US.
            var language = Java.Util.Locale.ForLanguageTag(_culture.Name).ToString();

            if (_speechIntent == null)
            {
                _speechIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                _speechIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
                _speechIntent.PutExtra(RecognizerIntent.ExtraCallingPackage, global::Android.App.Application.Context.PackageName);
                _speechIntent.PutExtra(RecognizerIntent.ExtraPartialResults, true);
                // Offline preference is added only on API 23 or later; older devices report this
                // to crash tracking once, when the shared intent is first built.
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
                {
                    //If we are on API level 23 or higher, you can optionally set preference for offline recognition:
                    _speechIntent.PutExtra(RecognizerIntent.ExtraPreferOffline, true);
                }
                else
                {
                    Crashes.TrackError(new Java.Lang.Exception($"Device version is {(global::Android.OS.Build.VERSION.SdkInt)}, this version not supports offline speech to text"));
                }
            }
            // Set on every call because the culture can differ between sessions while the intent
            // object is reused.
            _speechIntent.PutExtra(RecognizerIntent.ExtraLanguage, language);

            return _speechIntent;
        }


        /// <summary>
        /// Returns true only when microphone permission is granted and the device offers a speech
        /// recognition service.
        /// </summary>
        public async Task<bool> RequestPermissions()
        {
            var status = await Permissions.RequestAsync<Permissions.Microphone>();

            var isSpeechRecognitionAvailable = SpeechRecognizer.IsRecognitionAvailable(global::Android.App.Application.Context);

            return (status == PermissionStatus.Granted) && isSpeechRecognitionAvailable;
        }
        #endregion
    }
    /// <summary>
    /// Adapts platform recognition callbacks to settable actions; of these, only errors, partial
    /// and final results, and RMS changes do any work.
    /// </summary>
    public class SpeechRecognitionListener : Java.Lang.Object, IRecognitionListener
    {
        SpeechVolumeEnum _lastVolumeRange;
        public Action<SpeechRecognizerError> Error { get; set; }
        public Action<string> PartialResults { get; set; }
        public Action<string> Results { get; set; }
        public Action StartListenerAgain { get; set; }
        public Action<SpeechVolumeEnum> OnSpeechVolumeChange { get; set; }

        public void TryStartListenerAgain()
        {
            StartListenerAgain?.Invoke();
        }
        public void OnBeginningOfSpeech()
        {
        }

        public void OnBufferReceived(byte[] buffer)
        {
        }

        public void OnEndOfSpeech()
        {
        }

        /// <summary>
        /// Counts Client errors in a row; any other error except LanguageUnavailable resets it, and
        /// the count survives across sessions with the listener.
        /// </summary>
        List<SpeechRecognizerError> errorsClient = new List<SpeechRecognizerError>();

        /// <summary>
        /// Error fires first in every case. LanguageUnavailable shows a prompt and opens settings
        /// without restarting. Client errors restart until the tenth one in a row, which shows an
        /// alert, clears the count and does not restart. Every other error clears the count and
        /// restarts.
        /// </summary>
        public async void OnError([GeneratedEnum] SpeechRecognizerError error)
        {
            Crashes.TrackError(new Exception($"SpeechRecognitionListener-OnError: {error}"));
            Error?.Invoke(error);
            if (error == SpeechRecognizerError.LanguageUnavailable)
            {
                OpenDeviceSettings();
            }
            else if (error == SpeechRecognizerError.Client)
            {
                errorsClient.Add(error);
                if (errorsClient.Count >= 10)
                {
                    await Application.Current.MainPage.DisplayAlert(
                        "Speech recognition error",
                        "Speech recognition could not be initialized correctly, please restart the device and try again",
                        "Accept");

                    errorsClient.Clear();
                }
                else
                {
                    TryStartListenerAgain();
                }
            }
            else
            {
                errorsClient.Clear();
                TryStartListenerAgain();
            }
        }

        /// <summary>
        /// Shows the prompt first, then opens the general device settings; NewTask is needed
        /// because the activity is started from the application context, not from an activity.
        /// </summary>
        private async void OpenDeviceSettings()
        {
            await Application.Current.MainPage.DisplayAlert(
                "English language need to be downloaded",
                "Please, download English language in your device Settings (General management - Voice input) and restart you mobile device.",
                "Accept");

            Intent intent = new Intent(global::Android.Provider.Settings.ActionSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
        }

        public void OnEvent(int eventType, Bundle @params)
        {
        }

        public void OnPartialResults(Bundle partialResults)
        {
            var result = GetStringResultRecognition(partialResults);
            PartialResults?.Invoke(result);
        }

        public void OnReadyForSpeech(Bundle @params)
        {
        }

        /// <summary>
        /// Each final result is logged as an analytics event and forwarded, then listening restarts
        /// for the next utterance.
        /// </summary>
        public void OnResults(Bundle results)
        {
            var result = GetStringResultRecognition(results);
            Analytics.TrackEvent("SpeechRecognitionListener-OnResults: " + result);
            Results?.Invoke(result);
            TryStartListenerAgain();
        }

        public void OnRmsChanged(float rmsdB)
        {
            SpeechVolumeEnum newVolumeRange;

            // Buckets the RMS level: below 5 None, below 6.5 Low, below 8 Medium, otherwise High.
            // For example, 7.2 gives Medium. The callback fires every time, even when the bucket
            // has not changed.
            if (rmsdB < 5)
                newVolumeRange = SpeechVolumeEnum.None;
            else if (rmsdB < 6.5)
                newVolumeRange = SpeechVolumeEnum.Low;
            else if (rmsdB < 8)
                newVolumeRange = SpeechVolumeEnum.Medium;
            else
                newVolumeRange = SpeechVolumeEnum.High;

            OnSpeechVolumeChange?.Invoke(newVolumeRange);
        }

        /// <summary>
        /// Returns the first candidate in lower case, or an empty string when the bundle, the match
        /// list or the first entry is null or empty.
        /// </summary>
        string GetStringResultRecognition(Bundle bundleResult)
        {
            string result = string.Empty;
            var matches = bundleResult?.GetStringArrayList(SpeechRecognizer.ResultsRecognition);
            if (matches != null && matches.Any())
            {
                var firstMatch = matches.FirstOrDefault();
                if (!string.IsNullOrEmpty(firstMatch))
                {
                    result = firstMatch.ToLower();
                }
            }
            return result;
        }
    }
}
