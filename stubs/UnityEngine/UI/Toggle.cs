// Stand-in for the Unity engine (UnityEngine.UI): Toggle — a plain control; no member of it is called
namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
    }
}
