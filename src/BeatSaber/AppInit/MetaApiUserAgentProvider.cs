/*
 * Builds the X-APIX-User-Agent string from Unity, app, build, platform, OS and device values,
 * which the constructor captures once, plus a locale that can change. Rebuild passes every part to
 * MetaApiUserAgent.Build, logs a warning when any part was sanitized, and stores the result
 * through SetUserAgent.
 */
using System.Linq;
using BeatSaber.Init;
using OculusStudios.MetaNetworking.Utils;
using UnityEngine;

namespace BeatSaber.AppInit
{
    public class MetaApiUserAgentProvider : MetaApiUserAgentProviderBase
    {
        private const string kAppName = "BeatSaber";

        private readonly string _baseUserAgent;
        private readonly string _appVersion;
        private readonly string _buildVersion;
        private readonly string _systemName;
        private readonly string _systemVersion;
        private readonly string _device;

        private string _locale;

        public MetaApiUserAgentProvider()
        {
            _baseUserAgent = "Unity " + Application.unityVersion;
            _appVersion = GameVersionProvider.GetContentVersion().ToString();
            _buildVersion = GameVersionProvider.GetBuildId().ToString();
            _systemName = Application.platform.ToString();
            _systemVersion = SystemInfo.operatingSystem;
            _device = SystemInfo.deviceModel;
            // This first build runs while _locale is still null, so the initial user agent carries
            // no locale.
            Rebuild();
        }

        public void SetLocale(string locale)
        {
            // Returning on an unchanged locale skips the rebuild and a repeat of any sanitization
            // warning.
            if (_locale == locale) return;
            _locale = locale;
            Rebuild();
        }

        private void Rebuild()
        {
            string userAgent = MetaApiUserAgent.Build(
                _baseUserAgent,
                kAppName,
                _appVersion,
                _buildVersion,
                _systemName,
                _systemVersion,
                _device,
                _locale,
                out var sanitizedParts
            );

            if (sanitizedParts.Count > 0)
            {
                // Produces one line per sanitized part, showing its key and the two values from
                // its tuple, joined with newlines.
                string sanitizedDetails = string.Join("\n", sanitizedParts.Select(part => $" - {part.Key}: '{part.Value.Item1}' -> '{part.Value.Item2}'"));
                Debug.LogWarning($"[MetaApiUserAgent] Sanitized reserved characters while building X-APIX-User-Agent; a token may be misformatted:\n{sanitizedDetails}");
            }

            SetUserAgent(userAgent);
        }
    }
}
