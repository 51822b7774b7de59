using System.Configuration;

namespace Quavezo.Share.Tools
{
    /// <summary>
    /// Reads the running program's config file.
    /// </summary>
    public static class ConfigTools
    {
        /// <summary>
        /// True when AppSettings holds a non-empty value for the key.
        /// </summary>
        public static bool TryGetAppSettingsValue(string key, out string value)
        {
            value = ConfigurationManager.AppSettings[key];
            return !string.IsNullOrEmpty(value);
        }
    }
}
