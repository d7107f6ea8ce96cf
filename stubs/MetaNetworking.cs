// Replacement for the user-agent part of OculusStudios.MetaNetworking.Utils (not available here), written
// from its callers: "<base> <app>/<version> (<build>; <system> <version>; <device>; <locale>)", with the
// characters that this format reserves replaced in each part.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Networking;

namespace OculusStudios.MetaNetworking.Utils
{
    public interface IMetaApiUserAgentProvider
    {
        string userAgent { get; }

        void SetHeader(UnityWebRequest request);
    }

    public abstract class MetaApiUserAgentProviderBase : IMetaApiUserAgentProvider
    {
        public const string kHeaderName = "X-APIX-User-Agent";

        public string userAgent { get; private set; }

        public void SetHeader(UnityWebRequest request) => request.SetRequestHeader(kHeaderName, userAgent);

        protected void SetUserAgent(string value) => userAgent = value;
    }

    public static class MetaApiUserAgent
    {
        private static readonly Regex s_reservedCharacters = new Regex("[/;()]");

        /// <summary>
        /// A null part is left out; sanitizedParts names each part that had reserved characters, with its
        /// value before and after.
        /// </summary>
        public static string Build(string baseUserAgent, string appName, string appVersion, string buildVersion, string systemName, string systemVersion, string device, string locale, out Dictionary<string, (string, string)> sanitizedParts)
        {
            var names = new[] { nameof(appName), nameof(appVersion), nameof(buildVersion), nameof(systemName), nameof(systemVersion), nameof(device), nameof(locale) };
            var parts = new[] { appName, appVersion, buildVersion, systemName, systemVersion, device, locale };
            sanitizedParts = new Dictionary<string, (string, string)>();
            for (var i = 0; i < parts.Length; i++)
            {
                var sanitized = parts[i] == null ? null : s_reservedCharacters.Replace(parts[i], "_");
                if (sanitized != parts[i])
                {
                    sanitizedParts[names[i]] = (parts[i], sanitized);
                }
                parts[i] = sanitized;
            }
            var details = new[] { parts[2], parts[3] + " " + parts[4], parts[5], parts[6] }.Where(detail => detail != null);
            return $"{baseUserAgent} {parts[0]}/{parts[1]} ({string.Join("; ", details)})";
        }
    }
}
