// Plain stand-in for OSCE.Analytics, an analytics service that is not available here: the manager writes
// what it is handed, and each event, to the log.
using OculusStudios.MetaNetworking.Utils;
using UnityEngine;

namespace OSCE.Analytics
{
    public class AnalyticsManager : MonoBehaviour
    {
        private IMetaApiUserAgentProvider _userAgentProvider;

        public AnalyticsManager()
        {
            Instance = this;
        }

        public static AnalyticsManager Instance { get; private set; }

        public void SetGraphApiBaseUrl(string graphApiBaseUrl) => Debug.Log($"[Analytics] Graph API base URL: {graphApiBaseUrl}");

        public void SetMetaApiUserAgentProvider(IMetaApiUserAgentProvider userAgentProvider) => _userAgentProvider = userAgentProvider;

        public void SendEvent(string accessToken, string eventName, string payload)
        {
            Debug.Log($"[Analytics] {eventName} {payload} (access token {accessToken}, user agent {_userAgentProvider?.userAgent})");
        }
    }
}
