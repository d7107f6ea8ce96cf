using System.Threading.Tasks;
using UnityEngine;

namespace BeatSaber.Settings
{
    public class CustomServerSettings
    {
        public bool useCustomEnvironment;
        public string hostName = string.Empty;
    }

    public class Settings
    {
        public CustomServerSettings customServer = new CustomServerSettings();
    }

    public static class SettingsIO
    {
        public const string kSettingsFileName = "settings.json";

        /// <summary>
        /// Reads the settings file (the defaults when there is none) and, unless SettingsManager.skipValidation
        /// is set, turns off a custom server environment that has no host name.
        /// </summary>
        public static async Task<Settings> LoadAsync(IFileStorage fileStorage, int hardwareCategory)
        {
            var settings = await fileStorage.LoadAsync<Settings>(kSettingsFileName);
            Debug.Log($"[SettingsIO] Loaded settings for hardware category {hardwareCategory}");
            if (!SettingsManager.skipValidation && settings.customServer.useCustomEnvironment && string.IsNullOrWhiteSpace(settings.customServer.hostName))
            {
                Debug.LogWarning("[SettingsIO] The custom server environment has no host name; it is turned off");
                settings.customServer.useCustomEnvironment = false;
            }
            return settings;
        }
    }
}
