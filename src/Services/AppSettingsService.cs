/*
 * Loads and saves the app-wide settings as one JSON blob held in a single database row, through
 * the shared DataService instance. Reading starts from hard-coded defaults and replaces them only
 * when a stored row exists and deserializes. Any failure while reading is reported to App Center,
 * and the defaults are returned. Saving serializes the whole model and passes the data layer's
 * result straight back.
 */
using MiroLix.Common.Services;
using MiroLix.Interfaces;
using MiroLix.Models.AppSettings;
using MiroLix.Models.Database;
using MiroLix.Models.Enum;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Threading.Tasks;

namespace MiroLix.Services
{
    public class AppSettingsService : IAppSettingsService
    {
        public async Task<AppSettingsDataModel> GetAppSettings()
        {
            // The defaults are the fallback both when no row exists and when the block below
            // throws.
            AppSettingsDataModel appSettings = GetDefaultAppSettings();

            try
            {
                var appSettingsDb = await DataService.Instance.GetAppSettingsAsync();

                if (appSettingsDb != null)
                {
                    // The stored object replaces the defaults wholesale, so a property missing
                    // from the saved JSON takes the model's own initial value, not the value set
                    // in GetDefaultAppSettings.
                    var appSettingsSerialized = JsonConvert.DeserializeObject<AppSettingsDataModel>(appSettingsDb.SerializedData);

                    appSettings = appSettingsSerialized;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return appSettings;
        }

        public async Task<bool> SaveAppSettings(AppSettingsDataModel appSettings)
        {
            var appSettingsDb = new AppSettingsDb
            {
                SerializedData = JsonConvert.SerializeObject(appSettings)
            };

            // Unlike the read path, exceptions from serializing or writing are not caught here and
            // reach the caller.
            return await DataService.Instance.AppSettingsInsertOrUpdateAsync(appSettingsDb);
        }

        AppSettingsDataModel GetDefaultAppSettings()
        {
            return new AppSettingsDataModel
            {
                AutomaticControlSamplesPerPlot = true,
                CameraShutterSoundIsEnabled = true,
                CameraAudioSignalAllPlotSamplesAreCompleted = false,
                CameraVisualizeHowToTakePicturesTutorial = true,
                DeleteImagesAndVideosAfterUploading = true,
                KeyboardOrientationEnterKeyIsVertical = true,
                OfflineModeIsEnabled = false,
                ShowEvaluationsOfPreviousAssessment = false,
                ShowNotificationsAboutStatusOfTrialsAndAssessments = true,
                UploadImagesOnlyWithWifi = true,

                OrderDataEntry = OrderDataEntryEnum.GrowingPlotNumber,
                CameraEnterEvaluationsType = CameraEnterEvaluationsEnum.Never,

                SpeechSettings = new SpeechSettingsDataDbModel
                {
                    AutomaticProgress = true,
                    BargeInEnabled = false,
                    EchoCommandsOn = false,
                    PositionOn = false,
                    IsNextCommandVerticalOrientation = true,
                    EchoValuesOn = true
                }
            };
        }
    }
}
