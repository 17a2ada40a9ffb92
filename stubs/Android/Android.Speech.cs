// Stands in for the Android host's speech recogniser (Android.Speech in Mono.Android): only the members
// the app calls. There is no microphone here: the phone hands the listening recogniser what the user says.
using Android.Content;
using Android.OS;

namespace Android.Speech
{
    public enum SpeechRecognizerError
    {
        Client = 5,
        LanguageUnavailable = 13
    }

    public interface IRecognitionListener
    {
        void OnBeginningOfSpeech();
        void OnBufferReceived(byte[] buffer);
        void OnEndOfSpeech();
        void OnError([Android.Runtime.GeneratedEnum] SpeechRecognizerError error);
        void OnEvent(int eventType, Bundle @params);
        void OnPartialResults(Bundle partialResults);
        void OnReadyForSpeech(Bundle @params);
        void OnResults(Bundle results);
        void OnRmsChanged(float rmsdB);
    }

    public static class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string LanguageModelFreeForm = "free_form";
        public const string ExtraCallingPackage = "calling_package";
        public const string ExtraPartialResults = "android.speech.extra.PARTIAL_RESULTS";
        public const string ExtraPreferOffline = "android.speech.extra.PREFER_OFFLINE";
    }

    public class SpeechRecognizer : Java.Lang.Object
    {
        public const string ResultsRecognition = "results_recognition";

        IRecognitionListener listener;

        // The recogniser listening now, if any.
        public static SpeechRecognizer Listening { get; private set; }

        public static SpeechRecognizer CreateSpeechRecognizer(Context context) => new SpeechRecognizer();

        public static bool IsRecognitionAvailable(Context context) => true;

        public void SetRecognitionListener(IRecognitionListener listener)
        {
            this.listener = listener;
        }

        public void StartListening(Intent recognizerIntent)
        {
            Listening = this;
        }

        public void StopListening()
        {
            if (Listening == this)
                Listening = null;
        }

        public void Destroy()
        {
            StopListening();
            listener = null;
        }

        // What the user said: as on Android, listening ends and the listener gets the sentence as the result.
        public void Hear(string sentence)
        {
            StopListening();
            var results = new Bundle();
            results.PutStringArrayList(ResultsRecognition, new List<string> { sentence });
            listener?.OnResults(results);
        }
    }
}
