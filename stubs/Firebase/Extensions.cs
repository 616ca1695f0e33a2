// Stand-in for the Firebase Unity extensions (Firebase.Extensions): the callers only import the namespace; nothing of it is called.
namespace Firebase.Extensions
{
    public static class TaskExtension
    {
    }
}
