// Stand-in for Firebase Remote Config (Firebase.RemoteConfig): there is no config server; a fetch fails, and every value is the default it was given.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus
    {
        Success,
        Failure,
        Pending,
    }

    public enum FetchFailureReason
    {
        Throttled,
        Error,
    }

    public sealed class ConfigInfo
    {
        internal ConfigInfo(LastFetchStatus status, FetchFailureReason reason)
        {
            LastFetchStatus = status;
            LastFetchFailureReason = reason;
        }

        public LastFetchStatus LastFetchStatus { get; private set; }
        public FetchFailureReason LastFetchFailureReason { get; private set; }

        /// <summary>Time of the last successful fetch: none has succeeded.</summary>
        public DateTime FetchTime { get; private set; }

        public DateTime ThrottledEndTime { get; private set; }
    }

    public struct ConfigValue
    {
        private readonly string m_value;

        internal ConfigValue(string value)
        {
            m_value = value;
        }

        /// <summary>
        /// Only the string form is offered here; the real ConfigValue also gives BooleanValue,
        /// LongValue, DoubleValue, ByteArrayValue and a Source.
        /// </summary>
        public string StringValue
        {
            get { return m_value ?? string.Empty; }
        }
    }

    public static class FirebaseRemoteConfig
    {
        private static readonly object s_lock = new object();
        private static readonly Dictionary<string, object> s_defaults = new Dictionary<string, object>();
        private static ConfigInfo s_info = new ConfigInfo(LastFetchStatus.Pending, FetchFailureReason.Error);

        public static TimeSpan DefaultCacheExpiration
        {
            get { return TimeSpan.FromHours(12); }
        }

        public static ConfigInfo Info
        {
            get { lock (s_lock) { return s_info; } }
        }

        public static void SetDefaults(IDictionary<string, object> defaults)
        {
            lock (s_lock)
            {
                s_defaults.Clear();
                foreach (KeyValuePair<string, object> entry in defaults)
                {
                    s_defaults[entry.Key] = entry.Value;
                }
            }
        }

        /// <summary>No config server can be reached: the fetch fails.</summary>
        public static FirebaseTask FetchAsync(TimeSpan cacheExpiration)
        {
            lock (s_lock)
            {
                s_info = new ConfigInfo(LastFetchStatus.Failure, FetchFailureReason.Error);
            }
            return FirebaseTask.Failed(new InvalidOperationException("Remote config fetch failed: there is no config server."));
        }

        /// <summary>Nothing was ever fetched, so there is nothing to activate.</summary>
        public static bool ActivateFetched()
        {
            return false;
        }

        public static ConfigValue GetValue(string key)
        {
            object value;
            lock (s_lock)
            {
                if (!s_defaults.TryGetValue(key, out value) || value == null)
                {
                    return new ConfigValue(string.Empty);
                }
            }

            if (value is bool)
            {
                return new ConfigValue((bool)value ? "true" : "false");
            }
            return new ConfigValue(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
