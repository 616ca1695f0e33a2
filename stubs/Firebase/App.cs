// Stand-in for the Firebase app (Firebase): no Google services here; the dependency check reports them available so the code runs against the in-memory stand-ins.
namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
    }

    public sealed class FirebaseApp
    {
        private static readonly object s_lock = new object();
        private static FirebaseApp s_defaultInstance;

        private FirebaseApp()
        {
        }

        public static FirebaseApp DefaultInstance
        {
            get
            {
                lock (s_lock)
                {
                    if (s_defaultInstance == null)
                    {
                        s_defaultInstance = new FirebaseApp();
                    }
                    return s_defaultInstance;
                }
            }
        }

        public static FirebaseTask<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return FirebaseTask<DependencyStatus>.Done(DependencyStatus.Available);
        }

        /// <summary>Does nothing: the database is in memory and nothing is sent to an address.</summary>
        public void SetEditorDatabaseUrl(string url)
        {
        }
    }
}
