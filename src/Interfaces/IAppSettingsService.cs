/*
 * Loads and saves the app settings model asynchronously; saving reports success as a bool.
 */
using MiroLix.Models.AppSettings;

namespace MiroLix.Interfaces
{
    public interface IAppSettingsService
    {
        Task<AppSettingsDataModel> GetAppSettings();
        Task<bool> SaveAppSettings(AppSettingsDataModel appSettings);
    }
}
