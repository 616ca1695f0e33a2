// Stand-in for the Firebase Unity extensions (Firebase.Extensions): the tasks here are already finished, so the main-thread continuation runs at once.
using System;
using System.Threading.Tasks;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
        {
            return FirebaseTask.RunContinuation(() => continuation(task));
        }

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            return FirebaseTask.RunContinuation(() => continuation(task));
        }
    }
}
