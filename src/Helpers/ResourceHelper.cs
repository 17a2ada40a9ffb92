namespace MiroLix.Helpers
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Looks the key up in the application resources, merged dictionaries included; default(T)
        /// when it is absent.
        /// </summary>
        public static T GetResource<T>(string key)
        {
            if (Application.Current.Resources.TryGetValue(key, out object value))
            {
                return (T)value;
            }

            return default(T);
        }
    }
}
