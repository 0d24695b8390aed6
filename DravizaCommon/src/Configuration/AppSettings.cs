using System.Configuration;
using System.Linq;

namespace Draviza.Common.Configuration
{
    /// <summary>
    /// Reads the application settings (appSettings of the application's config file).
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Gets the value of a setting, or null when the config file does not hold the key.
        /// </summary>
        public static string GetValue(string key)
        {
            if (!ConfigurationManager.AppSettings.AllKeys.Contains(key))
            {
                return null;
            }
            return ConfigurationManager.AppSettings[key];
        }
    }
}
