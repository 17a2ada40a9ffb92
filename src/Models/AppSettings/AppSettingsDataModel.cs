/*
 * Holds the user's app settings in one object: how images and videos are uploaded and deleted,
 * offline mode and notifications, camera sound, tutorial and evaluation entry, per-plot sample
 * control, previous evaluations, data-entry order and Enter-key orientation. The speech options
 * sit in the nested SpeechSettings object, which starts non-null so it can be filled at once.
 */
using MiroLix.Models.Database;
using MiroLix.Models.Enum;

namespace MiroLix.Models.AppSettings;

public class AppSettingsDataModel
{
    public bool UploadImagesOnlyWithWifi { get; set; }
    public bool DeleteImagesAndVideosAfterUploading { get; set; }
    public bool OfflineModeIsEnabled { get; set; }
    public bool ShowNotificationsAboutStatusOfTrialsAndAssessments { get; set; }

    public bool CameraShutterSoundIsEnabled { get; set; }
    public bool CameraVisualizeHowToTakePicturesTutorial { get; set; }
    public bool CameraAudioSignalAllPlotSamplesAreCompleted { get; set; }
    public CameraEnterEvaluationsEnum CameraEnterEvaluationsType { get; set; }

    public bool AutomaticControlSamplesPerPlot { get; set; }
    public bool ShowEvaluationsOfPreviousAssessment { get; set; }
    public OrderDataEntryEnum OrderDataEntry { get; set; }

    public bool KeyboardOrientationEnterKeyIsVertical { get; set; }

    // AppSettingsViewModel fills SpeechSettings of a freshly created model field by field.
    public SpeechSettingsDataDbModel SpeechSettings { get; set; } = new();
}
