// Stand-in for the SimpleJSON parser (SimpleJSON): the callers only import the namespace; nothing of it is called.
namespace SimpleJSON
{
    public static class JSON
    {
    }
}
