/*
 * Reads and writes simple preference values by key, falling back to a default.
 */
namespace MiroLix.Interfaces;

public interface IPreferencesService
{
    T GetPreferenceBasicType<T>(string preferenceKey, T defaultValue = default);
    void SetPreferenceBasicType(string preferenceKey, object value);
}
