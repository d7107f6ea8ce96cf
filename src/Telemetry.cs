using System.Collections.Generic;
using BeatGames.Analytics;
using UnityEngine;

namespace Analytics.Model
{
    /// <summary>
    /// App loading events go to the events dispatcher; those sent before it exists are kept and handed over
    /// when it is set.
    /// </summary>
    public class TelemetryModel
    {
        private readonly List<(string eventName, int durationMS)> _pendingEvents = new List<(string, int)>();
        private AnalyticsEventsDispatcher _eventDispatcher;

        public void SendAppLoadingEvent(string eventName, int durationMS)
        {
            Debug.Log($"[TelemetryModel] {eventName}: {durationMS} ms");
            if (_eventDispatcher == null)
            {
                _pendingEvents.Add((eventName, durationMS));
                return;
            }
            _eventDispatcher.SendAppLoadingEvent(eventName, durationMS);
        }

        public void SetEventDispatcher(AnalyticsEventsDispatcher eventDispatcher)
        {
            _eventDispatcher = eventDispatcher;
            _pendingEvents.ForEach(pending => eventDispatcher.SendAppLoadingEvent(pending.eventName, pending.durationMS));
            _pendingEvents.Clear();
        }
    }
}

namespace BeatGames.Analytics
{
    /// <summary>
    /// Passes events to the analytics manager with the signed-in user's access token.
    /// </summary>
    public class AnalyticsEventsDispatcher
    {
        private readonly OSCE.Analytics.AnalyticsManager _analyticsManager;
        private readonly string _accessToken;

        public AnalyticsEventsDispatcher(OSCE.Analytics.AnalyticsManager analyticsManager, string accessToken)
        {
            _analyticsManager = analyticsManager;
            _accessToken = accessToken;
        }

        public void SendAppLoadingEvent(string eventName, int durationMS)
        {
            _analyticsManager.SendEvent(_accessToken, eventName, $"{{\"duration_ms\":{durationMS}}}");
        }
    }
}
