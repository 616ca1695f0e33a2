// Stand-in for Firebase Analytics (Firebase.Analytics): there is no analytics service here; events are accepted and sent nowhere.
namespace Firebase.Analytics
{
    public class Parameter
    {
        private readonly string m_name;
        private readonly object m_value;

        public Parameter(string parameterName, string parameterValue)
        {
            m_name = parameterName;
            m_value = parameterValue;
        }

        public Parameter(string parameterName, long parameterValue)
        {
            m_name = parameterName;
            m_value = parameterValue;
        }

        public Parameter(string parameterName, double parameterValue)
        {
            m_name = parameterName;
            m_value = parameterValue;
        }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
        }

        public static void SetUserProperty(string name, string property)
        {
        }
    }
}
