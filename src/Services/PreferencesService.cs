/*
 * Stores simple values in platform preferences as strings and converts them back to the caller's
 * type on read, catching, logging and reporting any error.
 */
using MiroLix.Interfaces;
using Microsoft.AppCenter.Crashes;
using System;
using Microsoft.Maui.Storage;

namespace MiroLix.Services
{
    public class PreferencesService : IPreferencesService
    {
        public PreferencesService()
        {
        }

        public T GetPreferenceBasicType<T>(string preferenceKey, T defaultValue = default)
        {
            T prefvalue = defaultValue;

            try
            {
                if (Preferences.ContainsKey(preferenceKey))
                {
                    var stringValue = Preferences.Get(preferenceKey, "");
                    if (!string.IsNullOrEmpty(stringValue))
                    {
                        // The target type is the runtime type of defaultValue: storing 5 writes
                        // "5", and reading with default 0 converts it back to int 5. A missing
                        // key, an empty string or a failed conversion leaves defaultValue.
                        prefvalue = (T)Convert.ChangeType(stringValue, defaultValue.GetType());
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Crashes.TrackError(e);
            }

            return prefvalue;
        }

        public void SetPreferenceBasicType(string preferenceKey, object value)
        {
            try
            {
                Preferences.Set(preferenceKey, value?.ToString());
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Crashes.TrackError(e);
            }
        }
    }
}
