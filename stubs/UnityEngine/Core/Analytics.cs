// Stand-in for the Unity engine (UnityEngine.Analytics): Analytics.CustomEvent; there is no analytics service here
using System;
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        NotInitialized = 1
    }

    public static class Analytics
    {
        /// <summary>No service is running in the stand-in, so an event is never sent.</summary>
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return AnalyticsResult.NotInitialized;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return AnalyticsResult.NotInitialized;
        }
    }
}
