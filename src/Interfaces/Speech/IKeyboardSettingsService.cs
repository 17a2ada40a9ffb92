/*
 * Loads and saves keyboard settings; saving reports success as a bool.
 */
using MiroLix.Models.KeyboardSettings;

namespace MiroLix.Interfaces.Speech;

public interface IKeyboardSettingsService
{
    Task<KeyboardSettingsModel> GetKeyboardSettings();
    Task<bool> SaveKeyboardSettings(KeyboardSettingsModel speechSettings);
}
