/*
 * Reads and writes the keyboard settings as JSON in one database row via DataService; the settings
 * hold a single flag for next-command orientation. Reads fall back to vertical orientation when no
 * row exists or loading fails. Saves wrap the flag in the database model before serializing it.
 */
using MiroLix.Common.Services;
using MiroLix.Interfaces.Speech;
using MiroLix.Models.Database;
using MiroLix.Models.KeyboardSettings;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace MiroLix.Services.Speech
{
    public class KeyboardSettingsService : IKeyboardSettingsService
    {
        public async Task<KeyboardSettingsModel> GetKeyboardSettings()
        {
            // Starting from the default means the method still returns a usable model when the
            // store is empty or throws.
            KeyboardSettingsModel speechSettings = new KeyboardSettingsModel
            {
                IsNextCommandVerticalOrientation = true,
            };

            try
            {
                var keyboardSettingsDb = await DataService.Instance.KeyboardSettingsGetAsync();

                if (keyboardSettingsDb != null)
                {
                    var keyboardSettingsModel = JsonConvert.DeserializeObject<KeyboardSettingsDataDbModel>(keyboardSettingsDb.SerializedData);

                    // Only this one property is copied from the stored data into the returned
                    // model.
                    speechSettings.IsNextCommandVerticalOrientation = keyboardSettingsModel.IsNextCommandVerticalOrientation;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex);
            }

            return speechSettings;
        }

        public async Task<bool> SaveKeyboardSettings(KeyboardSettingsModel keyboardSettings)
        {
            var keyboardSettingsData = new KeyboardSettingsDataDbModel
            {
                IsNextCommandVerticalOrientation = keyboardSettings.IsNextCommandVerticalOrientation
            };

            var keyboardSettingsDb = new KeyboardSettingsDb
            {
                SerializedData = JsonConvert.SerializeObject(keyboardSettingsData)
            };

            // Errors from serializing or writing are not caught here.
            return await DataService.Instance.KeyboardSettingsInsertOrUpdateAsync(keyboardSettingsDb);
        }
    }
}
