// Stand-in for the Unity engine (UnityEngine.UI): ScrollRect — a plain component; nothing scrolls here
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
    }
}
