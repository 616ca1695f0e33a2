// Stand-in for the Firebase SDK's tasks (Firebase): every call completes at once, and ContinueWith runs its continuation at once on the calling thread.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    /// <summary>
    /// A finished System.Threading.Tasks.Task whose ContinueWith runs the continuation inline,
    /// so a caller's callback has run by the time ContinueWith returns.
    /// </summary>
    public class FirebaseTask : Task
    {
        internal FirebaseTask(Action action) : base(action)
        {
            RunSynchronously();
        }

        internal static FirebaseTask Done()
        {
            return new FirebaseTask(() => { });
        }

        internal static FirebaseTask Failed(Exception error)
        {
            return new FirebaseTask(() => { throw error; });
        }

        public FirebaseTask ContinueWith(Action<FirebaseTask> continuation)
        {
            return RunContinuation(() => continuation(this));
        }

        internal static FirebaseTask RunContinuation(Action continuation)
        {
            // As with a real continuation, an exception thrown by it faults the task it returns.
            FirebaseTask result = new FirebaseTask(continuation);
            if (result.IsFaulted)
            {
                Console.Error.WriteLine("Firebase continuation threw: " + result.Exception.InnerException);
            }
            return result;
        }
    }

    public class FirebaseTask<T> : Task<T>
    {
        internal FirebaseTask(Func<T> function) : base(function)
        {
            RunSynchronously();
        }

        internal static FirebaseTask<T> Done(T result)
        {
            return new FirebaseTask<T>(() => result);
        }

        internal static FirebaseTask<T> Failed(Exception error)
        {
            return new FirebaseTask<T>(() => { throw error; });
        }

        public FirebaseTask ContinueWith(Action<FirebaseTask<T>> continuation)
        {
            return FirebaseTask.RunContinuation(() => continuation(this));
        }
    }
}
