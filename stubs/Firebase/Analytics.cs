// Stand-in for Firebase Analytics (Firebase.Analytics): there is no analytics service here; events are accepted and sent nowhere.
namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string parameterName, string parameterValue) { }

        public Parameter(string parameterName, long parameterValue) { }

        public Parameter(string parameterName, double parameterValue) { }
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
